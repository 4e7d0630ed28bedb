// Stand-in for the Telerik framework library: a module with an admin panel and toolbox controls.
using System.Collections.Generic;
using System.Web.UI;
using Telerik.Web;

namespace Telerik
{
	/// <summary>A module that offers controls for the toolbox and an admin panel.</summary>
	public interface IWebModule : IModule
	{
		/// <summary>The controls the module adds to the toolbox; may be null.</summary>
		ICollection<IToolboxItem> Controls { get; }

		/// <summary>Creates the module's admin panel.</summary>
		Control CreateControlPanel(TemplateControl parent);
	}
}
