// Stand-in for the Telerik.Workflow library: one branch of an if-else step.
namespace Telerik.Workflow
{
	/// <summary>
	/// A branch of an <see cref="IfElseActivity"/>, taken when the answer equals Condition.
	/// </summary>
	public class ConditionActivity : Activity
	{
		private bool condition;

		public bool Condition
		{
			get { return this.condition; }
			set { this.condition = value; }
		}
	}
}
