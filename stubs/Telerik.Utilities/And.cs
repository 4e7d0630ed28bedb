// Stand-in for the Telerik utilities library: a rule made of several rules.
namespace Telerik.Utilities
{
	/// <summary>Kept when all its rules are kept; evaluates them in order and stops at the first broken one.</summary>
	public class And : IConstraint
	{
		private readonly IConstraint[] constraints;
		private IConstraint broken;

		public And(params IConstraint[] constraints)
		{
			this.constraints = constraints;
		}

		public bool Eval()
		{
			this.broken = null;
			foreach (IConstraint constraint in this.constraints)
			{
				if (!constraint.Eval())
				{
					this.broken = constraint;
					return false;
				}
			}
			return true;
		}

		/// <summary>The message of the rule the last Eval found broken.</summary>
		public string Message
		{
			get { return this.broken != null ? this.broken.Message : null; }
		}
	}
}
