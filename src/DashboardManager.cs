namespace Telerik.Cms
{
	/// <summary>
	/// Manager for the dashboard.
	/// </summary>
	public class DashboardManager
	{
		private CmsManager cmsManager;

		/// <summary>
		/// Gets the CMS manager instance.
		/// </summary>
		/// <value>The CMS manager instance.</value>
		internal CmsManager CmsManager
		{
			get
			{
				// Created on first access and reused for the life of this manager.
				if (cmsManager == null)
				{
					cmsManager = new CmsManager();
				}
				return cmsManager;
			}
		}
	}
}
