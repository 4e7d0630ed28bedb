/*
 * Plain page whose PreInit and PreRender overrides only call the base, so it behaves like an
 * ordinary Page.
 */
using System;
using System.Web.UI;
using Telerik.Cms.Configuration;

namespace Telerik.Cms.Web
{
    public class StartupPage : Page
    {
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }
    }
}
