// Stand-in for the Telerik.Workflow library: a step that branches on a service method's answer.
namespace Telerik.Workflow
{
	/// <summary>
	/// Calls a service method returning bool and runs the child <see cref="ConditionActivity"/>
	/// whose Condition equals the answer.
	/// </summary>
	public class IfElseActivity : CallExternalMethodActivity
	{
		internal override bool Run(WorkflowRuntime runtime)
		{
			bool answer = (bool)this.Invoke(runtime);
			foreach (Activity activity in this.Activities)
			{
				ConditionActivity branch = activity as ConditionActivity;
				if (branch != null && branch.Condition == answer)
					return branch.Run(runtime);
			}
			return false;
		}

		internal override bool Continue(Activity child, WorkflowRuntime runtime)
		{
			return false;
		}
	}
}
