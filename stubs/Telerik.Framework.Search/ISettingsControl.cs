// Stand-in for the Telerik search library: a control that edits an indexing client's settings.
using System.Collections.Generic;

namespace Telerik.Framework.Search
{
	/// <summary>A control that edits an indexing client's settings.</summary>
	public interface ISettingsControl
	{
		/// <summary>Shows the given settings.</summary>
		void InitSettings(IDictionary<string, string> settings);

		/// <summary>Returns the settings as edited.</summary>
		IDictionary<string, string> GetSettings();
	}
}
