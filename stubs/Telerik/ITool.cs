// Stand-in for the Telerik framework library: an admin tool.
using System.Web.UI;

namespace Telerik
{
	/// <summary>An admin tool, listed by ToolsManager.</summary>
	public interface ITool
	{
		string Name { get; }

		string Title { get; }

		string Description { get; }

		/// <summary>Creates the tool's panel.</summary>
		Control CreateControlPanel(TemplateControl parent);
	}
}
