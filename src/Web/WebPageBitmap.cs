/*
 * Takes a screenshot of a web page and scales it down to a thumbnail. GetBitmap creates a Windows
 * Forms WebBrowser sized to the screen dimensions, GetIt navigates it to WebSite and pumps the
 * message loop until loading completes, and DrawBitmap captures the browser at screen size, scales
 * that capture to the image size and disposes the browser. The screen and image sizes are plain
 * settable properties, so one instance can be reconfigured and called again.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web;

namespace Telerik.Cms.Web
{
    public class WebPageBitmap
    {
        #region private fields

        /// <summary>
        /// sHeight and sWidth set the browser viewport and the captured area; fHeight and fWidth
        /// set the size of the returned image.
        /// </summary>
        private int sHeight, sWidth, fHeight, fWidth;
        private string myUrl;
        private WebBrowser myBrowser;
        private System.Web.HttpCookieCollection cookies;
        #endregion

        #region public properties

        public int ScreenHeight
        {
            get
            {
                return sHeight;
            }
            set
            {
                sHeight = value;
            }
        }

        public int ScreenWidth
        {
            get
            {
                return sWidth;
            }
            set
            {
                sWidth = value;
            }
        }

        public int ImageHeight
        {
            get
            {
                return fHeight;
            }
            set
            {
                fHeight = value;
            }
        }

        public int ImageWidth
        {
            get
            {
                return fWidth;
            }
            set
            {
                fWidth = value;
            }
        }

        public string WebSite
        {
            get
            {
                return myUrl;
            }
            set
            {
                myUrl = value;
            }
        }
        #endregion

        #region constructors

        public WebPageBitmap(string webSite, HttpCookieCollection cookies, int screenWidth, int screenHeight, int imageWidth, int imageHeight)
        {
            this.WebSite = webSite;
            this.ScreenWidth = screenWidth;
            this.ScreenHeight = screenHeight;
            this.ImageWidth = imageWidth;
            this.ImageHeight = imageHeight;
            this.cookies = cookies;
        }

        #endregion

        public Bitmap GetBitmap()
        {
            // A fresh browser is created on every call because DrawBitmap disposes it and sets the
            // field to null.
            // Mono's WebBrowser has no engine on Linux (it needs gluezilla and XULRunner, which are
            // not packaged): without a display its failed construction ends the host from its
            // finalizer, and under Xvfb it never leaves Uninitialized, so GetIt would never return.
            if (System.Type.GetType("Mono.Runtime") != null)
                throw new System.NotSupportedException("WebBrowser cannot render pages under Mono.");
            // WebBrowser wraps an ActiveX control, so this must run on a single-threaded apartment
            // thread.
            this.myBrowser = new WebBrowser();
            this.myBrowser.ScrollBarsEnabled = false;
            // Sizing the browser to the screen dimensions fixes the viewport the page lays out in;
            // DrawBitmap captures exactly this rectangle.
            this.myBrowser.Size = new Size(this.ScreenWidth, this.ScreenHeight);

            GetIt();

            // Height is passed first, matching DrawBitmap's theight, twidth parameter order.
            return DrawBitmap(this.ImageHeight, this.ImageWidth);
        }
        
        private void GetIt()
        {
            this.myBrowser.Navigate(this.WebSite);

            // The browser loads through the thread's message queue, so DoEvents is what lets
            // ReadyState advance; there is no timeout, so a page that never reaches Complete
            // blocks here.
            while (this.myBrowser.ReadyState != WebBrowserReadyState.Complete)
                    Application.DoEvents();
        }

        private Bitmap DrawBitmap(int theight, int twidth)
        {
            // The whole viewport is captured at screen size first, for example 1024x768, whatever
            // the output size.
            Bitmap bm = new Bitmap(ScreenWidth, ScreenHeight);
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, ScreenWidth, ScreenHeight);
            myBrowser.DrawToBitmap(bm, rect);
            // The output keeps the capture's pixel format; with a 1024x768 capture and 200x150
            // requested, DrawImage scales by 5.12 in each direction, and unequal ratios would
            // distort the aspect.
            Image imgOutput = new Bitmap(twidth, theight, bm.PixelFormat);
            Graphics gpOutput = Graphics.FromImage(imgOutput);
            // Speed settings for compositing and smoothing, but bilinear interpolation for the
            // resize itself.
            gpOutput.CompositingQuality = CompositingQuality.HighSpeed;
            gpOutput.SmoothingMode = SmoothingMode.HighSpeed;
            gpOutput.InterpolationMode = InterpolationMode.HighQualityBilinear;

            System.Drawing.Rectangle rect1 = new System.Drawing.Rectangle(0, 0, twidth, theight);
            gpOutput.DrawImage(bm, rect1);
            // The Graphics and the full-size capture are released here; the returned image belongs
            // to the caller, who must dispose it.
            gpOutput.Dispose();

            bm.Dispose();
            myBrowser.Dispose();
            myBrowser = null;
            // imgOutput was created as a Bitmap, so this cast succeeds.
            return (Bitmap)imgOutput;
        }
    }
}
