/*
 * Form that, on CMS pages reached through a rewritten URL, renders its attributes through a writer
 * bound to the page, and falls back to writing the action from the CMS request; its designer
 * records whether an error view was shown.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using System.Security;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI.Design;
using Telerik.Cms;
namespace Telerik.Cms.Web
{
	[AspNetHostingPermission( SecurityAction.LinkDemand, Level = AspNetHostingPermissionLevel.Minimal )]
	[AspNetHostingPermission( SecurityAction.InheritanceDemand, Level = AspNetHostingPermissionLevel.Minimal )]
	[Designer( "Telerik.Cms.Web.CmsFormDesigner, Telerik.Cms" )]
	[Obsolete("Use the standard HtmlForm")]
	public class CmsForm : HtmlForm
	{
		protected override void RenderAttributes( HtmlTextWriter writer )
		{
			// The wrapping writer is only used when the page is a CmsPageBase and the request
			// carries an original URL.
			if ( ( this.Page is CmsPageBase ) && this.Context.Items["Sitefinity.OriginalURL"] != null )
			{
				try
				{
					base.RenderAttributes( new FormAdapter.CmsFormHtmlTextWriter( writer, (CmsPageBase)this.Page ) );
				}
				catch ( System.Web.HttpException )
				{
					// The exception is thrown from FormAction constructor, which can be thrown when we rewrite the url.
					Page page = this.Page;

					// In this fallback only action and id are written, the action being the CMS
					// request's text.
					writer.WriteAttribute( "action", ( (CmsPageBase)this.Page ).CmsRequest.ToString(), true );
					this.Attributes.Remove( "action" );                    
					this.EnsureID();
					writer.WriteAttribute( "id", this.ClientID );
				}
				// Cleared after either path, so the changed-URL marker does not outlive this
				// form's render.
				this.Context.Items["Sitefinity.UrlChanged"] = null;
			}
			else
			{
				base.RenderAttributes( writer );
			}
		}
    }

	public class CmsFormDesigner : ControlDesigner
	{
		public CmsFormDesigner()
		{
		}

		public override void Initialize( IComponent component )
		{
			base.Initialize( component );
		}

		private bool error;
		public bool HasError
		{
			get 
			{ 
				return error; 
			}
		}

		protected override Control CreateViewControl()
		{
			return base.CreateViewControl();
		}

		public override string GetDesignTimeHtml()
		{
			return base.GetDesignTimeHtml();
		}

		protected override string GetErrorDesignTimeHtml( Exception e )
		{
			// Once set, error stays true for the life of the designer, and HasError reports it.
			error = true;					
			return base.GetErrorDesignTimeHtml( e );
		}

		protected override string GetEmptyDesignTimeHtml()
		{
			return base.GetEmptyDesignTimeHtml();
		}
	}
}
