// Stand-in for the Telerik search library: an item to be indexed.
using System;
using System.Text;

namespace Telerik.Framework.Search
{
	/// <summary>An item to be indexed, with the means to read its content.</summary>
	public interface IIndexerInfo
	{
		/// <summary>The URL the item is found at.</summary>
		string Path { get; }

		string MimeType { get; }

		/// <summary>The culture name of the content, or empty.</summary>
		string Culture { get; }

		Guid ItemID { get; }

		/// <summary>The encoding of the bytes GetData returns.</summary>
		Encoding Encoding { get; }

		/// <summary>The content to index.</summary>
		byte[] GetData();
	}
}
