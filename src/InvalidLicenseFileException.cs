using System;

namespace Telerik.Cms
{
    /// <summary>
    /// The exception that is thrown when the License File cannot be opened.
    /// </summary>
    public class InvalidLicenseFileException : ApplicationException
    {
        /// <summary>
        /// The default message is used when none is given.
        /// </summary>
        public InvalidLicenseFileException()
            : this("Error opening License File!", null)
        { }

        public InvalidLicenseFileException(string message)
            : this(message, null)
        { }

        public InvalidLicenseFileException(string message, Exception inner)
            : base(message, inner)
        { }
    }
}
