namespace Telerik.Cms.Hosting
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.ComponentModel.Design.Serialization;
	using System.Reflection;
	using System.Web.UI;
	using Telerik.Cms.Web.UI;

	/// <summary>
	/// Hosts the controls of the page editor at design time: keeps the names in use, sites the
	/// controls of the page for their designers and hands out the services it was given.
	/// </summary>
	public class DesignerHost : IDesignerHost, IContainer
	{
		private IServiceContainer services;
		private List<IComponent> components = new List<IComponent>();
		private IList<string> componentNames = new List<string>();
		private Dictionary<IComponent, IDesigner> designers = new Dictionary<IComponent, IDesigner>();
		private Stack<DesignerTransaction> transactions = new Stack<DesignerTransaction>();
		private bool suspend;

		public DesignerHost(IServiceContainer services)
		{
			this.services = services;
		}

		/// <summary>
		/// The lower-case IDs of the controls on the page, so that new names do not repeat them.
		/// </summary>
		public IList<string> ComponentNames
		{
			get { return this.componentNames; }
		}

		/// <summary>
		/// While true, created components are not registered with the host.
		/// </summary>
		public bool Suspend
		{
			get { return this.suspend; }
			set { this.suspend = value; }
		}

		/// <summary>
		/// Loads the control of a CMS control entry and sites it in the ControlDesigner that shows
		/// the entry, so that its designer can render it.
		/// </summary>
		public Control CreateComponent(ICmsWebControl cmsControl, Page page)
		{
			Control control = CmsHelper.LoadWebControl(cmsControl, page);
			new DesignerSite(control, FindDesigner(page, cmsControl) ?? (IContainer)this);
			if (!this.suspend)
				this.Add(control, control.ID);
			return control;
		}

		private static IContainer FindDesigner(Control parent, ICmsWebControl cmsControl)
		{
			foreach (Control child in parent.Controls)
			{
				ControlDesigner designer = child as ControlDesigner;
				if (designer != null)
				{
					if (designer.ControlLink == cmsControl)
						return designer;
				}
				else if (child.HasControls())
				{
					IContainer found = FindDesigner(child, cmsControl);
					if (found != null)
						return found;
				}
			}
			return null;
		}

		internal void OnTransactionClosing(bool commit)
		{
			if (this.TransactionClosing != null)
				this.TransactionClosing(this, new DesignerTransactionCloseEventArgs(commit, this.transactions.Count == 1));
		}

		internal void OnTransactionClosed(bool commit)
		{
			if (this.transactions.Count > 0)
				this.transactions.Pop();
			if (this.TransactionClosed != null)
				this.TransactionClosed(this, new DesignerTransactionCloseEventArgs(commit, this.transactions.Count == 0));
		}

		#region IContainer Members

		public void Add(IComponent component)
		{
			this.Add(component, null);
		}

		/// <summary>
		/// Registers a component; the first one added is the root component.
		/// </summary>
		public void Add(IComponent component, string name)
		{
			if (!this.components.Contains(component))
				this.components.Add(component);
			if (!string.IsNullOrEmpty(name))
				this.componentNames.Add(name.ToLower());
		}

		public ComponentCollection Components
		{
			get { return new ComponentCollection(this.components.ToArray()); }
		}

		public void Remove(IComponent component)
		{
			this.components.Remove(component);
			Control control = component as Control;
			if (control != null && !string.IsNullOrEmpty(control.ID))
				this.componentNames.Remove(control.ID.ToLower());
			IDesigner designer;
			if (this.designers.TryGetValue(component, out designer))
			{
				this.designers.Remove(component);
				designer.Dispose();
			}
		}

		public void Dispose()
		{
			foreach (IDesigner designer in this.designers.Values)
				designer.Dispose();
			this.designers.Clear();
			this.components.Clear();
			this.componentNames.Clear();
		}

		#endregion

		#region IDesignerHost Members

		public event EventHandler Activated;
		public event EventHandler Deactivated;
		public event EventHandler LoadComplete;
		public event DesignerTransactionCloseEventHandler TransactionClosed;
		public event DesignerTransactionCloseEventHandler TransactionClosing;
		public event EventHandler TransactionOpened;
		public event EventHandler TransactionOpening;

		public IContainer Container
		{
			get { return this; }
		}

		public bool InTransaction
		{
			get { return this.transactions.Count > 0; }
		}

		/// <summary>
		/// The host never loads a document; components are added while the page builds.
		/// </summary>
		public bool Loading
		{
			get { return false; }
		}

		public IComponent RootComponent
		{
			get { return this.components.Count > 0 ? this.components[0] : null; }
		}

		public string RootComponentClassName
		{
			get { return this.RootComponent == null ? null : this.RootComponent.GetType().FullName; }
		}

		public string TransactionDescription
		{
			get { return this.transactions.Count > 0 ? this.transactions.Peek().Description : null; }
		}

		public void Activate()
		{
			if (this.Activated != null)
				this.Activated(this, EventArgs.Empty);
		}

		public IComponent CreateComponent(Type componentClass)
		{
			INameCreationService names = (INameCreationService)this.GetService(typeof(INameCreationService));
			return this.CreateComponent(componentClass, names == null ? null : names.CreateName(this, componentClass));
		}

		public IComponent CreateComponent(Type componentClass, string name)
		{
			IComponent component = (IComponent)Activator.CreateInstance(componentClass);
			Control control = component as Control;
			if (control != null && !string.IsNullOrEmpty(name))
				control.ID = name;
			this.Add(component, name);
			return component;
		}

		public DesignerTransaction CreateTransaction()
		{
			return this.CreateTransaction(null);
		}

		public DesignerTransaction CreateTransaction(string description)
		{
			if (this.TransactionOpening != null)
				this.TransactionOpening(this, EventArgs.Empty);
			DesignerTransaction transaction = description == null ? new CmsDesignerTransaction(this) : new CmsDesignerTransaction(this, description);
			this.transactions.Push(transaction);
			if (this.TransactionOpened != null)
				this.TransactionOpened(this, EventArgs.Empty);
			return transaction;
		}

		public void DestroyComponent(IComponent component)
		{
			this.Remove(component);
			component.Dispose();
		}

		/// <summary>
		/// Gets the designer of a component, creating it on first request; null when the
		/// component has none or its designer cannot be built (Mono implements no web designers).
		/// </summary>
		public IDesigner GetDesigner(IComponent component)
		{
			IDesigner designer;
			if (!this.designers.TryGetValue(component, out designer))
			{
				try
				{
					designer = TypeDescriptor.CreateDesigner(component, typeof(IDesigner));
				}
				catch (TargetInvocationException)
				{
					return null;
				}
				if (designer != null)
				{
					designer.Initialize(component);
					this.designers.Add(component, designer);
				}
			}
			return designer;
		}

		public Type GetType(string typeName)
		{
			ITypeResolutionService resolver = (ITypeResolutionService)this.GetService(typeof(ITypeResolutionService));
			return resolver != null ? resolver.GetType(typeName) : Type.GetType(typeName);
		}

		#endregion

		#region IServiceContainer Members

		public void AddService(Type serviceType, object serviceInstance)
		{
			this.services.AddService(serviceType, serviceInstance);
		}

		public void AddService(Type serviceType, object serviceInstance, bool promote)
		{
			this.services.AddService(serviceType, serviceInstance, promote);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback)
		{
			this.services.AddService(serviceType, callback);
		}

		public void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
		{
			this.services.AddService(serviceType, callback, promote);
		}

		public void RemoveService(Type serviceType)
		{
			this.services.RemoveService(serviceType);
		}

		public void RemoveService(Type serviceType, bool promote)
		{
			this.services.RemoveService(serviceType, promote);
		}

		/// <summary>
		/// The host answers for itself; other services come from the container it was given.
		/// </summary>
		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(IDesignerHost) || serviceType == typeof(IContainer))
				return this;
			return this.services.GetService(serviceType);
		}

		#endregion
	}
}
