/*
 * Registers the CMS module and marks the runtime as IIS 7 integrated mode for CmsHelper.
 */
using System.Web;

namespace Telerik.Cms.Web
{
	public class CmsHttpModuleIIS7Integrated:CmsHttpModule,IHttpModule
	{
		#region IHttpModule Members

		void IHttpModule.Dispose()
		{
			this.Dispose();
		}

		void IHttpModule.Init( HttpApplication context )
		{
			this.Init( context );

			CmsHelper.IsIIS7IntegratedMode = true;
		}

		#endregion
	}
}
