// Stand-in for the Telerik.Workflow library: the base of all workflow steps.
using System.Collections.Generic;

namespace Telerik.Workflow
{
	/// <summary>
	/// A workflow step. Unless a step type says otherwise, its child steps run in order.
	/// </summary>
	public class Activity
	{
		private readonly List<Activity> activities = new List<Activity>();
		private Activity parent;
		private WorkflowInstance transaction;

		/// <summary>
		/// Creates a step of the given type for the workflow instance it will run in.
		/// </summary>
		public static T Load<T>(WorkflowInstance transaction) where T : Activity, new()
		{
			T activity = new T();
			activity.transaction = transaction;
			return activity;
		}

		/// <summary>
		/// The workflow instance the step runs in.
		/// </summary>
		public WorkflowInstance Transaction
		{
			get { return this.transaction; }
			internal set { this.transaction = value; }
		}

		public Activity Parent
		{
			get { return this.parent; }
		}

		public IList<Activity> Activities
		{
			get { return this.activities.AsReadOnly(); }
		}

		public void AddActivity(Activity activity)
		{
			activity.parent = this;
			this.activities.Add(activity);
		}

		/// <summary>
		/// Runs the step; true when the workflow stops in it to wait for an event.
		/// </summary>
		internal virtual bool Run(WorkflowRuntime runtime)
		{
			return this.RunFrom(0, runtime);
		}

		/// <summary>
		/// Goes on after a child step has completed; true when the workflow waits again.
		/// </summary>
		internal virtual bool Continue(Activity child, WorkflowRuntime runtime)
		{
			return this.RunFrom(this.activities.IndexOf(child) + 1, runtime);
		}

		private bool RunFrom(int index, WorkflowRuntime runtime)
		{
			for (int i = index; i < this.activities.Count; i++)
			{
				if (this.activities[i].Run(runtime))
					return true;
			}
			return false;
		}
	}
}
