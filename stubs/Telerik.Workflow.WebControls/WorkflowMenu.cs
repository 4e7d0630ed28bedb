// Stand-in for the Telerik.Workflow library: a menu of the commands a workflow waits for.
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Workflow.WebControls
{
	/// <summary>
	/// Shows the commands that the bound workflows wait for as link buttons. A click runs the
	/// command on each bound workflow, then raises <see cref="Command"/>.
	/// </summary>
	public class WorkflowMenu : WebControl, INamingContainer
	{
		private static readonly object CommandKey = new object();
		private Guid[] dataSource;
		private int commandsCount;

		/// <summary>
		/// Occurs after a command has been clicked; CommandArgument is the command name.
		/// </summary>
		public event CommandEventHandler Command
		{
			add { this.Events.AddHandler(CommandKey, value); }
			remove { this.Events.RemoveHandler(CommandKey, value); }
		}

		/// <summary>
		/// The ids of the workflows to show; taken on DataBind.
		/// </summary>
		public Guid[] DataSource
		{
			get { return this.dataSource; }
			set { this.dataSource = value; }
		}

		public int CommandsCount
		{
			get
			{
				this.EnsureChildControls();
				return this.commandsCount;
			}
		}

		/// <summary>
		/// The first bound workflow, or null.
		/// </summary>
		public WorkflowInstance GetWorkflow()
		{
			List<Guid> ids = this.BoundIds;
			return ids.Count == 0 ? null : WorkflowRuntime.Instance.GetWorkflow(ids[0]);
		}

		public override void DataBind()
		{
			this.ViewState["ids"] = this.dataSource == null ? string.Empty : string.Join(",", this.dataSource);
			this.ChildControlsCreated = false;
			base.DataBind();
		}

		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
			this.ChildControlsCreated = false;
		}

		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			this.commandsCount = 0;
			List<string> names = new List<string>();
			foreach (Guid id in this.BoundIds)
			{
				WorkflowInstance workflow = WorkflowRuntime.Instance.GetWorkflow(id);
				if (workflow == null)
					continue;
				foreach (EventActivity command in workflow.GetCommands())
				{
					if (names.Contains(command.CommandName))
						continue;
					names.Add(command.CommandName);
					LinkButton button = new LinkButton();
					button.ID = command.CommandName;
					button.Text = command.Caption;
					button.CommandName = command.CommandName;
					button.CommandArgument = command.CommandName;
					this.Controls.Add(button);
					this.Controls.Add(new LiteralControl(" "));
					this.commandsCount++;
				}
			}
		}

		protected override bool OnBubbleEvent(object source, EventArgs args)
		{
			CommandEventArgs e = args as CommandEventArgs;
			if (e == null)
				return false;
			this.ExecuteCommand(e.CommandName);
			this.ChildControlsCreated = false;
			this.OnCommand(e);
			return true;
		}

		/// <summary>
		/// Runs the command on each bound workflow that waits for it.
		/// </summary>
		protected virtual void ExecuteCommand(string commandName)
		{
			foreach (Guid id in this.BoundIds)
			{
				WorkflowInstance workflow = WorkflowRuntime.Instance.GetWorkflow(id);
				if (workflow == null)
					continue;
				foreach (EventActivity command in workflow.GetCommands())
				{
					if (command.CommandName == commandName)
					{
						command.Execute(WorkflowRuntime.Instance);
						break;
					}
				}
			}
		}

		protected virtual void OnCommand(CommandEventArgs e)
		{
			CommandEventHandler handler = (CommandEventHandler)this.Events[CommandKey];
			if (handler != null)
				handler(this, e);
		}

		private List<Guid> BoundIds
		{
			get
			{
				List<Guid> ids = new List<Guid>();
				string value = (string)this.ViewState["ids"];
				if (!string.IsNullOrEmpty(value))
				{
					foreach (string id in value.Split(','))
						ids.Add(new Guid(id));
				}
				return ids;
			}
		}
	}
}
