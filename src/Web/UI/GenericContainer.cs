using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Naming container that a control instantiates its template in. It finds the template's
    /// controls at any depth (also inside the user control of an .ascx template), shows messages
    /// in the template's MessageControl and raises the commands bubbled up from the template.
    /// </summary>
    /// <typeparam name="TOwner">The control that owns the template.</typeparam>
    public class GenericContainer<TOwner> : Control, INamingContainer
        where TOwner : Control
    {
        private TOwner owner;
        private bool bubbleCommands;

        public GenericContainer(TOwner owner)
            : this(owner, false)
        {
        }

        /// <param name="bubbleCommands">
        /// True to let commands go on bubbling to the owner's ancestors after the Command event;
        /// otherwise they stop here.
        /// </param>
        public GenericContainer(TOwner owner, bool bubbleCommands)
        {
            this.owner = owner;
            this.bubbleCommands = bubbleCommands;
        }

        /// <summary>
        /// Raised for each command bubbled up from the template's controls.
        /// </summary>
        public event CommandEventHandler Command;

        public TOwner Owner
        {
            get { return this.owner; }
        }

        /// <summary>
        /// The user control an .ascx template was loaded into, or this container for a template
        /// instantiated straight into it.
        /// </summary>
        public Control TemplateContainer
        {
            get
            {
                foreach (Control child in this.Controls)
                {
                    if (child is UserControl)
                    {
                        this.EnsureUserControl(child);
                        return child;
                    }
                }
                return this;
            }
        }

        /// <summary>
        /// Finds the nearest control with the given ID (case-insensitive) that is of the given type.
        /// </summary>
        /// <param name="required">True to throw when there is none; otherwise null is returned.</param>
        public Control FindControl(Type type, string id, bool required)
        {
            foreach (Control control in this.Descendants())
            {
                if (String.Equals(control.ID, id, StringComparison.OrdinalIgnoreCase) && type.IsInstanceOfType(control))
                    return control;
            }
            if (required)
                throw new InvalidOperationException(String.Format("The template of {0} must contain a {1} with ID \"{2}\".", typeof(TOwner).Name, type.Name, id));
            return null;
        }

        public T FindRequiredControl<T>(string id) where T : class
        {
            return (T)(object)this.FindControl(typeof(T), id, true);
        }

        /// <summary>
        /// Finds the nearest control of the given type, whatever its ID; throws when there is none.
        /// </summary>
        public T FindRequiredControl<T>() where T : class
        {
            foreach (Control control in this.Descendants())
            {
                T found = control as T;
                if (found != null)
                    return found;
            }
            throw new InvalidOperationException(String.Format("The template of {0} must contain a {1}.", typeof(TOwner).Name, typeof(T).Name));
        }

        public T FindOptionalControl<T>(string id) where T : class
        {
            return (T)(object)this.FindControl(typeof(T), id, false);
        }

        /// <summary>
        /// All controls of the given type, keyed by their path below this container.
        /// </summary>
        public Dictionary<string, Control> FindControls<T>() where T : class
        {
            Dictionary<string, Control> found = new Dictionary<string, Control>();
            this.CollectControls<T>(this, String.Empty, found);
            return found;
        }

        /// <summary>
        /// Shows the message in the nearest MessageControl of the template; does nothing without one.
        /// </summary>
        public void ShowMessage(string message, MessageMode mode)
        {
            foreach (Control control in this.Descendants())
            {
                MessageControl messageControl = control as MessageControl;
                if (messageControl != null)
                {
                    messageControl.Message = message;
                    messageControl.Mode = mode;
                    return;
                }
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            CommandEventArgs e = args as CommandEventArgs;
            if (e == null)
                return false;
            if (this.Command != null)
                this.Command(this, e);
            return !this.bubbleCommands;
        }

        /// <summary>
        /// The controls below this one, breadth first, so nearer controls come first.
        /// </summary>
        private IEnumerable<Control> Descendants()
        {
            Queue<Control> queue = new Queue<Control>();
            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                Control parent = queue.Dequeue();
                this.EnsureUserControl(parent);
                if (!parent.HasControls())
                    continue;
                foreach (Control child in parent.Controls)
                {
                    yield return child;
                    queue.Enqueue(child);
                }
            }
        }

        private void EnsureUserControl(Control control)
        {
            ControlHelper.EnsureUserControl(control, this.Page ?? this.owner.Page);
        }

        private void CollectControls<T>(Control parent, string path, Dictionary<string, Control> found) where T : class
        {
            this.EnsureUserControl(parent);
            if (!parent.HasControls())
                return;
            for (int i = 0; i < parent.Controls.Count; i++)
            {
                Control child = parent.Controls[i];
                string childPath = path + "$" + (String.IsNullOrEmpty(child.ID) ? "#" + i : child.ID);
                if (child is T)
                    found[childPath] = child;
                this.CollectControls<T>(child, childPath, found);
            }
        }
    }
}
