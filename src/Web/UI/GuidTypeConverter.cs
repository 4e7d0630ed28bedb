/*
 * Converts between Guid values and strings for property editing, and turns unparseable text into
 * Guid.Empty instead of failing.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Globalization;
using System.ComponentModel.Design.Serialization;

namespace Telerik.Cms.Web.UI
{
	public class GuidTypeConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) {
			return (destinationType == typeof(InstanceDescriptor) || base.CanConvertTo(context, destinationType));
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
		    // Any string the Guid constructor rejects, such as "abc", becomes Guid.Empty. Values
		    // that are not strings go to the base converter.
		    if (value is string) {
		        string guidString = (string)value;
		        Guid toReturn = Guid.Empty;
		        
		        try 	
		        {
		            toReturn = new Guid(guidString);
		        }
		        catch 
		        {
		            toReturn = Guid.Empty;
		        }
				return toReturn;
			}
			return base.ConvertFrom(context, culture, value);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if (destinationType == null) {
				throw new ArgumentNullException("destinationType");
			}

            // Only Guid-to-string is handled here, using the default form of 32 hex digits in
            // hyphen-separated groups. Every other request goes to the base converter.
            if ((destinationType == typeof(string)) && (value is System.Guid)) 
            {
			    return ((System.Guid)value).ToString();
			}
			                     
			return base.ConvertTo(context, culture, value, destinationType);
		}
    }
}
