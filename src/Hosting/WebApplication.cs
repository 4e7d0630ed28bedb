/*
 * Presents the designer host as a minimal web application. Service requests are forwarded to the
 * host given at construction, and the site map is the only project item it can locate.
 * Configuration and the root item return null.
 */
namespace Telerik.Cms.Hosting
{
    using System;
    using System.Configuration;
    using System.ComponentModel.Design;
    using System.Web.UI.Design;

    public class WebApplication : IWebApplication, IServiceProvider
    {
        private IDesignerHost host;

        public WebApplication(IDesignerHost host)
        {
            this.host = host;
        }

        public IProjectItem GetProjectItemFromUrl(string appRelativeUrl)
        {
            // This is an exact, case-sensitive match, so any other URL or casing yields null.
            if (appRelativeUrl == "~/web.sitemap")
            {
                return new SiteMapProjectItem();
            }
            return null;
        }

        public Configuration OpenWebConfiguration(bool isReadOnly)
        {
            return null;
        }

        public object GetService(Type serviceType)
        {
            return this.host.GetService(serviceType);
        }

        public IProjectItem RootProjectItem
        {
            get
            {
                return null;
            }
        }
    }
}
