/*
 * Provides a Web Forms root designer with no backing document. Script and control edits are
 * ignored, queries return empty values, and the view reports itself as locked and never loading.
 * The only working part is the reference manager, which is created on first request and reused
 * afterwards.
 */
namespace Telerik.Cms.Hosting
{
    using System.ComponentModel.Design;
    using System.Web.UI;
    using System.Web.UI.Design;

    public class CmsWebRootDesigner : WebFormsRootDesigner
    {
        /// <summary>
        /// Stays null until ReferenceManager is first read, then holds the one instance returned on
        /// every later read.
        /// </summary>
        private WebFormsReferenceManager referenceManager;

        public override void AddClientScriptToDocument(ClientScriptItem scriptItem)
        {
        }

        public override string AddControlToDocument(Control newControl, Control referenceControl, ControlLocation location)
        {
            // No markup is produced for the added control, so callers get an empty string instead
            // of a tag.
            return string.Empty;
        }

        public override ClientScriptItemCollection GetClientScriptsInDocument()
        {
            // Returns a new empty collection on each call rather than null, so callers can
            // enumerate it without a check.
            return new ClientScriptItemCollection(new ClientScriptItem[0]);
        }

        protected override void GetControlViewAndTag(Control control, out IControlDesignerView view, out IControlDesignerTag tag)
        {
            // Both out parameters must be assigned, and null means no view or tag exists for the
            // control.
            view = null;
            tag = null;
        }

        public override void RemoveClientScriptFromDocument(string clientScriptId)
        {
        }

        public override void RemoveControlFromDocument(Control control)
        {
        }

        public override string DocumentUrl
        {
            get
            {
                return string.Empty;
            }
        }

        public override bool IsDesignerViewLocked
        {
            get
            {
                return true;
            }
        }

        public override bool IsLoading
        {
            get
            {
                return false;
            }
        }

        public override WebFormsReferenceManager ReferenceManager
        {
            get
            {
                if (this.referenceManager == null)
                {
                    this.referenceManager = new CmsWebReferenceManager();
                }
                return this.referenceManager;
            }
        }
    }
}
