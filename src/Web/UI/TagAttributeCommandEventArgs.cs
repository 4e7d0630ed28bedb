/*
 * Carries a command that bubbled out of a TagAttribute row, together with that row and the child
 * control that started the command. The command name and argument are copied through the
 * CommandEventArgs copy constructor.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    public class TagAttributeCommandEventArgs : CommandEventArgs
    {
        private object commandSource;
        private TagAttribute item;

        public TagAttributeCommandEventArgs(TagAttribute item, object commandSource, CommandEventArgs originalArgs)
            : base(originalArgs)
        {
            this.item = item;
            this.commandSource = commandSource;
        }

        public object CommandSource
        {
            get
            {
                return this.commandSource;
            }
        }

        public TagAttribute Item
        {
            get
            {
                return this.item;
            }
        }
    }
}
