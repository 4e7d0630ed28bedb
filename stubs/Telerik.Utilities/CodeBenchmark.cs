// Stand-in for the Telerik utilities library: times a block of code and writes the time to System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Telerik.Utilities
{
	/// <summary>Times the code from Start to Dispose and writes the time, with the calling method's name, to the trace.</summary>
	public sealed class CodeBenchmark : IDisposable
	{
		private readonly string name;
		private readonly Stopwatch watch;

		private CodeBenchmark(string name)
		{
			this.name = name;
			this.watch = Stopwatch.StartNew();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CodeBenchmark Start()
		{
			MethodBase method = new StackFrame(1).GetMethod();
			return new CodeBenchmark(method != null ? method.DeclaringType + "." + method.Name : "?");
		}

		public void Dispose()
		{
			this.watch.Stop();
			Trace.WriteLine(string.Format("{0}: {1} ms", this.name, this.watch.ElapsedMilliseconds), "CodeBenchmark");
		}
	}
}
