/*
 * Request that splits a web-service method suffix off the path.
 */
namespace Telerik.Cms.Web
{
	using System;
	using System.Web;
	using System.Web.Hosting;
	using Telerik.Cms.Resources;

	public class CmsRequest : CmsHttpRequest
	{
		string webMethodString = null;

		public CmsRequest()
			: base( string.Empty )
		{
		}

		public CmsRequest( string rawUrl )
			: base( rawUrl )
		{
		}


		public bool IsAjaxWebService
		{
			get
			{
				return IsCallback && this.ExtensionLower.Equals( ".asmx" );
			}
		}

		public bool IsCallback
		{
			get
			{
				return !string.IsNullOrEmpty( webMethodString );
			}
		}

		public string WebMethodString
		{
			get
			{
				return webMethodString;
			}
		}

		/// <summary>
		/// Example: /app/Service.asmx/GetItems, if .asmx is a listed service extension, leaves path
		/// /app/Service.asmx and stores /GetItems, which makes IsCallback true.
		/// </summary>
		protected override void ValidatePath( ref string path, bool isResolved )
		{
			int extIndex = path.LastIndexOf('.');
			if( extIndex == -1 )
				return;
			// if its rewritten, we don't need to validate
			if( isResolved && extIndex <= HostingEnvironment.ApplicationVirtualPath.Length )
				return;

			int paramsStart = path.IndexOf( '/', extIndex );
			if( paramsStart == -1 )
				return;

			string extension = path.Substring( extIndex, paramsStart - extIndex );
			if( UrlHelper.ServicesExtensions.Contains( extension ) )
			{
				this.webMethodString = path.Substring( paramsStart );
				path = path.Substring( 0, paramsStart );
			}
		}
	}
}
