/*
 * Exposes the page operations that the approval workflow calls back into: publishing, status
 * updates, archiving and an approval check. A single instance is built by a static field
 * initializer. Its constructor registers the instance with the workflow runtime's external data
 * exchange service, and adds that service to the runtime first if none is there. Each method looks
 * up the page or workflow under a lock on the instance, so these callbacks run one at a time.
 */
namespace Telerik.Cms
{
	using System;
	using Telerik.Workflow;
	using Telerik.Cms.Resources;

	public class CmsWorkflowService
	{
		private CmsManager manager;

		private WorkflowRuntime runtime;

		private CmsWorkflowService()
		{
			this.manager = new CmsManager();
			this.runtime = WorkflowRuntime.Instance;

			// the service should expose the workflows
			ExternalDataExchangeService service = this.runtime.GetService<ExternalDataExchangeService>();
			if (service == null)
			{
				service = new ExternalDataExchangeService();
				this.runtime.AddService(service);
			}
			service.AddService(this);
		}

		private static CmsWorkflowService instance = new CmsWorkflowService();

		public static CmsWorkflowService Instance
		{
			get
			{
				return CmsWorkflowService.instance;
			}
		}

		public void PublishPage(Guid workflowId)
		{ 
			// get the page
			lock (this)
			{
				// The page is found through its workflow id; if no page matches, nothing happens.
				ICmsPage page = this.manager.GetPageByWorkflow(workflowId);
				if (page != null)
				{
					page.Publish();
				}
			}
		}

		public void UpdateStatus(Guid workflowId, ApprovalStatus status)
		{
			// get the page
			lock (this)
			{
				ICmsPage page = this.manager.GetPageByWorkflow(workflowId);
				if (page != null)
				{
					page.UpdateStatus(status);
				}
			}
		}

		public void ArchivePage(Guid pageId)
		{
			// get the page
			lock (this)
			{
				// The page is loaded for editing and cast to ICmsPage; a missing page or another
				// page type is skipped.
				ICmsPage page = this.manager.GetPage(pageId, true) as ICmsPage;
				if (page != null)
				{
					page.Archive();
				}
			}
		}

		public bool IsApproved(Guid pageId)
		{
			lock (this)
			{
				// The workflow is looked up by the page id and read as a PageWorkflow, and only
				// the Approved status gives true.
				PageWorkflow workflow = (PageWorkflow)this.runtime.GetWorkflow(pageId).Activity;
				return workflow.ApprovalStatus == ApprovalStatus.Approved;
			}
		}

		public static void Initialize()
		{
		}
	}
}
