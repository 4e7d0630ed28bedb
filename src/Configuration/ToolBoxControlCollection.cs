using System;
using System.Configuration;

namespace Telerik.Cms.Configuration
{
    /// <summary>
    /// Toolbox entries keyed by name; a duplicate name replaces the earlier entry rather than
    /// adding a second one.
    /// </summary>
    public class ToolBoxControlCollection : ConfigurationElementCollection
    {
        /* (non-Javadoc)
		 * @see System.Configuration.ConfigurationElementCollection#CreateNewElement()
		 */
        protected override ConfigurationElement CreateNewElement()
        {
            return new ToolboxControlElement();
        }

        /* (non-Javadoc)
         * @see System.Configuration.ConfigurationElementCollection#CreateNewElement(String elementName)
         */
        protected override ConfigurationElement CreateNewElement(string elementName)
        {
            return new ToolboxControlElement(elementName);
        }

        /* (non-Javadoc)
         * @see System.Configuration.ConfigurationElementCollection#GetElementKey(ConfigurationElement element)
         */
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ToolboxControlElement)element).Name;
        }

        /// <summary>
        /// Insert the element at the end of the collection.
        /// </summary>
        /// <param name="element"></param>
        public void Insert(ToolboxControlElement element)
        {
            base.BaseAdd(element, false);
        }
    }
}
