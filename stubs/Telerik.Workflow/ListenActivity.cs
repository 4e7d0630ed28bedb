// Stand-in for the Telerik.Workflow library: a step that waits for one of its events.
namespace Telerik.Workflow
{
	/// <summary>
	/// Stops the workflow until one of its child <see cref="EventActivity"/> steps is executed;
	/// only that branch runs.
	/// </summary>
	public class ListenActivity : Activity
	{
		internal override bool Run(WorkflowRuntime runtime)
		{
			this.Transaction.Waiting = this;
			return true;
		}

		internal override bool Continue(Activity child, WorkflowRuntime runtime)
		{
			return false;
		}
	}
}
