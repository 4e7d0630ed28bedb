/*
 * Exposes the child pages of an object as a non-generic list.
 */
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Cms
{
	public interface IPagesContainer
	{
		IList Pages
		{
			get;
		}
	}
}
