// Stand-in for the Telerik utilities library: a broken rule.
using System;

namespace Telerik.Utilities
{
	/// <summary>Thrown by Constraints.Enforce when a rule is broken; the message is the rule's.</summary>
	[Serializable]
	public class ConsistencyException : Exception
	{
		public ConsistencyException(string message)
			: base(message)
		{
		}
	}
}
