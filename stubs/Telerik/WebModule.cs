// Stand-in for the Telerik framework library: a base for web modules.
using System.Collections.Generic;
using System.Web.UI;
using Telerik.Web;

namespace Telerik
{
	/// <summary>
	/// A base for web modules whose admin panel differs when it is shown as a service.
	/// </summary>
	public abstract class WebModule : IWebModule
	{
		public abstract string Name { get; }

		public abstract string Title { get; }

		public virtual ICollection<IToolboxItem> Controls
		{
			get { return null; }
		}

		public Control CreateControlPanel(TemplateControl parent)
		{
			return this.CreateControlPanel(parent, false);
		}

		/// <summary>Creates the admin panel; asService is true on the services screen.</summary>
		public abstract Control CreateControlPanel(TemplateControl parent, bool asService);
	}
}
