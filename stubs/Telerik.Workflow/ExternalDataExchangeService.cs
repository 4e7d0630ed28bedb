// Stand-in for the Telerik.Workflow library: the services that workflow steps call by name.
using System;
using System.Collections.Generic;

namespace Telerik.Workflow
{
	/// <summary>
	/// Holds the objects whose methods <see cref="CallExternalMethodActivity"/> steps call; a
	/// step finds its object by type.
	/// </summary>
	public class ExternalDataExchangeService
	{
		private readonly List<object> services = new List<object>();

		public void AddService(object service)
		{
			lock (this.services)
				this.services.Add(service);
		}

		internal object GetService(Type type)
		{
			lock (this.services)
				return this.services.Find(type.IsInstanceOfType);
		}
	}
}
