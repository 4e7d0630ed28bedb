namespace Telerik.Cms
{
	using System;
	using System.Collections;
	using Telerik.Utilities;
	using System.Collections.Generic;
	 
	/// <summary>
	/// Constraint class for templates. Checks
	/// whether the given template name is available.
	/// </summary>
	public class TemplateNameConstraint : IConstraint
	{
		private string name;
		private CmsManager manager;
		/// <summary>
		/// Guid.Empty excludes no real template.
		/// </summary>
		private Guid excludeId;

		/// <summary>
		/// Initializes an instance of the <see cref="T:TemplateNameConstraint"/> class.
		/// </summary>
		/// <param name="name">The template name to check for.</param>
		public TemplateNameConstraint(string name)
			: this(name, null, Guid.Empty)
		{ }

		/// <summary>
		/// Initializes an instance of the <see cref="T:TemplateNameConstraint"/> class.
		/// </summary>
		/// <param name="name">The template name to check for.</param>
		/// <param name="manager">The manager.</param>
		public TemplateNameConstraint(string name, CmsManager manager)
			: this(name, manager, Guid.Empty)
		{ }

		/// <summary>
		/// Initializes an instance of the <see cref="T:TemplateNameConstraint"/> class.
		/// </summary>
		/// <param name="name">The template name to search for.</param>
		/// <param name="manager">The manager.</param>
		/// <param name="excludeId">The id of the template to exclude.</param>
		public TemplateNameConstraint(string name, CmsManager manager, Guid excludeId)
		{
			this.name = name;
			this.manager = manager;
			this.excludeId = excludeId;
		}

		/// <summary>
		/// Tests the constraint.
		/// </summary>
		/// <returns>true if the constraint is met; otherwise false.</returns>
		public bool Eval()
		{
			if (this.manager == null)
			{
				this.manager = new CmsManager();
			}

			// Every template is loaded on each call to Eval.
			IList templates = this.manager.GetTemplates();

			foreach (IPageTemplate template in templates)
			{
				// Names are compared case-insensitively. The excluded template is skipped, so a
				// template being renamed does not clash with itself.
				if (template.ID != excludeId && template.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Gets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			get
			{
				return Resources.Messages.TemplateWithSameName;
			}
		}
	}
}
