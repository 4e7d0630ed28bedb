// Stand-in for the Telerik.Web.UI library: page views of which only the selected one is shown.
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
	/// <summary>Holds RadPageViews as its child controls and shows the one at SelectedIndex.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class RadMultiPage : WebControl
	{
		public RadMultiPage()
			: base(HtmlTextWriterTag.Div)
		{
		}

		public int SelectedIndex
		{
			get { return (int?)ViewState["SelectedIndex"] ?? 0; }
			set { ViewState["SelectedIndex"] = value; }
		}

		public ControlCollection PageViews
		{
			get { return Controls; }
		}
	}

	/// <summary>A view of a RadMultiPage; it is visible only while selected, like a View in a MultiView.</summary>
	[ParseChildren(false), PersistChildren(true)]
	public class RadPageView : WebControl
	{
		public RadPageView()
			: base(HtmlTextWriterTag.Div)
		{
		}

		/// <summary>The position among the page views of the parent, or -1.</summary>
		public int Index
		{
			get
			{
				int index = 0;
				if (Parent != null)
				{
					foreach (Control c in Parent.Controls)
					{
						if (c == this)
							return index;
						if (c is RadPageView)
							index++;
					}
				}
				return -1;
			}
		}

		public override bool Visible
		{
			get
			{
				RadMultiPage multiPage = Parent as RadMultiPage;
				return base.Visible && (multiPage == null || multiPage.SelectedIndex == Index);
			}
			set { base.Visible = value; }
		}
	}
}
