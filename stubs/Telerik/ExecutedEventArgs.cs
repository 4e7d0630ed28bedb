// Stand-in for the Telerik framework library: data of a command a provider has carried out.
using System;

namespace Telerik
{
	/// <summary>
	/// Describes a command a provider has carried out: its name, the id of the item and the item.
	/// </summary>
	public class ExecutedEventArgs : EventArgs
	{
		private readonly string commandName;
		private readonly Guid itemId;
		private readonly object data;

		public ExecutedEventArgs(string commandName, Guid itemId, object data)
		{
			this.commandName = commandName;
			this.itemId = itemId;
			this.data = data;
		}

		public string CommandName
		{
			get { return this.commandName; }
		}

		public Guid ItemID
		{
			get { return this.itemId; }
		}

		public object Data
		{
			get { return this.data; }
		}
	}
}
