/*
 * A composite control that builds no child controls, so only its outer tag renders.
 */
using Telerik.Web.UI; 
using Telerik.Cms;
using System.Web.UI; 
using System.Web.UI.WebControls; 
 
namespace Telerik.Cms.Web.UI
{
	public class HeaderEditor : CompositeControl
	{
		protected override void CreateChildControls() 
		{ 
		}
	}
}
