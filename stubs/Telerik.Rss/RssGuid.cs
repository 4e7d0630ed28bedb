// Stand-in for the Telerik.Rss library: the unique id of a feed item.
namespace Telerik.Rss
{
	/// <summary>
	/// A feed item's &lt;guid&gt;; IsPermaLink tells whether the value is the item's URL (Null: not stated).
	/// </summary>
	public class RssGuid
	{
		private readonly string value;
		private readonly DBBool isPermaLink;

		public RssGuid(string value, DBBool isPermaLink)
		{
			this.value = value;
			this.isPermaLink = isPermaLink;
		}

		public string Value
		{
			get { return this.value; }
		}

		public DBBool IsPermaLink
		{
			get { return this.isPermaLink; }
		}
	}
}
