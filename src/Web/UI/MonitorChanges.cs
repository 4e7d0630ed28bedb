using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Cms.Web.UI
{
    /// <summary>
    /// Warns in the browser before the user leaves a page with unsaved changes or a page left
    /// locked for editing. Controls marked as bypassed leave without the warning and their
    /// changes are not counted.
    /// </summary>
    public static class MonitorChanges
    {
        private const string BypassAttribute = "cmsbypass";

        private const string Script = @"var needToConfirm = true;
(function() {{
    var monitor = {0}, locked = {1}, changesMessage = ""{2}"", lockedMessage = ""{3}"", modified = false;
    function bypassed(el) {{
        for (; el && el.getAttribute; el = el.parentNode)
            if (el.getAttribute(""{4}"")) return true;
        return false;
    }}
    function track(e) {{
        if (bypassed(e.target)) needToConfirm = false;
        else if (e.type == ""change"") modified = true;
    }}
    document.addEventListener(""click"", track, true);
    document.addEventListener(""change"", track, true);
    window.onbeforeunload = function() {{
        var ask = needToConfirm;
        needToConfirm = true;
        if (ask && monitor && modified) return changesMessage;
        if (ask && locked) return lockedMessage;
    }};
}})();
";

        /// <summary>
        /// Registers the warning script on the page.
        /// </summary>
        /// <param name="monitorModified">Warn with changesMessage after a field was changed.</param>
        /// <param name="pageLocked">Warn with lockedMessage on any leaving, as the page stays locked.</param>
        public static void AssignLockedPagesScript(Page page, bool monitorModified, bool pageLocked, string changesMessage, string lockedMessage)
        {
            string script = String.Format(Script, monitorModified ? "true" : "false", pageLocked ? "true" : "false",
                HttpUtility.JavaScriptStringEncode(changesMessage), HttpUtility.JavaScriptStringEncode(lockedMessage), BypassAttribute);
            page.ClientScript.RegisterStartupScript(typeof(MonitorChanges), "monitorChanges", script, true);
        }

        /// <summary>
        /// Marks the control: using it neither warns nor counts as a change.
        /// </summary>
        public static void BypassModifiedMethod(this Control control)
        {
            IAttributeAccessor accessor = control as IAttributeAccessor;
            if (accessor != null)
                accessor.SetAttribute(BypassAttribute, "true");
        }

        /// <summary>
        /// Marks the control, if it is a button, and every button inside it.
        /// </summary>
        public static void BypassButtons(Control control)
        {
            if (control is IButtonControl)
                control.BypassModifiedMethod();
            foreach (Control child in control.Controls)
                BypassButtons(child);
        }
    }
}
