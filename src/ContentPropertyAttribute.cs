/*
 * Marks a class or interface with a message string, passed in at construction and replaceable
 * later through Message.
 */
using System;

namespace Telerik.Cms
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
	internal class ContentPropertyAttribute : Attribute
	{		
		private string message;

		public ContentPropertyAttribute(string emptyContentProperty)
		{
			this.message = emptyContentProperty;
		}

		public string Message
		{
			get
			{
				return this.message;
			}
			set
			{
				this.message = value;
			}
		}
	}
}
