/*
 * Describes a page header control by tag name and attributes, loadable as a Control.
 */
using System.Collections.Generic;
using System.Web.UI;

namespace Telerik.Cms
{
    public interface IHeaderControl
    {
        Control LoadControl();

        string TagName
        {
            get;
        }

        Dictionary<string, string> GetAttributes();
    }
}
