namespace Telerik.Cms.Exceptions
{
    #region Using directives

    using System.Web;

    #endregion

    /// <summary>
    /// Represents a <see cref="HttpException"/> that could be thrown if the specified CMS page
    /// doesn't have a language version for the curremt CurrentUICulture
    /// </summary>
    public class NoPageLanguageVersionHttpException : HttpException
    {
        /// <summary>
        /// Kept so that error handling can tell which page lacked the language version.
        /// </summary>
        private ICmsPage page;

        /// <summary>
        /// Initializes a new instance of the <see cref="NoPageLanguageVersionHttpException"/> class.
        /// </summary>
        /// <param name="page">The page which was attempted to be viewed.</param>
        public NoPageLanguageVersionHttpException(ICmsPage page)
            : this(page, Resources.Messages.InvalidPageVersionRequest)
        {
            this.page = page;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NoPageLanguageVersionHttpException"/> class.
        /// </summary>
        /// <param name="page">The page which was attempted to be viewed.</param>
        /// <param name="message">The message.</param>
        public NoPageLanguageVersionHttpException(ICmsPage page, string message)
            : base((int)System.Net.HttpStatusCode.NotFound, message)
        {
            this.page = page;
        }

        /// <summary>
        /// Gets the page which returned the exception.
        /// </summary>
        public ICmsPage Page
        {
            get { return this.page; }
        }

    }
}
