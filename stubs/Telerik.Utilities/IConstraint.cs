// Stand-in for the Telerik utilities library: a rule data must keep.
namespace Telerik.Utilities
{
	/// <summary>A rule data must keep.</summary>
	public interface IConstraint
	{
		/// <summary>Whether the rule is kept.</summary>
		bool Eval();

		/// <summary>Tells the user what breaks the rule.</summary>
		string Message { get; }
	}
}
