/*
 * Describes a persisted control by its type, ID, type name, item type and whether it is an .ascx
 * user control, lists the properties to persist, and loads or assigns the live Control for it.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Cms
{
    public interface IWebControlBase
    {
        Type ControlType 
        { 
            get; 
            set; 
        }

        Guid ID
        {
            get;
            set;
        }

        bool IsAscx
        {
            get;
            set;
        }

        string ItemType
        {
            get;
            set;
        }

        string TypeName 
        { 
            get; 
            set; 
        }

        IList<string> PropertiesToPersist
        {
            get;
        }
        
        /// <summary>
        /// One overload loads through a given TemplateControl, the other without one.
        /// </summary>
        Control LoadControl(TemplateControl template);
		Control LoadControl();
        void SetControl(Control ctrl);
    }
}
