using System;
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Finds controls in the control tree.
    /// </summary>
    public static class ControlHelper
    {
        /// <summary>
        /// Finds the control with the given ID in the naming container of the given control, then
        /// in each naming container above it, up to the page.
        /// </summary>
        /// <returns>The control, or null if none is found.</returns>
        public static Control FindControl(Control control, string id)
        {
            for (Control container = control.NamingContainer; container != null; container = container.NamingContainer)
            {
                Control found = container.FindControl(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Finds, at any depth below the given control, the first control of type T with the given ID.
        /// </summary>
        /// <returns>The control, or null if none is found.</returns>
        public static T GetChildControl<T>(Control parent, string id) where T : Control
        {
            EnsureUserControl(parent, parent.Page);
            foreach (Control child in parent.Controls)
            {
                T found = child as T;
                if (found != null && child.ID == id)
                    return found;
                found = GetChildControl<T>(child, id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Lists, in tree order, all controls of the given type at any depth below the given control.
        /// </summary>
        public static IList<Control> GetChildControls(Control parent, Type type)
        {
            List<Control> found = new List<Control>();
            AddChildControls(parent, type, found);
            return found;
        }

        /// <summary>
        /// Builds the controls of a user control that a template put in a control that is not in
        /// the page yet (Mono builds them only at its Init).
        /// </summary>
        internal static void EnsureUserControl(Control control, Page page)
        {
            UserControl userControl = control as UserControl;
            if (userControl != null && page != null && !userControl.HasControls())
                userControl.InitializeAsUserControl(page);
        }

        private static void AddChildControls(Control parent, Type type, List<Control> found)
        {
            EnsureUserControl(parent, parent.Page);
            foreach (Control child in parent.Controls)
            {
                if (type.IsInstanceOfType(child))
                    found.Add(child);
                AddChildControls(child, type, found);
            }
        }
    }
}
