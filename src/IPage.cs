/*
 * Describes a page with a name, status, creation and change dates, a staged version and a version
 * history, on top of its page content. It also keeps a list of header controls and reports whether
 * URL rewriting services are attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Cms
{
	public interface IPage : IPageContent
	{
		string Name
		{
			get;
			set;
		}

		PageStatus Status
		{
			get;
			set;
		}

		DateTime DateCreated
		{
			get;
		}

		DateTime DateModified
		{
			get;
		}

		IStagedPage Staged
		{
			get;
        }

        string LastModifier
        {
            get;
        }

		/// <summary>
		/// Takes a version number, the same int type as IPageContent.Version.
		/// </summary>
		IStagedPage GetVersion(int version);
		IList<IStagedPage> GetAllHistory();
		IList<IStagedPage> GetHistory(int from, int maxRows, out int totalRows);

        IList HeaderControls
        {
            get;
        }

        IHeaderControl AddHeaderControl(Control control);
        
        void DeleteAllHeaderControls();

        bool ContainsUrlSrvc { get; }

        /// <summary>
        /// Returns Type actions associated with URL rewriting.
        /// Should be implemented in inhereted methods.
        /// </summary>
        Type[] GetRewriterServices();

	}
}
