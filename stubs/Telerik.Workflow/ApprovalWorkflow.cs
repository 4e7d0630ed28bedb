// Stand-in for the Telerik.Workflow library: the base of approval workflows.
using System;

namespace Telerik.Workflow
{
	/// <summary>
	/// A workflow that takes an item through approval. Subclasses build its steps in
	/// LoadActivities. A new workflow starts as Draft; once its last step has run it ends, and the
	/// item goes through approval again in a new workflow.
	/// </summary>
	public abstract class ApprovalWorkflow : Activity
	{
		private Guid itemId;
		private ApprovalStatus approvalStatus = ApprovalStatus.Draft;

		/// <summary>
		/// The id of the item under approval; it is also the workflow instance's id.
		/// </summary>
		public Guid ItemId
		{
			get { return this.itemId; }
		}

		public ApprovalStatus ApprovalStatus
		{
			get { return this.approvalStatus; }
			internal set { this.approvalStatus = value; }
		}

		/// <summary>
		/// Builds the steps; Transaction and ItemId are already set.
		/// </summary>
		protected abstract void LoadActivities();

		internal void Initialize(WorkflowInstance instance)
		{
			this.Transaction = instance;
			this.itemId = instance.InstanceId;
			this.LoadActivities();
		}
	}
}
