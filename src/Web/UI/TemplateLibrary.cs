/*
 * Renders one entry for each file path in its data source. Each entry has a thumbnail, a name
 * heading, preview links that open PreviewMaster.aspx in a new window, and a select button whose
 * click raises the Select event with the file name as CommandArgument. An entry is built from the
 * user control at TemplateUrl, or from built-in dl/dt/dd markup when that file is missing. While
 * data binding, a worker thread renders a bitmap thumbnail into ~/App_Master/Library/Thumbs, and
 * Default.gif is shown when no thumbnail file exists. When no entries are created, the
 * NoMasterPages template offers a redirect to the file manager.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Nolics.Engine.v4.Forms;
using Telerik.Web.UI;
using Telerik.Cms;
using System.Web.UI.HtmlControls;
using System.Drawing.Design;
using System.Collections;
using Telerik.Cms.Resources;
using System.IO;
using Telerik.FileManager;
using Telerik.Localization;
using Telerik.Cms.Web;
using System.Drawing;
using Telerik.Security;
using System.Web;
using System.Threading;
using System.Diagnostics;
using Image = System.Web.UI.WebControls.Image;

namespace Telerik.Cms.Web.UI
{
    [PersistChildren(true)]
    [ParseChildren(false)]
    public class TemplateLibrary : CompositeDataBoundControl
    {
        /// <summary>
        /// Reassigned for each entry, so after the loop it refers to the last entry's button; each
        /// entry's own button has its Command handler wired, and that handler is what raises
        /// Select.
        /// </summary>
        private LinkButton selectLink;

        private CmsManager manager;

        private CmsManager Manager
        {
            get
            {
                if (manager == null)
                {
                    manager = new CmsManager();
                }

                return manager;
            }
        }

        #region Properties

        private ITemplate itemTemplate;

        private string templateUrl;
        /// <summary>
        /// Virtual path of a user control used as the template for every entry; it must contain
        /// controls with the IDs templateName, imageLink, image, previewLink and selectTemplate.
        /// When it is empty or the file is missing on disk, the built-in markup is used.
        /// </summary>
        public string TemplateUrl
        {
            get
            {
                return templateUrl;
            }
            set
            {
                templateUrl = value;
            }
        }

        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Div; }
        }
        #endregion

        /// <summary>
        /// Called both while data binding and when the base class rebuilds on postback; the
        /// returned count is what the base class keeps to recreate that many entries. Controls and
        /// Command handlers are made in both cases so a select click after postback still raises
        /// Select, while text, CommandArgument and thumbnails are set only while data binding.
        /// </summary>
        protected override int CreateChildControls(System.Collections.IEnumerable dataSource, bool dataBinding)
        {
            int itemsCreated = 0;

            if (dataSource != null)
            {
                FileInfo file;
                foreach (string item in dataSource)
                {
                    // Creat new FileInfo containing datasource item; a postback rebuild without
                    // data binding hands in null items, whose names come back from view state.
                    file = item == null ? null : new FileInfo(item);
                    string name = file == null ? null : file.Name;

                    HtmlGenericControl templateName;
                    Image img;


                    if (!string.IsNullOrEmpty(TemplateUrl) && File.Exists(Page.MapPath(TemplateUrl)))
                    {

                        TemplateLibraryItemView itemView = new TemplateLibraryItemView(file, itemsCreated);
                        Controls.Add(itemView);

                        // The item view is a naming container, so the repeated IDs inside each
                        // instantiated copy stay unique and the lookups below find this entry's
                        // controls.
                        ITemplate t = Page.LoadTemplate(TemplateUrl);
                        t.InstantiateIn(itemView);

                        templateName = ControlHelper.GetChildControl<HtmlGenericControl>(itemView, "templateName");

                        HyperLink imageLink = ControlHelper.GetChildControl<HyperLink>(itemView, "imageLink");

                        imageLink.Attributes.Add("href", "#");
                        // URL-encoding the name keeps characters such as spaces intact in the
                        // query string of the preview page.
                        imageLink.Attributes.Add("onclick", "window.open('" + Page.ResolveUrl("~/Sitefinity/Admin/PreviewMaster.aspx?masterPageFile=" + System.Web.HttpUtility.UrlEncode(name)) + "', '_blank', '');");

                        img = ControlHelper.GetChildControl<Image>(itemView, "image");

                        HyperLink preview = ControlHelper.GetChildControl<HyperLink>(itemView, "previewLink");
                        preview.Attributes.Add("href", "#");
                        preview.Attributes.Add("onclick", "window.open('" + Page.ResolveUrl("~/Sitefinity/Admin/PreviewMaster.aspx?masterPageFile=" + System.Web.HttpUtility.UrlEncode(name)) + "', '_blank', '');");

                        selectLink = ControlHelper.GetChildControl<LinkButton>(itemView, "selectTemplate");
                        selectLink.Command += new CommandEventHandler(selectLink_Command);
                    }
                    else
                    {
                        // Built-in layout: a dl whose dt holds the thumbnail and whose dd holds
                        // the name heading, the preview link and the select button.
                        HtmlGenericControl dl = new HtmlGenericControl("dl");
                        Controls.Add(dl);

                        HtmlGenericControl dt = new HtmlGenericControl("dt");
                        dl.Controls.Add(dt);

                        // img thumb
                        img = new Image();
                        dt.Controls.Add(img);

                        HtmlGenericControl dd = new HtmlGenericControl("dd");
                        dl.Controls.Add(dd);

                        // title 
                        templateName = new HtmlGenericControl("h3");
                        templateName.Attributes.Add("class", "templateName");
                        dd.Controls.Add(templateName);

                        // preview link
                        HtmlGenericControl preview = new HtmlGenericControl("em");
                        preview.Attributes.Add("class", "preview");
                        dd.Controls.Add(preview);

                        HyperLink previewLink = new HyperLink();
                        previewLink.Attributes.Add("href", "#");
                        previewLink.Attributes.Add("onclick", "window.open('" + Page.ResolveUrl("~/Sitefinity/Admin/PreviewMaster.aspx?masterPageFile=" + System.Web.HttpUtility.UrlEncode(name)) + "', '_blank', '');");
                        previewLink.Text = Messages.Preview;
                        preview.Controls.Add(previewLink);

                        selectLink = new LinkButton();
                        selectLink.CssClass = "CmsButLeft dark";
                        selectLink.Command += new CommandEventHandler(selectLink_Command);
                        dd.Controls.Add(selectLink);

                        HtmlGenericControl buttonText = new HtmlGenericControl("strong");
                        buttonText.Attributes.Add("class", "CmsButRight dark");
                        buttonText.InnerText = Messages.SelectTemplate;
                        selectLink.Controls.Add(buttonText);
                    }

                    // file is non-null only during data binding, which is why every use of
                    // file.Name sits in this block.
                    if (dataBinding)
                    {
                        templateName.InnerText = file.Name;
                        selectLink.CommandArgument = file.Name;
                        try
                        {
                            // ParameterizedThreadStart takes a single object, so the file, the
                            // absolute preview URL and the request cookies travel together.
                            ThumbData tdata = new ThumbData();
                            tdata.file = file;
                            // Built from the current request's authority and the ~/Common preview
                            // page, unlike the ~/Sitefinity/Admin page that the links open.
                            tdata.url = "http://" + Page.Request.Url.Authority + Page.ResolveUrl("~/Common/PreviewMaster.aspx?masterPageFile=" + System.Web.HttpUtility.UrlEncode(file.Name));

                            tdata.cookies = Page.Request.Cookies;

                            Thread t = new Thread(new ParameterizedThreadStart(doTemplateThumbnail));
                            // Apartment state has to be set before Start; the worker runs in a
                            // single-threaded apartment.
                            t.SetApartmentState(ApartmentState.STA);

                            t.Start(tdata);
                            // Waits at most 10 seconds. If the thumbnail is not saved by then,
                            // this request shows Default.gif below while the worker may still
                            // finish, so a later request can find the bitmap.
                            t.Join(10000);
                        }
                        catch (Exception ex)
                        {
                            Trace.WriteLine(string.Format(Messages.ThumbnailException, ex.Message));
                        }

                        // Assumes the name contains ".master", in any letter case. For example,
                        // "Site.master" gives "Thumbs/Site.bmp". If the name lacks it, IndexOf
                        // returns -1 and Remove throws.
                        string thumbPath = "~/App_Master/Library/Thumbs/" + file.Name.Remove(file.Name.IndexOf(".master", StringComparison.OrdinalIgnoreCase)) + ".bmp";

                        if (File.Exists(Page.MapPath(thumbPath)))
                        {
                            img.ImageUrl = thumbPath;
                        }
                        else
                        {
                            img.ImageUrl = "~/App_Master/Library/Thumbs/Default.gif";
                        }
                    }

                    itemsCreated++;

                }

                // Inside this block dataSource is not null, so the placeholder appears only when
                // the source enumerated no items.
                if (dataSource == null || itemsCreated == 0)
                {
                    ITemplate t = Page.LoadTemplate("~/Sitefinity/Admin/ControlTemplates/PageTemplates/NoMasterPages.ascx");
                    t.InstantiateIn(this);

                    // The NoMasterPages template must supply a LinkButton with the ID gotoadmin.
                    LinkButton templatesLink = ControlHelper.GetChildControl<LinkButton>(this, "gotoadmin");
                    templatesLink.Command += new CommandEventHandler(button_Command);
                }
            }
            return itemsCreated;
        }

        /// <summary>
        /// Runs on the worker thread started for each entry: renders the page at data.url into a
        /// Bitmap, creates the Library and Thumbs folders when absent, and saves the image.
        /// </summary>
        private void doTemplateThumbnail(object _data)
        {
            ThumbData data = _data as ThumbData;
            // The thread is the caller's own: an exception here (no display for the browser) would
            // end the host, so it is traced as the caller traces its own, and Default.gif is shown.
            try
            {

            WebPageBitmap wpi = new WebPageBitmap(data.url, data.cookies, 1024, 768, 320, 240);

            Bitmap img = wpi.GetBitmap();

            if (!Directory.Exists(Page.Server.MapPath("~/App_Master/Library")))
            {
                Directory.CreateDirectory(Page.Server.MapPath("~/App_Master/Library"));
            }

            if (!Directory.Exists(Page.Server.MapPath("~/App_Master/Library/Thumbs")))
            {
                Directory.CreateDirectory(Page.Server.MapPath("~/App_Master/Library/Thumbs"));
            }

            // Built the same way as the path checked in CreateChildControls, so the saved file is
            // the one found there.
            string thumbPath = Page.Server.MapPath("~/App_Master/Library/Thumbs/") + data.file.Name.Remove(data.file.Name.IndexOf(".master", StringComparison.OrdinalIgnoreCase)) + ".bmp";

            img.Save(thumbPath);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(string.Format(Messages.ThumbnailException, ex.Message));
            }
        }

        private void button_Command(object sender, CommandEventArgs e)
        {
            // Passing true ends the response after the redirect; encoding turns the path's slash
            // into %2f.
            Page.Response.Redirect("~/Sitefinity/Admin/Files.aspx?path=" + System.Web.HttpUtility.UrlEncode("App_Master/Library"), true);
        }

        /// <summary>
        /// The clicked button's arguments are forwarded unchanged, so listeners get the file name
        /// in CommandArgument.
        /// </summary>
        private void selectLink_Command(object sender, CommandEventArgs e)
        {
            OnSelect(e);
        }

        #region Events

        protected void OnSelect(CommandEventArgs e)
        {
            if (Select != null)
            {
                Select(this, e);
            }
        }

        public event CommandEventHandler Select;
        #endregion
    }

    /// <summary>
    /// Container for a template-based entry: DataItem is the FileInfo (null on a postback rebuild),
    /// and both indexes are the entry's position, so binding expressions in the template can reach
    /// them.
    /// </summary>
    public class TemplateLibraryItemView : Control, IDataItemContainer, INamingContainer
    {
        private object dataItem;
        private int dataIndex;

        public TemplateLibraryItemView(object dataItem, int dataIndex)
        {
            this.dataItem = dataItem;
            this.dataIndex = dataIndex;
        }


        #region IDataItemContainer Members

        public object DataItem
        {
            get
            {
                return dataItem;
            }
        }

        public int DataItemIndex
        {
            get
            {
                return dataIndex;
            }
        }

        public int DisplayIndex
        {
            get
            {
                return dataIndex;
            }
        }

        #endregion
    }


    /// <summary>
    /// Bundle passed as the single thread argument to doTemplateThumbnail.
    /// </summary>
    class ThumbData
    {
        public FileInfo file;
        public string url;
        public HttpCookieCollection cookies;
    }
}
