/*
 * Gives a component a site that reports design mode: the constructor attaches the site to the
 * component and names it after the component's type, and GetService returns null for every service
 * type.
 */
using System;
using System.ComponentModel;

namespace Telerik.Cms.Web.UI
{
    public class DesignerSite : ISite
    {
        private IComponent component;
        private IContainer container;
        private string name;

        public DesignerSite(IComponent component, IContainer container)
        {
            this.component = component;
            this.component.Site = this;
            this.container = container;
            name = this.component.GetType().Name;
        }

        public IComponent Component
        {
            get { return this.component; }
        }

        public IContainer Container
        {
            get { return this.container; }
        }

        public bool DesignMode
        {
            get { return true; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        /// <summary>
        /// No services are offered, so any service request through this site gets null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return null;
        }

    }
}
