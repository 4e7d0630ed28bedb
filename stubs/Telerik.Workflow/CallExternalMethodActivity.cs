// Stand-in for the Telerik.Workflow library: a step that calls a method of a registered service.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Telerik.Workflow
{
	/// <summary>
	/// Calls <see cref="MethodName"/> with <see cref="Parameters"/> on the service of
	/// <see cref="InterfaceType"/> registered in the runtime's <see cref="ExternalDataExchangeService"/>.
	/// </summary>
	public class CallExternalMethodActivity : Activity
	{
		private Type interfaceType;
		private string methodName;
		private object[] parameters;

		public Type InterfaceType
		{
			get { return this.interfaceType; }
			set { this.interfaceType = value; }
		}

		public string MethodName
		{
			get { return this.methodName; }
			set { this.methodName = value; }
		}

		public object[] Parameters
		{
			get { return this.parameters; }
			set { this.parameters = value; }
		}

		internal override bool Run(WorkflowRuntime runtime)
		{
			this.Invoke(runtime);
			return false;
		}

		internal object Invoke(WorkflowRuntime runtime)
		{
			ExternalDataExchangeService exchange = runtime.GetService<ExternalDataExchangeService>();
			object service = exchange == null ? null : exchange.GetService(this.interfaceType);
			if (service == null)
				throw new InvalidOperationException("No service of type " + this.interfaceType + " is registered with the workflow runtime.");
			MethodInfo method = this.interfaceType.GetMethod(this.methodName);
			if (method == null)
				throw new MissingMethodException(this.interfaceType.FullName, this.methodName);
			try
			{
				return method.Invoke(service, this.parameters);
			}
			catch (TargetInvocationException ex)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}
	}
}
