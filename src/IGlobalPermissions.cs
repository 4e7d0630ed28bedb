/*
 * Holds a role name with integer deny and grant values.
 */
using Telerik.Security;
using Telerik.Security.Cms;

namespace Telerik.Cms
{
	public interface IGlobalPermissions
	{
		int Deny 
		{ 
			get;
			set;
		}

		int Grant 
		{ 
			get;
			set;
		}

		string Role 
		{ 
			get;
			set;
		}
	}
}
