namespace Telerik.Cms.Exceptions
{
    #region Using directives

    using System.Web;


    #endregion

    /// <summary>
    /// Represents a <see cref="HttpException"/> that could be thrown if the specified CMS page
    /// is protected against view and the current user does not have the rights to view it.
    /// </summary>
    public class PageForbiddenHttpException : HttpException
    {
        #region Private fields and constants

        /// <summary>
        /// Kept so that error handling can tell which page was denied.
        /// </summary>
        private ICmsPage page;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="PageForbiddenHttpException"/> class.
        /// </summary>
        /// <param name="page">The page which was attempted to be viewed.</param>
        public PageForbiddenHttpException(ICmsPage page)
            : this(page, Resources.Messages.PageAccessDenied)
        {
            this.page = page;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PageForbiddenHttpException"/> class.
        /// </summary>
        /// <param name="page">The page which was attempted to be viewed.</param>
        /// <param name="message">The message.</param>
        public PageForbiddenHttpException(ICmsPage page, string message)
            : base((int)System.Net.HttpStatusCode.Forbidden, message)
        {
            this.page = page;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the page which returned the exception.
        /// </summary>
        public ICmsPage Page
        {
            get { return this.page; }
        }

        #endregion
    }
}
