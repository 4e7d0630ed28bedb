// Stand-in for the Telerik.Workflow library: bulk workflow commands for a list of items.
namespace Telerik.Workflow.WebControls
{
	/// <summary>
	/// Shows the commands of the bound workflow like <see cref="WorkflowMenu"/>, but runs none:
	/// the host applies the clicked command (the Command event's argument) to the items it chose.
	/// </summary>
	public class WorkflowActionCommnads : WorkflowMenu
	{
		protected override void ExecuteCommand(string commandName)
		{
		}
	}
}
