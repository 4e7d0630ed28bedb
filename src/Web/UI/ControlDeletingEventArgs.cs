/*
 * Carries the CMS control link whose delete command ControlDesigner handled, passed to
 * ControlDeleting subscribers.
 */
using System;

namespace Telerik.Cms.Web.UI
{
    public class ControlDeletingEventArgs : EventArgs
    {
        private Telerik.Cms.ICmsWebControl control;

        public ControlDeletingEventArgs(Telerik.Cms.ICmsWebControl control)
        {
            this.control = control;
        }

        public Telerik.Cms.ICmsWebControl Control
        {
            get { return control; }
        }
    }
}
