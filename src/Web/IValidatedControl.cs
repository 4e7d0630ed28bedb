using System.Web.UI;

namespace Telerik.Cms.Web
{
    /// <summary>
    /// A validator, other than a BaseValidator, that belongs to a validation group.
    /// </summary>
    public interface IValidatedControl : IValidator
    {
        string ValidationGroup { get; }
    }
}
