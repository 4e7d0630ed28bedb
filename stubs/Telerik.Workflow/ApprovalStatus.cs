// Stand-in for the Telerik.Workflow library: the stages of an approval workflow.
namespace Telerik.Workflow
{
	/// <summary>
	/// The stage an item has reached in its approval workflow. None (0) means no stage, or no
	/// filter in lists.
	/// </summary>
	public enum ApprovalStatus
	{
		None = 0,
		Draft,
		ForApproval,
		Approved,
		Declined,
		Published
	}
}
