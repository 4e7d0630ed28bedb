/*
 * Describes one named string value attached to a CMS control, tied to its owner through Parent,
 * ParentName and ControlID.
 */
using System;

namespace Telerik.Cms
{
	public interface ICmsControlProperty
	{        
        IWebControlBase Parent
        { 
            get;
        }

        string ParentName
        {
            get;
            set;
        }

        Guid ControlID
        {
            get;
            set;
        }

        string Name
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
