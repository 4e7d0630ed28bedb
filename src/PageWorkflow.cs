/*
 * Builds the page approval workflow as a tree of activities, each loaded in the workflow's
 * transaction. Three steps are added in order. The first is a listen for sending the page to
 * approval. The second is a listen offering approve or decline. The third is a branch that asks
 * CmsWorkflowService.IsApproved whether to offer publishing. Each event sets an ApprovalStatus and
 * then calls CmsWorkflowService.UpdateStatus with the item id and that same status, so the page's
 * stored status follows the workflow.
 */
namespace Telerik.Cms
{
	using Telerik.Workflow;
	using Telerik.Cms.Resources;

	/// <summary>
	/// Defines the approval workflow, which is used in Cms applications.
	/// </summary>
	public class PageWorkflow : ApprovalWorkflow
	{ 
	    #region Methods
        
		/// <summary>
		/// This method is used to create and configure the steps that the workflow will follow.
		/// </summary> 
		protected override void LoadActivities()
		{
			// The first step waits for the SendForApproval command, and its event is the only
			// child of this listen.
			ListenActivity listenSend = Activity.Load<ListenActivity>(this.Transaction);
			this.AddActivity(listenSend);

			EventActivity eventSend = Activity.Load<EventActivity>(this.Transaction);
			eventSend.Caption = Messages.SendForApproval;
			eventSend.CommandName = "SendForApproval";
			listenSend.AddActivity(eventSend);

			SetApprovalStatusActivity setSend = Activity.Load<SetApprovalStatusActivity>(this.Transaction);
			// Sending resets the status to ForApproval, so a page declined earlier re-enters review
			// with a fresh status.
			setSend.ApprovalStatus = ApprovalStatus.ForApproval;
			eventSend.AddActivity(setSend);

			CallExternalMethodActivity extSend = Activity.Load<CallExternalMethodActivity>(this.Transaction);
			extSend.InterfaceType = typeof(CmsWorkflowService);
			extSend.MethodName = "UpdateStatus";
			// Reading the status from setSend keeps the value passed to UpdateStatus equal to the
			// one this event sets, here ForApproval.
			extSend.Parameters = new object[] { this.ItemId, setSend.ApprovalStatus };
			eventSend.AddActivity(extSend);

			// The second step holds two events, Approve and Decline, under one listen, so the
			// command given picks which status is set.
			ListenActivity listenApprove = Activity.Load<ListenActivity>(this.Transaction);
			this.AddActivity(listenApprove);

			EventActivity eventApprove = Activity.Load<EventActivity>(this.Transaction);
			eventApprove.Caption = Messages.Approve;
			eventApprove.CommandName = "Approve";
			listenApprove.AddActivity(eventApprove);

			SetApprovalStatusActivity setApproved = Activity.Load<SetApprovalStatusActivity>(this.Transaction);
			setApproved.ApprovalStatus = ApprovalStatus.Approved;
			eventApprove.AddActivity(setApproved);

			CallExternalMethodActivity extApprove = Activity.Load<CallExternalMethodActivity>(this.Transaction);
			extApprove.InterfaceType = typeof(CmsWorkflowService);
			extApprove.MethodName = "UpdateStatus";
			extApprove.Parameters = new object[] { this.ItemId, setApproved.ApprovalStatus };
			eventApprove.AddActivity(extApprove);

			// Decline goes into the same listen as Approve rather than into a new step, which
			// makes the two events alternatives.
			EventActivity eventDecline = Activity.Load<EventActivity>(this.Transaction);
			eventDecline.Caption = Messages.Decline;
			eventDecline.CommandName = "Decline";
			listenApprove.AddActivity(eventDecline);

			SetApprovalStatusActivity setDecline = Activity.Load<SetApprovalStatusActivity>(this.Transaction);
			setDecline.ApprovalStatus = ApprovalStatus.Declined;
			eventDecline.AddActivity(setDecline);

			CallExternalMethodActivity extDecline = Activity.Load<CallExternalMethodActivity>(this.Transaction);
			extDecline.InterfaceType = typeof(CmsWorkflowService);
			extDecline.MethodName = "UpdateStatus";
			extDecline.Parameters = new object[] { this.ItemId, setDecline.ApprovalStatus };
			eventDecline.AddActivity(extDecline);

			// The third step calls IsApproved with the item id, which is true only when the
			// workflow's status is Approved.
			IfElseActivity verifyIfElse = Activity.Load<IfElseActivity>(this.Transaction);
			verifyIfElse.InterfaceType = typeof(CmsWorkflowService);
			verifyIfElse.MethodName = "IsApproved";
			verifyIfElse.Parameters = new object[] { this.ItemId };
			this.AddActivity(verifyIfElse);

			// The publish step hangs from the true branch only. The false branch gets no child
			// activities, so a declined page is offered no Publish command.
			ConditionActivity verifyyes = Activity.Load<ConditionActivity>(this.Transaction);
			verifyyes.Condition = true;
			verifyIfElse.AddActivity(verifyyes);

			ConditionActivity verifyno = Activity.Load<ConditionActivity>(this.Transaction);
			verifyno.Condition = false;
			verifyIfElse.AddActivity(verifyno);

			ListenActivity listenPublish = Activity.Load<ListenActivity>(this.Transaction);
			verifyyes.AddActivity(listenPublish);

			EventActivity eventPublish = Activity.Load<EventActivity>(this.Transaction);
			eventPublish.Caption = Messages.Publish;
			eventPublish.CommandName = "Publish";
			listenPublish.AddActivity(eventPublish);

			// PublishPage is added before the Published status activity, so it comes first among
			// this event's children.
			CallExternalMethodActivity extPublish = Activity.Load<CallExternalMethodActivity>(this.Transaction);
			extPublish.InterfaceType = typeof(CmsWorkflowService);
			extPublish.MethodName = "PublishPage";
			extPublish.Parameters = new object[] { this.ItemId };
			eventPublish.AddActivity(extPublish);

			// Published is the last status this tree sets; no later activity changes it.
			SetApprovalStatusActivity setPublish = Activity.Load<SetApprovalStatusActivity>(this.Transaction);
			setPublish.ApprovalStatus = ApprovalStatus.Published;
			eventPublish.AddActivity(setPublish);
		}
		#endregion
	} 
}
