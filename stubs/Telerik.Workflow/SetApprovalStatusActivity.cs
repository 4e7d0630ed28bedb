// Stand-in for the Telerik.Workflow library: a step that sets the workflow's approval status.
namespace Telerik.Workflow
{
	/// <summary>
	/// Sets the <see cref="ApprovalWorkflow.ApprovalStatus"/> of the workflow it belongs to.
	/// </summary>
	public class SetApprovalStatusActivity : Activity
	{
		private ApprovalStatus approvalStatus;

		public ApprovalStatus ApprovalStatus
		{
			get { return this.approvalStatus; }
			set { this.approvalStatus = value; }
		}

		internal override bool Run(WorkflowRuntime runtime)
		{
			for (Activity activity = this.Parent; activity != null; activity = activity.Parent)
			{
				ApprovalWorkflow workflow = activity as ApprovalWorkflow;
				if (workflow != null)
				{
					workflow.ApprovalStatus = this.approvalStatus;
					break;
				}
			}
			return false;
		}
	}
}
