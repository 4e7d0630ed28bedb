/*
 * Carries a command raised inside one UrlField to the owning list, keeping the original command
 * name and argument along with the field and the control that raised it.
 */
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    public class UrlFieldCommandEventArgs : CommandEventArgs
    {
        private object commandSource;
        private UrlField item;

        public UrlFieldCommandEventArgs(UrlField item, object commandSource, CommandEventArgs originalArgs) :
            base(originalArgs)
        {
            this.item = item;
            this.commandSource = commandSource;
        }

        public object CommandSource
        {
            get { return this.commandSource; }
        }

        public UrlField Item
        {
            get { return this.item; }
        }
    }
}
