// Stand-in for the Telerik RSS framework: a control that shows a feed channel's settings.
using System.Collections.Generic;

namespace Telerik.Framework.Rss
{
	/// <summary>A control that shows a feed channel's settings read-only.</summary>
	public interface IRssViewControl
	{
		void InitializeSettings(IDictionary<string, string> settings);
	}
}
