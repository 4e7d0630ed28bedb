namespace Telerik.Cms
{
	using System;
	using Telerik.Utilities;
	using Telerik.Cms.Web;

	/// <summary>
	/// Constraint class for page. Checks
	/// whether the given page is a child page for 
	/// the page that returns a specified parent id.
	/// </summary>
	public class PageParentConstraint : IConstraint
	{
		private Guid pageId;
		private Guid parentId;
		private CmsManager manager;

		/// <summary>
		/// Initializes an instance of the <see cref="T:PageParentConstraint"/> class.
		/// </summary>
		/// <param name="pageId">The page id to test for.</param>
		/// <param name="parentId">The id page to check for childs.</param>
		public PageParentConstraint(Guid pageId, Guid parentId)
			: this(pageId, parentId, null)
		{ }

		/// <summary>
		/// Initializes an instance of the <see cref="T:PageParentConstraint"/> class.
		/// </summary>
		/// <param name="pageId">The page id to test for.</param>
		/// <param name="parentId">The id page to check for childs.</param>
		/// <param name="manager">The manager.</param>
		public PageParentConstraint(Guid pageId, Guid parentId, CmsManager manager)
		{
			this.pageId = pageId;
			this.parentId = parentId;
			this.manager = manager;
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

			// An empty id on either side passes without a lookup.
			if (pageId != Guid.Empty && parentId != Guid.Empty)
			{
                ICmsPage page = (ICmsPage)this.manager.GetPage(pageId);
				// Fails when parentId is the page itself or any of its ancestors. For example,
				// with the chain C→B→A, pageId C and parentId A gives false.
				if (page.ID == parentId)
				{
					return false;
				}
				// The walk ends at the root, whose Parent is null.
				page = page.Parent;
				while (page != null)
				{
					if (page.ID == parentId)
					{
						return false;
					}
					page = page.Parent;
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
				return Resources.Messages.PageParentConsistencyMsg;
			}
		}
	}
}
