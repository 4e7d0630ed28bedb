// Stand-in for the Nolics.ORMapper.Base library: how a query condition compares a field with its value.
namespace Nolics.ORMapper.Base
{
	public enum QueryCondition
	{
		/// <summary>The field equals the value.</summary>
		Equal,
		/// <summary>The field matches the value as a LIKE pattern ("%" any text, "_" one character).</summary>
		Like,
		/// <summary>Another name of Equal.</summary>
		Equals = Equal
	}
}
