/*
 * Holds one filter condition for page queries: a property path, a comparison operator from the
 * mapper library and a value, plus a flag for joining it with OR, as CmsManager.GetPagesByStatus
 * builds for "WorkflowStatus".
 */
using Nolics.ORMapper.Base;

namespace Telerik.Cms
{
	public class CmsQueryCondition
	{
		private string path;
		/// <summary>
		/// The constructor does not set this, so it stays false until assigned through ConditionOr.
		/// </summary>
		private bool conditionOr;
		private QueryCondition condition;
		private object value;

		public CmsQueryCondition(string path, QueryCondition condition, object value)
		{
			this.path = path;
			this.condition = condition;
			this.value = value;
		}

		public string Path
		{
			set { path = value; }
			get { return path; }
		}


		public bool ConditionOr
		{
			set { conditionOr = value; }
			get { return conditionOr; }
		}

		public QueryCondition Condition
		{
			set { condition = value; }
			get { return condition; }
		}

		public object Value
		{
			set { this.value = value; }
			get { return value; }
		}
	}
}
