/*
 * Gives export settings a name and a description.
 */
using System;

namespace Telerik.Cms.Tools
{
    public interface IExportSettings
    {
        String Name { get; }
        String Description { get; }
    }
}
