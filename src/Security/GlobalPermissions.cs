/*
 * Site-wide secured object, created once on first access to Instance. Its ID comes from the
 * SecurityRootID CMS variable; when that variable is empty, a new Guid is generated and saved, so
 * later instances reuse it. Rights come from GlobalRights, and checks go through the manager's
 * SecurityManager.
 */
using System;
using Telerik.Cms.Security;
using Telerik.Security.Permissions;

namespace Telerik.Cms.Security
{
	public class GlobalPermissions : SecuredBase
	{
		private static GlobalPermissions instance;
		
		private Guid rootId;

		private GlobalPermissions() : this(new CmsManager())
		{ }

		private GlobalPermissions(CmsManager manager)
		{
			string varRootId = manager.GetVariable(Variables.SecurityRootID.ToString());
			if (string.IsNullOrEmpty(varRootId))
			{
				this.rootId = Guid.NewGuid();
				manager.SetVariable(Variables.SecurityRootID.ToString(), this.rootId.ToString());
			}
			else
				this.rootId = new Guid(varRootId);

			this.rights = GlobalRights.Instance;
			this.securityManager = manager.SecurityManager;
		}

		public override Guid ID
		{
			get { return this.rootId; }
		}

		public static GlobalPermissions Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new GlobalPermissions();
				}

				return instance;
			}
		}
	}
}
