/*
 * Relays the end of a designer transaction to its DesignerHost, which must be non-null by the time
 * the transaction is committed or cancelled.
 */
namespace Telerik.Cms.Hosting
{
	using System.ComponentModel.Design;

	internal class CmsDesignerTransaction : DesignerTransaction
	{
		private DesignerHost host;

		public CmsDesignerTransaction(DesignerHost host)
		{
			this.host = host;
		}

		public CmsDesignerTransaction(DesignerHost host, string description)
			: base(description)
		{
			this.host = host;
		}

		protected override void OnCommit()
		{
			// The host is told the transaction is closing before it is told it has closed. The
			// true argument marks a commit, and OnCancel passes false instead.
			this.host.OnTransactionClosing(true);
			this.host.OnTransactionClosed(true);
		}

		protected override void OnCancel()
		{
			this.host.OnTransactionClosing(false);
			this.host.OnTransactionClosed(false);
		}
	}
}
