/*
 * Describes one HTML attribute set on a CMS control: its name, value and ordinal, tied to the
 * control by Control and ControlID.
 */
using System;

namespace Telerik.Cms
{
	public interface IHtmlAttribute
	{
        IWebControlBase Control
        {
            get;
        }

        Guid ControlID
        {
            get;
        }

        string Name
        {
            get;
            set;
        }

        int Ordinal
        {
            get;
            set;
        }

        string Value
        {
            get;
            set;
		}
	}
}
