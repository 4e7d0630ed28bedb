/*
 * Data source control with a single menu view, created on the first GetView call and returned
 * again for every later call whatever view name is asked for.
 */
namespace Telerik.Cms.Web.UI
{
	using System.Collections;
	using System.Web.UI;

	public class MainMenuDataSource : DataSourceControl
	{
		#region Methods	
		
		protected override DataSourceView GetView(string viewName)
		{
			if (sourceView == null)
				this.sourceView = new MainMenuSourceView(this, string.Empty);

			return this.sourceView;
		}

		protected override ICollection GetViewNames()
		{
			return new string[] { MainMenuSourceView.DefaultViewName };
		}

		#endregion


		#region Fields

		private MainMenuSourceView sourceView;

		#endregion
	}
}
