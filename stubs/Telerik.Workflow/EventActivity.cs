// Stand-in for the Telerik.Workflow library: a command that a waiting workflow can receive.
using System;

namespace Telerik.Workflow
{
	/// <summary>
	/// A command offered while its parent <see cref="ListenActivity"/> waits. Executing it runs
	/// its child steps, then the workflow goes on after the listen step.
	/// </summary>
	public class EventActivity : Activity
	{
		private string caption;
		private string commandName;

		public string Caption
		{
			get { return this.caption; }
			set { this.caption = value; }
		}

		public string CommandName
		{
			get { return this.commandName; }
			set { this.commandName = value; }
		}

		/// <summary>
		/// Runs the command. It is ignored when the workflow is not waiting for it. If a step
		/// throws, the workflow is left as it was before the command.
		/// </summary>
		public void Execute(WorkflowRuntime runtime)
		{
			WorkflowInstance instance = this.Transaction;
			lock (runtime.Sync)
			{
				if (instance == null || instance.Waiting == null || instance.Waiting != this.Parent)
					return;
				ApprovalWorkflow workflow = (ApprovalWorkflow)instance.Activity;
				ApprovalStatus status = workflow.ApprovalStatus;
				try
				{
					instance.Waiting = null;
					if (!this.Run(runtime))
						instance.Resume(this.Parent, runtime);
				}
				catch
				{
					instance.Waiting = (ListenActivity)this.Parent;
					workflow.ApprovalStatus = status;
					throw;
				}
				runtime.Save();
			}
		}
	}
}
