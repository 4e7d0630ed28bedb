/*
 * Gives every page object an ID, a language ID and its CMS provider.
 */
using System;

namespace Telerik.Cms
{
	public interface IPageBase
	{
        Guid ID 
		{
			get;
        }

        int LangID
        {
            get;
        }

        CmsProvider CmsProvider 
        { 
            get; 
        }
    }
}
