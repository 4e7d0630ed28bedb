/*
 * Signals that no page exists for an id, putting that id into a resource message.
 */
namespace Telerik.Cms.Exceptions
{
	using System;

	public class PageNotExistException : Exception 
	{
        public PageNotExistException(Guid pageId)
            : base(string.Format(Telerik.Cms.Resources.Messages.PageNotExistException, pageId))
        {
        }
	}
}
