/*
 * Describes one toolbox entry in configuration: a name, section, type, URL, description and a
 * flag. Each property reads and writes the element's attribute bag by its XML attribute name.
 * ToolBoxControlCollection keys entries by Name, so two entries with the same name collide.
 */
using System;
using System.Configuration;

namespace Telerik.Cms.Configuration
{
    public class ToolboxControlElement : ConfigurationElement {

		public ToolboxControlElement()
		{
		}

		/// <summary>
		/// Used by the collection's CreateNewElement(elementName), so an element made that way
		/// starts with its key already set.
		/// </summary>
		public ToolboxControlElement(string name)
		{
			this.Name = name;
		}
		
		public ToolboxControlElement(string name, string section, string type)
		{
			this.Name = name;
			this.Section = section;
			this.Type = type;
		}

		/**
		 * @return Returns the Name.
		 */
		[ConfigurationPropertyAttribute("name", DefaultValue="WebControl",IsRequired=true, IsKey=true)]
		public string Name {
			// Name is the collection key, so changing it on an element already in a collection
			// changes how that element is looked up.
			get { return (string) this["name"]; }
			set { this["name"] = value; }
		}

		[ConfigurationPropertyAttribute("section", DefaultValue="General", IsRequired=true)]
		public string Section 
		{
			get { return (string)this["section"]; }
			set { this["section"] = value; }
		}

		/**
		 * @return Returns the Type.
		 */
		[ConfigurationPropertyAttribute("type", DefaultValue="",IsRequired=false)]
		public string Type {
			get { return (string) this["type"]; }
			set { this["type"] = value; }
		}

        [ConfigurationPropertyAttribute("url", DefaultValue ="",IsRequired=false)]
        public string Url 
        {
			get { return (string) this["url"]; }
			set { this["url"] = value; }
        }

        [ConfigurationPropertyAttribute("description", DefaultValue ="",IsRequired=false)]
        public string Description 
        {
			get { return (string) this["description"]; }
			set { this["description"] = value; }
        }

        [ConfigurationPropertyAttribute("overrideToolboxItem", DefaultValue = "True", IsRequired = false)]
        public bool OverrideToolboxItem {
            get
            {
                // The null check falls back to true, matching the declared default, when the bag
                // holds no value under this name.
                object value = this["overrideToolboxItem"];
                return value != null ? (bool)value : true;
            }
            set { this["overrideToolboxItem"] = value; }
        }
	}
}
