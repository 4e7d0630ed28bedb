using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Caching;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Edits whether a page is cached and, if so, for how long and whether the expiration is
    /// sliding.
    /// </summary>
    [ToolboxData("<{0}:CacheSettingsControl runat=server></{0}:CacheSettingsControl>")]
    public class CacheSettingsControl : CompositeControl
    {
        private CachingManager cacheManager;
        private CheckBox requireCaching;
        private TextBox duration;
        private CheckBox slidingExpiration;

        /// <summary>
        /// Shows the settings. Without settings, those the cache manager makes by default are shown.
        /// </summary>
        public void SetCacheSettings(CachingManager cacheManager, bool requireCaching, ICacheSettings settings)
        {
            this.cacheManager = cacheManager;
            this.EnsureChildControls();
            if (settings == null && cacheManager != null)
            {
                settings = cacheManager.CreateCacheSettings();
            }
            this.requireCaching.Checked = requireCaching;
            if (settings != null)
            {
                this.duration.Text = settings.Duration.ToString(CultureInfo.InvariantCulture);
                this.slidingExpiration.Checked = settings.SlidingExpiration;
            }
        }

        /// <summary>
        /// Tells whether caching is chosen and, if so, gives new settings holding the entered values.
        /// The cache manager is the one given to SetCacheSettings, otherwise the default provider's.
        /// </summary>
        public bool GetRequireCaching(out ICacheSettings settings)
        {
            this.EnsureChildControls();
            settings = null;
            if (!this.requireCaching.Checked)
            {
                return false;
            }
            CachingManager manager = this.cacheManager ?? new CmsManager().Cache;
            if (manager == null)
            {
                return false;
            }
            settings = manager.CreateCacheSettings();
            int seconds;
            if (Int32.TryParse(this.duration.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out seconds) && seconds > 0)
            {
                settings.Duration = seconds;
            }
            settings.SlidingExpiration = this.slidingExpiration.Checked;
            return true;
        }

        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            this.requireCaching = new CheckBox();
            this.requireCaching.ID = "requireCaching";
            this.requireCaching.Text = "Cache this page";
            this.Controls.Add(this.requireCaching);

            Label durationLabel = new Label();
            durationLabel.AssociatedControlID = "duration";
            durationLabel.Text = "Duration (seconds):";
            this.Controls.Add(durationLabel);

            this.duration = new TextBox();
            this.duration.ID = "duration";
            this.duration.Columns = 6;
            this.Controls.Add(this.duration);

            this.slidingExpiration = new CheckBox();
            this.slidingExpiration.ID = "slidingExpiration";
            this.slidingExpiration.Text = "Sliding expiration";
            this.Controls.Add(this.slidingExpiration);
        }
    }
}
