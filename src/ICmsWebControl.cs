/*
 * Describes a named CMS control with an ordinal and container ID, and fetches the pages and staged
 * pages tied to it.
 */
using System.Collections.Generic;
using System.Collections;

namespace Telerik.Cms
{
	public interface ICmsWebControl : IWebControlBase
	{
		string Name
		{
			get;
			set;
		}

		int Ordinal
		{
			get;
		}

		string ContainerID
        {
            get;
        }

        IList<IPage> GetPages();

        IList<IStagedPage> GetStagedPages();
	}
}
