// Stand-in for the Telerik utilities library: the error log, written to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Security;
using System.Security.Permissions;

namespace Telerik.Utilities
{
	/// <summary>Writes errors to System.Diagnostics.Trace.</summary>
	public static class Log
	{
		/// <summary>Whether the code may write to the log (it needs unmanaged-code rights).</summary>
		public static bool CheckSecurityPermission()
		{
			try
			{
				new SecurityPermission(SecurityPermissionFlag.UnmanagedCode).Demand();
				return true;
			}
			catch (SecurityException)
			{
				return false;
			}
		}

		public static void Exception(Exception exception)
		{
			Trace.TraceError(exception.ToString());
		}

		/// <summary>Writes the source's type, the message and the exception.</summary>
		public static void Exception(object source, string message, Exception exception)
		{
			Trace.TraceError("{0}: {1}{2}{3}", source != null ? source.GetType().FullName : null, message, Environment.NewLine, exception);
		}
	}
}
