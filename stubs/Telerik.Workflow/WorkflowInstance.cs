// Stand-in for the Telerik.Workflow library: one running workflow and the step it waits in.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Telerik.Workflow
{
	/// <summary>
	/// A workflow kept by the <see cref="WorkflowRuntime"/> under its id.
	/// </summary>
	public class WorkflowInstance
	{
		private readonly Guid instanceId;
		private readonly ApprovalWorkflow activity;
		private ListenActivity waiting;

		internal WorkflowInstance(Guid instanceId, Type workflowType)
		{
			this.instanceId = instanceId;
			this.activity = (ApprovalWorkflow)Activator.CreateInstance(workflowType);
			this.activity.Initialize(this);
		}

		/// <summary>
		/// The workflow's root step.
		/// </summary>
		public Activity Activity
		{
			get { return this.activity; }
		}

		internal Guid InstanceId
		{
			get { return this.instanceId; }
		}

		/// <summary>
		/// The listen step the workflow waits in, or null when it waits for nothing.
		/// </summary>
		internal ListenActivity Waiting
		{
			get { return this.waiting; }
			set { this.waiting = value; }
		}

		/// <summary>
		/// The commands the workflow is waiting for.
		/// </summary>
		internal IEnumerable<EventActivity> GetCommands()
		{
			if (this.waiting != null)
			{
				foreach (Activity child in this.waiting.Activities)
				{
					EventActivity command = child as EventActivity;
					if (command != null)
						yield return command;
				}
			}
		}

		/// <summary>
		/// Goes on after a step has completed, climbing to the enclosing steps; when the root has
		/// completed the workflow ends and waits for nothing.
		/// </summary>
		internal void Resume(Activity completed, WorkflowRuntime runtime)
		{
			for (Activity step = completed; step.Parent != null; step = step.Parent)
			{
				if (step.Parent.Continue(step, runtime))
					return;
			}
		}

		internal void Save(XmlElement element)
		{
			element.SetAttribute("id", this.instanceId.ToString());
			element.SetAttribute("type", this.activity.GetType().AssemblyQualifiedName);
			element.SetAttribute("status", this.activity.ApprovalStatus.ToString());
			element.SetAttribute("step", this.AllSteps().IndexOf(this.waiting).ToString());
		}

		internal void Load(XmlElement element)
		{
			this.activity.ApprovalStatus = (ApprovalStatus)Enum.Parse(typeof(ApprovalStatus), element.GetAttribute("status"));
			int step = int.Parse(element.GetAttribute("step"));
			this.waiting = step < 0 ? null : (ListenActivity)this.AllSteps()[step];
		}

		private List<Activity> AllSteps()
		{
			List<Activity> steps = new List<Activity>();
			AddSteps(this.activity, steps);
			return steps;
		}

		private static void AddSteps(Activity step, List<Activity> steps)
		{
			steps.Add(step);
			foreach (Activity child in step.Activities)
				AddSteps(child, steps);
		}
	}
}
