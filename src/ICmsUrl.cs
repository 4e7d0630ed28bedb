/*
 * Describes one URL of a CMS page: its path, query string, ordinal among the page's URLs and a
 * redirect flag.
 */
using System;

namespace Telerik.Cms
{
	public interface ICmsUrl
	{
		Guid ID
		{
			get;
		}
		
        short Ordinal
		{
			get;
			set;
		}
		
        ICmsPage Page
		{
			get;
		}
		
        Guid PageID
		{
			get;
		}

		string QueryString
		{
			get;
			set;
		}

		string Url
		{
			get;
			set;
		}

        bool Redirect
        {
            get;
            set;
        }
	}
}
