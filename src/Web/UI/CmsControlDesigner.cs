/*
 * Design-time designer for CMS controls. It records whether the designer framework asked for error
 * HTML. For an empty control it emits a placeholder link that opens the control editor through the
 * client-side controlManager, with the ID taken from the ControlDesigner the component is sited
 * in.
 */
using System;
using System.Web.UI;

using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    public class CmsControlDesigner : System.Web.UI.Design.ControlDesigner
    {
        /// <summary>
        /// Placeholders: {0} is the link tooltip, {1} the control ID passed to EditControl, {2} the
        /// link text and {3} the text after the link.
        /// </summary>
        private const string emptyHtml = "<p class=\"cmsDefaultContent\"><a title=\"{0}\" href=\"javascript:controlManager.EditControl('{1}')\" allowDesignTime=\"true\">{2}</a>{3}</p>";
        private bool error;

        public bool HasError
        {
            get { return error; }
        }

        public virtual Control GetDesignTimeControl()
        {
            return new LiteralControl(base.GetDesignTimeHtml());
        }

        protected override string GetErrorDesignTimeHtml(Exception e)
        {
            // Set before delegating, so HasError becomes true once any error HTML is requested;
            // nothing resets it.
            error = true;
            return base.GetErrorDesignTimeHtml(e);
        }

        protected override string GetEmptyDesignTimeHtml()
        {
            ControlDesigner designer = (ControlDesigner)this.Component.Site.Container;
            Guid controlId = designer.ControlLink.ID;
            return string.Format(emptyHtml, Messages.ClickHere + EmptyText, controlId, Messages.ClickHere, EmptyText);
        }

        protected virtual string EmptyText
        {
            get
            {
                if (this.Component is ITextControl)
                {
                    return Messages.ToAddContent;
                }
                return Messages.ToEditProperties;
            }
        }
    }
}
