// Stand-in for the Telerik search library: a control that shows an indexing client's settings.
using System.Collections.Generic;

namespace Telerik.Framework.Search
{
	/// <summary>A control that shows an indexing client's settings read-only.</summary>
	public interface ISearchViewControl
	{
		void InitializeSettings(IDictionary<string, string> settings);
	}
}
