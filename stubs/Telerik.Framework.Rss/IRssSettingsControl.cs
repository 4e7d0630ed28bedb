// Stand-in for the Telerik RSS framework: a control that edits a feed channel's settings.
using System.Collections.Generic;

namespace Telerik.Framework.Rss
{
	/// <summary>A control that edits a feed channel's settings.</summary>
	public interface IRssSettingsControl
	{
		/// <summary>Shows the given settings.</summary>
		void InitSettings(IDictionary<string, string> settings);

		/// <summary>Returns the settings as edited.</summary>
		IDictionary<string, string> SaveSettings();
	}
}
