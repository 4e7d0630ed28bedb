// Stand-in for the Telerik framework library: a module whose data can be exported and imported.
using System.Data;

namespace Telerik
{
	/// <summary>A module whose data the site export carries.</summary>
	public interface IExporterModule
	{
		/// <summary>Returns a copy of the module's data.</summary>
		DataSet Export();

		/// <summary>Loads data that Export returned.</summary>
		void Import(DataSet data);
	}
}
