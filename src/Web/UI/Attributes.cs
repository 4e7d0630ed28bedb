/*
 * Supplies designer attributes whose default value and description are stored as resource keys and
 * replaced, on first read, by strings from Messages.ResourceManager. Each one overrides TypeId to
 * report its base attribute type, so component model lookups treat it as that standard attribute.
 */
using System;
using System.ComponentModel;
using Telerik.Cms.Resources;

namespace Telerik.Cms.Web.UI
{
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class WebSysDefaultValueAttribute : DefaultValueAttribute
    {
        /// <summary>
        /// Set on the first read of Value, so the resource lookup and conversion run once; the
        /// result is then kept through SetValue.
        /// </summary>
        private bool _localized;
        /// <summary>
        /// Target type for converting the resource string; when null, the looked-up string is kept
        /// as is.
        /// </summary>
        private Type _type;

        internal WebSysDefaultValueAttribute(string value) : base(value)
        {
        }

        internal WebSysDefaultValueAttribute(Type type, string value) : base(value)
        {
            _type = type;
        }

        /// <summary>
        /// Attribute collections key attributes by TypeId, so reporting DefaultValueAttribute's
        /// type makes this count as a plain default value attribute.
        /// </summary>
        public override object TypeId
        {
            get
            {
                return typeof(DefaultValueAttribute);
            }
        }

        public override object Value
        {
            get
            {
                if (!_localized)
                {
                    _localized = true;
                    // The stored value is a resource key, not the default itself; a null or empty
                    // key is left untouched.
                    string originalValue = (string)base.Value;
                    if (!String.IsNullOrEmpty(originalValue))
                    {
                        object newValue = Messages.ResourceManager.GetString(originalValue);
                        if (_type != null)
                        {
                            try
                            {
                                // Only NotSupportedException is caught, and it makes the default
                                // null; any other converter failure propagates to the caller.
                                newValue = TypeDescriptor.GetConverter(_type).ConvertFromInvariantString((string)newValue);
                            }
                            catch (NotSupportedException)
                            {
                                newValue = null;
                            }
                        }
                        this.SetValue(newValue);
                    }
                }
                return base.Value;
            }
        }
    }


    [AttributeUsage(AttributeTargets.All)]
    internal class WebSysDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Guards the one-time replacement of the key by its resource text.
        /// </summary>
        private bool replaced;

        internal WebSysDescriptionAttribute(string key) : base(key)
        {
        }

        public override string Description
        {
            get
            {
                if (!this.replaced)
                {
                    this.replaced = true;
                    // DescriptionValue holds the key until this point and the looked-up text
                    // afterwards, which is null when the resource is missing.
                    this.DescriptionValue = Messages.ResourceManager.GetString(base.Description);
                }
                return base.Description;
            }
        }

        public override object TypeId
        {
            get
            {
                return typeof(DescriptionAttribute);
            }
        }
    }
}
