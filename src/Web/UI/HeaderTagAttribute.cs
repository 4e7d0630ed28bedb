/*
 * Holds a header tag attribute's name and an optional list of allowed values, both fixed at
 * construction and read-only afterwards.
 */
namespace Telerik.Cms.Web.UI
{
	internal class HeaderTagAttribute
	{
		#region Ctors

		/// <summary>
		/// Passing null leaves the attribute with no predefined values, so HasPredifinedValues
		/// reports false.
		/// </summary>
		public HeaderTagAttribute(string name)
			: this(name, null)
		{
		}

		public HeaderTagAttribute(string name, params string[] predefinedValues)
		{
			this.name = name;
			this.predefinedValues = predefinedValues;
		}

		#endregion

		#region Properties

		public bool HasPredifinedValues
		{
			get { return (predefinedValues != null); }
		}

		public string Name
		{
			get { return this.name; }
		}

		public string[] PredefinedValues
		{
			get { return this.predefinedValues; }
		}

		#endregion

		#region Fields

		private string name;
		private string[] predefinedValues;

		#endregion
	}
}
