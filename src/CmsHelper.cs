using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using Telerik.Cms.Web.UI;
using System.Collections.Generic;
using Telerik.Web;
using Telerik.Cms.Resources;
using Telerik.Cms.Configuration;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using Telerik.Security;
using Telerik.Web.UI;
using System.Reflection;
using System.Configuration;
using System.Web.UI.WebControls;
using System.ComponentModel;


namespace Telerik.Cms 
{
	/// <summary>
	/// Utility class that contains helper methods for controls.
	/// </summary>
	public static class CmsHelper
	{
		private static volatile Dictionary<string, CmsToolboxItem> toolboxControls;

		/// <summary>
		/// The full product string ends with ':' and the domain count, so it changes when that
		/// count changes.
		/// </summary>
		static CmsHelper()
		{
			Version assemblyVersion = typeof( CmsHelper ).Assembly.GetName().Version;
			product = "Sitefinity " + assemblyVersion.ToString() + ':' + CmsManager.DomainCount;
			shortVersion = "Sitefinity " + assemblyVersion.Major + "." + assemblyVersion.Minor;
		}


		/// <summary>
		/// Gets a colection of all the Toolbox Items.
		/// </summary>
		/// <value>A collection of all the Toolbox Items.</value>
		public static IDictionary<string, CmsToolboxItem> ToolboxControls
		{
			// Built once under a lock and then shared; all later readers get the same dictionary.
			get
			{
				if ( toolboxControls == null )
				{
					lock ( syncRoot )
					{
						if ( toolboxControls == null )
						{
							// Switches to the invariant UI culture while items are created, so
							// names and descriptions do not depend on the first caller's language.
							CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
							System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

							Dictionary<string, CmsToolboxItem> items = new Dictionary<string, CmsToolboxItem>();
							System.Type toolboxInterface = typeof(IToolboxItem);
							foreach ( Telerik.Cms.Configuration.ToolboxControlElement element in ConfigHelper.Handler.ToolboxControls )
							{
								CmsToolboxItem toolBoxItem = null;
								if ( !String.IsNullOrEmpty( element.Type ) )
								{
									System.Type control = null;
									IToolboxItem toolBoxInfo = null;
									try
									{
										// A type that fails to load becomes an error item in its
										// section instead of aborting the whole list.
										control = Type.GetType( element.Type, true );
									}
									catch ( Exception ex )
									{
										toolBoxItem = new CmsToolboxItem( ex, element.Section );
									}

									// gets the custom toolboxitem and creates a new instance
									if ( toolBoxItem == null )
									{
										System.ComponentModel.AttributeCollection attributes = System.ComponentModel.TypeDescriptor.GetAttributes( control );
										ToolboxItemAttribute toolboxAttribute = (ToolboxItemAttribute)attributes[typeof(ToolboxItemAttribute)];
										// A custom toolbox item type is used only when its type
										// implements IToolboxItem.
										if ( toolboxAttribute != null && toolboxInterface.IsAssignableFrom(toolboxAttribute.ToolboxItemType) )
										{
											// Prefers a constructor taking the control type;
											// otherwise the parameterless constructor is used.
											ConstructorInfo ci = toolboxAttribute.ToolboxItemType.GetConstructor( new System.Type[] { typeof(System.Type) } );
											if ( ci == null )
											{
												toolBoxInfo = (Telerik.Web.ToolboxItem)Activator.CreateInstance( toolboxAttribute.ToolboxItemType );
											}
											else
											{
												toolBoxInfo = (Telerik.Web.ToolboxItem)Activator.CreateInstance( toolboxAttribute.ToolboxItemType, new object[] { control } );
											}
										}
										// Without a custom item a plain item is built from
										// configuration; a custom item that already is a
										// CmsToolboxItem is kept as is.
										if ( toolBoxInfo == null )
											toolBoxItem = new CmsToolboxItem( control, element.Section, element.Name, element.Description );
										else if ( toolBoxInfo is CmsToolboxItem )
											toolBoxItem = ( CmsToolboxItem )toolBoxInfo;
										else
											toolBoxItem = new CmsToolboxItem( toolBoxInfo, element.Section, element.Name, element.Description, element.OverrideToolboxItem );
									}
								}
								else if ( !String.IsNullOrEmpty( element.Url ) )
								{
									toolBoxItem = new CmsToolboxItem( element.Url, element.Section, element.Name, element.Description );
								}
								else
									throw new ConfigurationErrorsException( Messages.TypeOrUrlMustBeSpec, element.ElementInformation.Source, element.ElementInformation.LineNumber );
								
								
								// Keys are hash codes as text, so two items with the same hash
								// code make Add throw.
								items.Add( toolBoxItem.GetHashCode().ToString(), toolBoxItem );
							}
							// add general controls
							foreach ( Telerik.IWebModule module in Telerik.ModuleManager.WebModules.Values )
							{
								if ( module.Controls != null && module.Controls.Count > 0 )
								{
									foreach ( Telerik.Web.IToolboxItem info in module.Controls )
									{
										CmsToolboxItem elementItem = null;
										// Module controls with no section are grouped under the
										// module title.
										if ( String.IsNullOrEmpty( info.Section ) )
											elementItem = new CmsToolboxItem( info, module.Title );
										else
											elementItem = new CmsToolboxItem( info, info.Section );

										items.Add( elementItem.GetHashCode().ToString(), elementItem );
									}
								}
							}

							// add service controls
							foreach ( IWebModule module in Telerik.Framework.ServiceHost.GetServiceModules() )
							{
								if ( module.Controls != null && module.Controls.Count > 0 )
								{
									foreach ( Telerik.Web.IToolboxItem info in module.Controls )
									{
										CmsToolboxItem elementItem = null;
										if ( String.IsNullOrEmpty( info.Section ) )
											elementItem = new CmsToolboxItem( info, module.Title );
										else
											elementItem = new CmsToolboxItem( info, info.Section );

										items.Add( elementItem.GetHashCode().ToString(), elementItem );
									}
								}
							}

							// Restores the caller's culture; an exception before this point leaves
							// the invariant culture in place.
							System.Threading.Thread.CurrentThread.CurrentUICulture = prevCulture;
							toolboxControls = items;
						}
					}
				}
				return toolboxControls;
			}
		}


		/// <summary>
		/// Utility method that safely loads a Cms Control,
		/// creating an instance of ExceptionControl if an exception occurred.
		/// </summary>
		/// <param name="cmsControl">The CMS Control to load.</param>
		/// <param name="template">The page on which to load the control.</param>
		/// <returns>The instance of the control</returns>
		public static System.Web.UI.Control LoadWebControl( ICmsWebControl cmsControl, TemplateControl template )
		{
			System.Web.UI.Control cmsWebControl;
			try
			{
				cmsWebControl = cmsControl.LoadControl(template);
			}
			catch ( Exception ex )
			{
				cmsWebControl = new ExceptionControl( ex );
			}
			return cmsWebControl;
		}

		/// <summary>
		/// Creates an instance of HtmlMeta with the specified name and content.
		/// </summary>
		/// <param name="name">The name of the meta control to be created.</param>
		/// <param name="content">The content of the meta header control.</param>
		public static HtmlMeta CreateMeta( string name, string content )
		{
			HtmlMeta meta = new HtmlMeta();
			meta.Name = name;
			meta.Content = content;
			return meta;
		}



		/// <summary>
		/// Searches only the outermost master page in the chain.
		/// </summary>
		internal static Dictionary<string, ContentPlaceHolder> FindContentPlaceHolders( MasterPage master )
		{
			return CmsHelper.FindContentPlaceHolders( master, null );
		}

		internal static Dictionary<string, ContentPlaceHolder> FindContentPlaceHolders( MasterPage master, IList<string> controlIds )
		{
			lock ( syncRoot )
			{
				Dictionary<string, ContentPlaceHolder> list = new Dictionary<string, ContentPlaceHolder>();
				// Climbs to the top master, since only that one holds the root control tree.
				while ( master.Master != null )
				{
					master = master.Master;
				}

				CmsHelper.FindContentPlaceHolders( master.Controls, list, controlIds );

				return list;
			}
		}

		private static void FindContentPlaceHolders( ControlCollection controls, Dictionary<string, ContentPlaceHolder> list, IList<string> controlIds )
		{
			foreach ( System.Web.UI.Control ctrl in controls )
			{
				if ( ctrl is ContentPlaceHolder )
				{
					ContentPlaceHolder holder = (ContentPlaceHolder)ctrl;
					// Keys are lower-cased ids, so two placeholders whose ids differ only by case
					// make Add throw.
					list.Add( holder.ID.ToLower(), holder );
				}
				// Also gathers every non-empty control id, lower-cased, into the caller's list
				// when one is given.
				if ( controlIds != null && !String.IsNullOrEmpty( ctrl.ID ) )
					controlIds.Add( ctrl.ID.ToLower() );
				CmsHelper.FindContentPlaceHolders( ctrl.Controls, list, controlIds );
			}

		}

		/// <summary>
		/// Finds the specified control by its ID.
		/// </summary>
		/// <param name="control">The control to search in.</param>
		/// <param name="controlID">ID of the control to search for.</param>
		/// <returns>An instance of the control.</returns>
		public static System.Web.UI.Control FindControl( System.Web.UI.Control control, string controlID )
		{
			// Checks the control itself, then its direct children, then searches each child
			// subtree depth first; ids are compared case-sensitively.
			if( control == null )
				throw new ArgumentNullException( "control" );

			if( string.IsNullOrEmpty( controlID ) )
				throw new ArgumentNullException( "controlID" );
			
			if ( control.ID == controlID )
				return control;

			foreach ( System.Web.UI.Control controlChild in control.Controls )
			{
				if ( controlChild.ID == controlID )
				{
					return controlChild;
				}
			}
			foreach ( System.Web.UI.Control child in control.Controls )
			{
				System.Web.UI.Control found = FindControl( child, controlID );
				if ( found != null )
				{
					return found;
				}
			}
			return null;
		}
		
		private static string product;
		private static string shortVersion;
		private static object syncRoot = new object();


		/// <summary>
		/// Gets the full version of the CMS product.
		/// </summary>
		/// <value>The product version.</value>
		public static string ProductFullVersion
		{
			get { return product; }
		}


		/// <summary>
		/// Gets the short version of the CMS product.
		/// </summary>
		/// <value>The product version.</value>
		public static string ProductShortVersion
		{
			get { return shortVersion; }
		}


		private static bool isIIS7IntegratedMode = false;

		/// <summary>
		/// Indicates whether the runtime is running in IIS 7 integrated mode.
		/// </summary>
		/// <value>Whether the runtime is running in IIS 7 integrated mode.</value>
		internal static bool IsIIS7IntegratedMode
		{
			get { return CmsHelper.isIIS7IntegratedMode; }
			set { CmsHelper.isIIS7IntegratedMode = value; }
		}


		/// <summary>
		/// Gets the url of a specified node, using the language service if currently resolved.
		/// </summary>
		/// <param name="id">The node unique identifier.</param>
		/// <returns>The url of the specified node.</returns>
		public static string GetPageUrl( Guid id, HttpContext context )
		{
			SiteMapNode node = null;
			// With a language service the node comes from the page's url context in the CMS site map;
			// without one it comes from the default site map provider by the id as text.
			IUrlService langService = UrlServices.GetLanguageService();

			if ( langService != null )
			{
				ICmsUrlContext ctx = Web.UrlHelper.GetUrl( id );
				if ( ctx != null )
				{
					node = ctx.GetSiteMapNode();
				}
			}
			else
			{
				node = System.Web.SiteMap.Provider.FindSiteMapNodeFromKey(id.ToString());
			}

			if ( node != null )
			{
				return UrlPath.ResolveUrl(node.Url);
			}
			// Returns an empty string when no node is found.
			return string.Empty;
		}
	}
}
