namespace Telerik.Cms.Web
{
	#region using statements
	
	using System;
	using System.Collections;
	using System.Collections.Generic;

	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Threading;
	using System.Globalization;
	
	using Telerik.Framework.Utilities.HealthMonitoring;
	using Telerik.Cms;
    using Telerik.Web.UI;

	#endregion

	/// <summary>
	/// Cms base page.
	/// This class abstracts the common functionality for all Cms pages
	/// and serves as such only.
	/// All implementations of Cms pages must inherit Cms base page
	/// directly or indirectly.
	/// </summary>
	public abstract class CmsPageBase : RadAjaxPage
	{
		/// <summary>
		/// Null until AddKeysToRemove receives a non-empty array. Once it is set,
		/// PostbackUrlChanged reports true.
		/// </summary>
		private string[] keysToRemove;
		private bool postbackUrlChanged;
		private ICounter counter;

        private CmsHttpRequest cmsRequest;

        /// <summary>
        /// Gets the CMS request of the current context.
        /// </summary>
        public CmsHttpRequest CmsRequest
		{
			get 
			{
				// The request is read from Context.Items on first access and then kept for this
				// page instance. If the item is absent, the getter returns null and looks it up
				// again on the next call.
				if (cmsRequest == null)
				{
					cmsRequest = (CmsHttpRequest) this.Context.Items[CmsContext.CurrentRequestKey];
				}
				return cmsRequest;
			}
		}

		internal bool PostbackUrlChanged
		{
			// True when OnInit found the URL not restored, or once any viewstate key has been
			// queued for removal.
			get { return postbackUrlChanged || keysToRemove != null; }
		}

		/// <summary>
		/// Called in OnInit in order to ensure that the original path is restored before performing any CMS-related operation.
		/// </summary>
		/// <param name="rebaseClientPath">if set to <c>true</c> [rebase client path].</param>
		/// <returns></returns>
		protected virtual bool EnsureOriginalUrl(bool rebaseClientPath)
		{
			// Both checks are needed. Unboxing a missing item would throw, and a stored false must
			// not trigger the rewrite.
			bool urlChanged = this.Context.Items["Sitefinity.UrlChahged"] != null && (bool)this.Context.Items["Sitefinity.UrlChahged"] == true;
			if (urlChanged)
			{
				 // This needs the current request item to be in Context.Items before OnInit.
				 // Without it, CmsRequest is null here.
				 this.Context.RewritePath(this.CmsRequest.OriginalPath, rebaseClientPath);
			}

			return true;
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			// The path is restored before base.OnInit, so controls initialize against the original
			// URL rather than the rewritten one.
			postbackUrlChanged = !EnsureOriginalUrl(true);
			base.OnInit(e);
		}

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Load"/> event.
		/// </summary>
		/// <param name="e">The <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			// The counter is created only in OnLoad. OnUnload increments it only when it exists,
			// so a request that fails before Load is not counted.
			this.counter = new Telerik.Framework.Utilities.HealthMonitoring.Counter("CMS Page Average Execution Time");

			base.OnLoad(e);
		}

		/// <summary>
		/// Renders the control to the specified HTML writer.
		/// </summary>
		/// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"></see> object that receives the control content.</param>
		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);
		}


		private Cms.ICmsPage cmsPage;
		/// <summary>
		/// Gets the Cms page object from the current request.
		/// </summary>
		/// <value>An instance of the <see cref="pd::System.Web.UI.ICmsPage"></see> class.</value>
		public virtual Cms.ICmsPage CmsPage
		{
			get
			{
				return cmsPage;
			}
			protected set
			{
				cmsPage = value;
			}
		}

		/// <summary>
		/// Gets the mode of the page.
		/// All CMS pages can work in three diferent <see cref="pd::Telerik.Cms.Web.CmsPageMode"></see>.
		/// </summary>
		/// <value>The page mode.</value>
		public virtual CmsPageMode PageMode
		{
			get
			{
				// Pages that do not override this report Admin mode.
				return CmsPageMode.Admin;
			}
		}

		/// <summary>
		/// Gets the requested url.
		/// </summary>
		/// <value>The url.</value>
		public virtual string RequestedPath
		{
			get
			{
				return UrlHelper.GetRequestedPath();
			}
		}

        /// <summary>
        /// Sets the UI culture of the current thread to the culture of the requested page.
        /// </summary>
        protected override void InitializeCulture()
        {
            // Only the UI culture is taken from "cmscurrcult". CurrentCulture is left unchanged.
            // The value is applied before base.InitializeCulture runs.
            CultureInfo pageCulture = (CultureInfo)this.Context.Items["cmscurrcult"];
            if (pageCulture != null)
            {
                Thread.CurrentThread.CurrentUICulture = pageCulture;
            }
            base.InitializeCulture();
        }
		
        /// <summary>
		/// Adds items to be removed from viewstate.
		/// </summary>
		/// <param name="keys">Keys to be removed.</param>
		public void AddKeysToRemove(params string[] keys)
		{
			// A null or empty call leaves the list untouched, so it cannot switch
			// PostbackUrlChanged on.
			if (keys == null || keys.Length == 0)
			{
				return;
			}

			if (keysToRemove == null)
			{
				// The first array is kept by reference. Later changes the caller makes to it show
				// up in KeysToRemove.
				keysToRemove = keys;
			}
			else
			{
				// New keys are appended in order and duplicates are kept. For example, {"a","b"}
				// followed by {"c","a"} gives {"a","b","c","a"}.
				string[] temp = new string[keysToRemove.Length + keys.Length];
				Array.Copy(keysToRemove, temp, keysToRemove.Length);
				Array.Copy(keys, 0, temp, keysToRemove.Length, keys.Length);
				keysToRemove = temp;
			}
		}

		/// <summary>
		/// Gets the keys to remove.
		/// </summary>
		/// <value>The keys to remove.</value>
		public string[] KeysToRemove
		{
			get
			{
				return keysToRemove;
			}
		}

		/// <summary>
		/// Gets the pages a specific user control has been added to.
		/// Works only if the control has been added at least once on a page through the Pagemanager.
		/// Will not return the control pages during ascx editing.
		/// This is an expensive operation - data is not cached.
		/// </summary>
		/// <param name="path">The relative path to the user control.</param>
		/// <returns>
		/// A list of Cms pages that use the specific control.
		/// </returns>
		public IList<Cms.ICmsPage> GetPagesByControlPath(string path)
		{
			return GetPagesByControl(path, true);
		}

		/// <summary>
		/// Gets the pages that use the specific type as a control.
		/// Works only if the control has been added at least once on a page through the Pagemanager.
		/// Will not return the control pages during ascx editing.
		/// This is an expensive operation - data is not cached.
		/// </summary>
		/// <param name="type">The type of the control.</param>
		/// <returns>
		/// A list of Cms pages that use the specific control.
		/// </returns>
		public IList<Cms.ICmsPage> GetPagesByControlType(Type type)
		{
			// The type is matched by "FullName, AssemblyName" with no version or key. For example,
			// "Ns.Widget, MyLib".
			return GetPagesByControl(type.FullName + ", " + type.Assembly.GetName().Name, false);
		}

		/// <summary>
		/// Gets the pages that use the specific control as a control.
		/// Works only if the control has been added at least once on a page through the Pagemanager.
		/// Will not return the control pages during ascx editing.
		/// </summary>
		/// <param name="typeName">Name of the type.</param>
		/// <param name="isAscx">if set to <c>true</c> typeName contains an ascx path.</param>
		/// <returns>
		/// List of Cms pages.
		/// </returns>
		public IList<Cms.ICmsPage> GetPagesByControl(string typeName, bool isAscx)
		{
			CmsManager manager = new CmsManager();
			IList<Cms.ICmsPage> allPages = new List<Cms.ICmsPage>();
			foreach (Cms.ICmsWebControl control in manager.GetControls(typeName, isAscx))
			{
				IList pageList = null;
				// Edit and Preview modes look at staged pages. Every other mode looks at published
				// pages.
				if (PageMode == CmsPageMode.Edit || PageMode == CmsPageMode.Preview)
				{
					pageList = (IList)control.GetStagedPages();
				}
				else
				{
					pageList = (IList)control.GetPages();
				}

				CopyPages(allPages, pageList);
			}
			return allPages;
		}

		/// <summary>
		/// Each entry is reduced to ICmsPage. A staged page contributes its parent, and a template
		/// contributes every page that uses it. Each page is added only once; Contains relies on
		/// the page's equality.
		/// </summary>
		private void CopyPages(IList<Cms.ICmsPage> target, IList source)
		{
			// The foreach casts each item to IPageContent and throws if an item is anything else.
			foreach (Cms.IPageContent pageContent in source)
			{
				Cms.ICmsPage page = pageContent as Cms.ICmsPage;
				if (page == null)
				{
					if (pageContent is Cms.IStagedPage)
					{
						page = ((Cms.IStagedPage)pageContent).Parent as Cms.ICmsPage;
					}
					else if (pageContent is Cms.IPageTemplate)
					{
						foreach (Cms.IPage templatePage in ((Cms.IPageTemplate)pageContent).Pages)
						{
							if ((templatePage is Cms.ICmsPage) && (!target.Contains((Cms.ICmsPage)templatePage)))
							{
								target.Add((Cms.ICmsPage)templatePage);
							}
						}
					}
				}
				if (page != null)
				{
					if (!target.Contains(page))
					{
						target.Add(page);
					}
				}
			}
		}

		#region Event handlers

		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Unload"/> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> object that contains the event data.</param>
		protected override void OnUnload(EventArgs e)
		{
			if (this.counter != null)
			{
				this.counter.Increment();
			}
			base.OnUnload(e);
		}

		#endregion

		/// <summary>
		/// Gets all validator controls contained in the 
		/// <see cref="P:System.Web.UI.Page.Validators"></see> property that have the specified validation group.
		/// </summary>
		/// <param name="validationGroup">The validation group for which to return validator controls.</param>
		/// <returns>
		/// An <see cref="T:System.Web.UI.ValidatorCollection"></see> object that contains all the
		/// <see cref="T:System.Web.UI.WebControls.BaseValidator"></see> and <see cref="T:System.Web.UI.IValidator"></see> objects with the specified validation group.
		/// </returns>
		public ValidatorCollection GetValidators(string validationGroup)
		{
			// Null is treated as the empty (default) group.
			if (validationGroup == null)
			{
				validationGroup = String.Empty;
			}

			ValidatorCollection filteredValidators = new ValidatorCollection();

			if (this.Validators != null)
			{
				for (int i = 0; i < this.Validators.Count; ++i)
				{
					IValidatedControl validatedControl = this.Validators[i] as IValidatedControl;
					BaseValidator validator = this.Validators[i] as BaseValidator;

					if (validator != null)
					{
						// BaseValidator groups are compared exactly, with case-sensitive ordinal
						// comparison.
						if (String.Compare(validator.ValidationGroup, validationGroup, StringComparison.Ordinal) == 0)
						{
							filteredValidators.Add(validator);
						}
					}
					else if (validatedControl != null)
					{
						// For other validated controls, a null group and an empty group count as
						// the same group.
						if ((String.IsNullOrEmpty(validatedControl.ValidationGroup) && String.IsNullOrEmpty(validationGroup))
							|| (String.Compare(validatedControl.ValidationGroup, validationGroup, StringComparison.Ordinal) == 0))
						{
							filteredValidators.Add(this.Validators[i]);
						}
					}
					else if (validationGroup.Length == 0)
					{
						filteredValidators.Add(this.Validators[i]);
					}
				}
			}

			return filteredValidators;
		}

		/// <summary>
		/// Causes validation to be performed on all validator controls in a particular validation group.
		/// </summary>
		/// <param name="validationGroup">
		/// The validation group for which to perform validation. If this parameter is null, the method performs
		/// validation on all controls in the page.
		/// </param>
		public override void Validate(string validationGroup)
		{
			base.Validate(Settings.UniqueKeyFormat);

			if (this.Validators != null)
			{
				ValidatorCollection filteredValidators = GetValidators(validationGroup);

				// When no group is given and the filter kept every validator, the whole page is
				// validated in one call. Otherwise each filtered validator is validated on its
				// own.
				if (String.IsNullOrEmpty(validationGroup) && (this.Validators.Count == filteredValidators.Count))
				{
					Page.Validate();
				}
				else
				{
					for (int i = 0; i < filteredValidators.Count; ++i)
					{
						filteredValidators[i].Validate();
					}
				}
			}
		}

		/// <summary>
		/// Resolves a cms url, removing the "~/" prefix and converting tildes and other non-url
		/// characters into valid url.
		/// </summary>
		/// <param name="url">The URL to convert.</param>
		/// <returns>The converted url.</returns>
		public string ResolveCmsUrl(string url)
		{
			// ResolveUrl expands "~/" relative to this control first. UrlHelper then converts the
			// result.
			return UrlHelper.ResolveUrl(this.ResolveUrl(url));
		}
	}
}
