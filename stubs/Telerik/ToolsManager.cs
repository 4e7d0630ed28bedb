// Stand-in for the Telerik framework library: the admin tools.
// The tools are listed in <telerik><framework><tools> (see Telerik.Framework.FrameworkSection):
//   <tools><add name="export" type="Telerik.Cms.Tools.SiteExporter, Telerik.Cms"/></tools>
// Each type must implement ITool and have a public parameterless constructor.
using System.Collections.Generic;
using Telerik.Framework;

namespace Telerik
{
	/// <summary>Creates the configured tools and keeps them.</summary>
	public static class ToolsManager
	{
		private static readonly object sync = new object();
		private static IDictionary<string, ITool> tools;

		/// <summary>The tools by lower-case name.</summary>
		public static IDictionary<string, ITool> Tools
		{
			get
			{
				lock (sync)
				{
					if (tools == null)
					{
						Dictionary<string, ITool> result = new Dictionary<string, ITool>();
						foreach (ITool tool in FrameworkSection.CreateAll<ITool>(s => s.Tools))
							result.Add(tool.Name.ToLower(), tool);
						tools = result;
					}
					return tools;
				}
			}
		}
	}
}
