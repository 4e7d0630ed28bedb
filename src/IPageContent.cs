using System;
using System.Collections.Generic;

namespace Telerik.Cms
{
	/// <summary>
	/// Content that a page and its staged versions have in common.
	/// </summary>
	public interface IPageContent : IPageBase
	{
        /// <summary>
        /// Usually this is the same as the URL prefix.
        /// This should be used with file-based ASP.NET pages.
        /// </summary>
        string Theme
        {
            get;
            set;
        }

        /// <summary>
        /// Usually this is the name of the page with extension.
        /// This should be used with file-based ASP.NET pages.
        /// </summary>
        string MasterPage
		{
			get;
			set;
		}

        IPageTemplate Template
        {
            get;  
            set;  
        }

        /// <summary>
        /// The version number of this content, as passed to GetVersion.
        /// </summary>
        int Version
        {
            get;
            set;
        }

        IList<ICmsWebControl> Controls
        {
            get;
        }
	}
}
