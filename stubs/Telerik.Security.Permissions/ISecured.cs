// Stand-in for the Telerik.Security library: the contracts of secured objects.
using System.Collections.Generic;

namespace Telerik.Security.Permissions
{
	/// <summary>
	/// An object whose permissions are kept per role and may be inherited from its parent.
	/// </summary>
	public interface ISecuredBase
	{
		/// <summary>
		/// The object permissions are inherited from, or null for a root.
		/// </summary>
		ISecuredBase Parent { get; }

		bool InheritsPermissions { get; }

		/// <summary>
		/// Stops inheriting; with copy, the inherited entries become the object's own.
		/// </summary>
		void BreakInheritance(bool copy);

		/// <summary>
		/// Inherits from the parent again.
		/// </summary>
		void SetInheritance();

		/// <summary>
		/// The object's own entries of the role provider, keyed by lower-case role name.
		/// </summary>
		IDictionary<string, ApplicationPermission> GetPermissions(string providerName);

		/// <summary>
		/// The role's permission on the object, with what it inherits; never null.
		/// </summary>
		ApplicationPermission GetPermission(string providerName, string role);

		void SetPermissions(int grant, int deny, string providerName, string role);
	}

	/// <summary>
	/// A secured object with a named set of rights (bit i is the i-th key).
	/// </summary>
	public interface ISecured : ISecuredBase
	{
		Rights GetRights();
	}

	/// <summary>
	/// A module whose secured objects are the roots of its permissions.
	/// </summary>
	public interface ISecuredModule
	{
		IDictionary<string, ISecured> SecurityRoots { get; }
	}

	/// <summary>
	/// A secured object that belongs to a user, who gets the "owner" role's rights on it.
	/// </summary>
	public interface IOwnership
	{
		string Owner { get; }

		/// <summary>
		/// The owner's rights when no "owner" entry is kept.
		/// </summary>
		int DefaultOwnerRights { get; }
	}
}
