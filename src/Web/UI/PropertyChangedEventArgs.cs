using System;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Carries the name of a changed property and its new value. Both can be reassigned after
    /// construction, and neither is checked for null.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        private object propertyValue;
        private string propertyName;

        public PropertyChangedEventArgs(string propertyName, object propertyValue)
        {
            this.propertyName = propertyName;
            this.propertyValue = propertyValue;
        }

        /// <summary>
        /// Gets or sets property name.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get { return propertyName; }
            set { propertyName = value; }
        }

        /// <summary>
        /// Gets or sets property value.
        /// </summary>
        /// <value>The value.</value>
        public object PropertyValue
        {
            get { return propertyValue; }
            set { propertyValue = value; }
        }
    }
}
