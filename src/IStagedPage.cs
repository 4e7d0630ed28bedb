/*
 * Describes an editable, staged copy of page content: whether it is checked out or locked, who
 * changed it and when, and the page it belongs to. Check-out, check-in, undo and rollback handle
 * its edit cycle, while the control and template methods change its layout and CopyFromLanguage
 * pulls content from another language.
 */
using System;
using System.Web.UI;

namespace Telerik.Cms
{
	public interface IStagedPage : IPageContent
	{
		bool IsCheckedOut
		{
			get;
		}

		bool Locked
		{
			get;
            set;
		}

		string Modifier
		{
			get;
            set;
		}

		DateTime DateModified
		{
			get;
		}

		IPage Parent
        {
            get;
        }

        void Rollback();

		void CheckIn();
		
        IStagedPage CheckOut();
		
        void UndoCheckOut();

        /// <summary>
        /// Controls are placed by container ID and ordinal; overloads take either the control
        /// object or its Guid.
        /// </summary>
        void MoveControl(ICmsWebControl control, string containerId, int ordinal);
        void MoveControl(Guid id, string containerId, int ordinal);
        void AddControl(string containerId, string url, string controlId);
        void AddControl(string containerId, Control control);
        void AddControl(string containerId, Type type, int ordinal, string controlId);
        void AddControl(string containerId, string url, int ordinal, string controlId);
        void AddControl(string containerId, ICmsWebControl cmsControl, int ordinal);
        void AddControl(string containerId, ICmsWebControl cmsControl);
        void AddControl(string containerId, string name, Control control);
        void AddControl(string containerId, Type type, string controlId);
        void RemoveControl(ICmsWebControl control);
        void RemoveControl(Guid id);
        void SetTemplate(Guid templateId, string theme);
        void CopyFromLanguage(int langID);
	}
}
