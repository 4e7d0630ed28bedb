/*
 * Command event data that copies the command name and argument from an existing CommandEventArgs
 * and adds the HeaderTag item and the object that raised the command.
 */
namespace Telerik.Cms.Web.UI
{
	using System.Web.UI.WebControls;

	public class HeaderTagCommandEventArgs : CommandEventArgs
	{
        public HeaderTagCommandEventArgs(HeaderTag item, object commandSource, CommandEventArgs originalArgs)
			: base(originalArgs)
		{
			this.item = item;
			this.commandSource = commandSource;
		}

		#region Properties

		public object CommandSource
		{
			get { return this.commandSource; }
		}

		public HeaderTag Item
		{
			get { return this.item; }
		}

		#endregion


		#region Fields

		private object commandSource;
        private HeaderTag item;

		#endregion
	}
}
