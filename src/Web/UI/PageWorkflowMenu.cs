using System;

using System.Web.UI;
using System.Web.UI.HtmlControls;

using Telerik.Workflow.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// The custom workflow menu for pages.
    /// </summary>
    [ToolboxData("<{0}:PageWorkflowMenu runat=server></{0}:PageWorkflowMenu>")]
    public class PageWorkflowMenu : WorkflowMenu
    {
        /// <summary>
        /// Text shown after the menu commands; empty or null means nothing is added.
        /// </summary>
        private string sufix;

        /// <summary>
        /// Gets or sets a sufix shown in the menu when the page viewer is hosted somewhere else.
        /// </summary>
        public string Sufix
        {
            get { return sufix; }
            set { sufix = value; }
        }

        /// <summary>
        /// Raises the PreRender event. Adds the sufix if there are commands available.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // The base pre-render runs first so CommandsCount reflects the commands that are
            // actually available.
            base.OnPreRender(e);

            // The suffix is added only when at least one command exists, so an empty menu gets no
            // trailing text.
            if (!String.IsNullOrEmpty(sufix) && CommandsCount > 0)
            {
                HtmlGenericControl span = new HtmlGenericControl("span");
                span.InnerText = sufix;
                this.Controls.Add(span);
            }
        }
    }
}
