// Stand-in for the Telerik search library: a failure while indexing (the name is spelled as the callers spell it).
using System;

namespace Telerik.Framework.Search
{
	/// <summary>A failure while reading content for the index.</summary>
	[Serializable]
	public class IndexExcepton : Exception
	{
		public IndexExcepton(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
