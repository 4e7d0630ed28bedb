/*
 * Describes the staging side of a page: its status, creation and change dates, the staged version
 * and its history.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telerik.Cms
{
	public interface IStaging
	{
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

		IStagedPage GetVersion(int version);
		IList<IStagedPage> GetAllHistory();
		IList<IStagedPage> GetHistory(int from, int maxRows, out int totalRows);
	}
}
