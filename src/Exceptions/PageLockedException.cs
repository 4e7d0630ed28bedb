namespace Telerik.Cms.Exceptions
{
	using System;
	using Telerik.Security.Users;
	using Telerik.Security;

	/// <summary>
	/// Expection that is thrown, when there is an attempt to save page which is locked by another user.
	/// </summary>
	public class PageLockedException : ApplicationException
	{
		private string lockedBy;

		/// <summary>
		/// Initializes a new instance of the <see cref="T:PageLockedException"/> class.
		/// </summary>
		/// <param name="lockedBy">The user name of the user to whom the page currently belongs to.</param>
		public PageLockedException(string lockedBy)
		{
			// Stored as given and may be null. The base message is the default
			// ApplicationException text.
			this.lockedBy = lockedBy;
		}

		/// <summary>
		/// Gets the name of the user to whom the page currently belongs.
		/// </summary>
		public string LockedBy
		{
			get
			{
				return this.lockedBy;
			}
		}
	}
}
