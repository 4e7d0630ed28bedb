// Stand-in for the Telerik utilities library: checks rules.
namespace Telerik.Utilities
{
	/// <summary>Checks rules.</summary>
	public static class Constraints
	{
		/// <summary>Throws ConsistencyException with the rule's message when the rule is broken.</summary>
		public static void Enforce(IConstraint constraint)
		{
			if (!constraint.Eval())
				throw new ConsistencyException(constraint.Message);
		}
	}
}
