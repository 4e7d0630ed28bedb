// Stand-in for the Telerik.Workflow library: the runtime that keeps workflows and services.
// Workflow state is kept in ~/App_Data/Workflows.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml;

namespace Telerik.Workflow
{
	/// <summary>
	/// Keeps the workflow instances by id, and the services their steps call.
	/// </summary>
	public class WorkflowRuntime
	{
		private static readonly WorkflowRuntime instance = new WorkflowRuntime();

		internal readonly object Sync = new object();
		private readonly List<object> services = new List<object>();
		private readonly Dictionary<Guid, WorkflowInstance> workflows = new Dictionary<Guid, WorkflowInstance>();
		private Dictionary<Guid, XmlElement> stored;

		private WorkflowRuntime()
		{
		}

		public static WorkflowRuntime Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// The first service of the given type, or null.
		/// </summary>
		public T GetService<T>()
		{
			lock (this.Sync)
			{
				foreach (object service in this.services)
				{
					if (service is T)
						return (T)service;
				}
				return default(T);
			}
		}

		public void AddService(object service)
		{
			lock (this.Sync)
				this.services.Add(service);
		}

		/// <summary>
		/// The workflow with the given id, or null if there is none.
		/// </summary>
		public WorkflowInstance GetWorkflow(Guid instanceId)
		{
			lock (this.Sync)
			{
				WorkflowInstance workflow;
				if (!this.workflows.TryGetValue(instanceId, out workflow))
				{
					XmlElement element;
					if (!this.Stored.TryGetValue(instanceId, out element))
						return null;
					workflow = new WorkflowInstance(instanceId, Type.GetType(element.GetAttribute("type"), true));
					workflow.Load(element);
					this.workflows.Add(instanceId, workflow);
				}
				return workflow;
			}
		}

		/// <summary>
		/// Starts a workflow of the given <see cref="ApprovalWorkflow"/> type under the given id
		/// (the id of the item it approves), replacing any workflow kept under that id.
		/// </summary>
		public WorkflowInstance CreateWorkflow(Type workflowType, Guid instanceId)
		{
			lock (this.Sync)
			{
				WorkflowInstance workflow = new WorkflowInstance(instanceId, workflowType);
				workflow.Activity.Run(this);
				this.Stored.Remove(instanceId);
				this.workflows[instanceId] = workflow;
				this.Save();
				return workflow;
			}
		}

		internal void Save()
		{
			lock (this.Sync)
			{
				XmlDocument doc = new XmlDocument();
				XmlElement root = doc.CreateElement("workflows");
				doc.AppendChild(root);
				foreach (KeyValuePair<Guid, XmlElement> entry in this.Stored)
				{
					if (!this.workflows.ContainsKey(entry.Key))
						root.AppendChild(doc.ImportNode(entry.Value, true));
				}
				foreach (WorkflowInstance workflow in this.workflows.Values)
				{
					XmlElement element = doc.CreateElement("workflow");
					workflow.Save(element);
					root.AppendChild(element);
				}
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				doc.Save(path);
			}
		}

		private Dictionary<Guid, XmlElement> Stored
		{
			get
			{
				if (this.stored == null)
				{
					Dictionary<Guid, XmlElement> records = new Dictionary<Guid, XmlElement>();
					if (File.Exists(FilePath))
					{
						XmlDocument doc = new XmlDocument();
						doc.Load(FilePath);
						foreach (XmlElement element in doc.DocumentElement.SelectNodes("workflow"))
							records[new Guid(element.GetAttribute("id"))] = element;
					}
					this.stored = records;
				}
				return this.stored;
			}
		}

		private static string FilePath
		{
			get
			{
				return HostingEnvironment.IsHosted
					? HostingEnvironment.MapPath("~/App_Data/Workflows.xml")
					: Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "Workflows.xml");
			}
		}
	}
}
