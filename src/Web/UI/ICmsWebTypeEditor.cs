/*
 * Adds the ID of the edited control to a web UI type editor.
 */
using System;
using Telerik.Web.UI;

namespace Telerik.Cms.Web.UI
{
	public interface ICmsWebTypeEditor : IWebUITypeEditor
	{
        Guid EditedControlId
        {
            get;
            set;
        }
	}
}
