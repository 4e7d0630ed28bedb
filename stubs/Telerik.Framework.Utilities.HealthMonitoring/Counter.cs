// Stand-in for the Telerik framework's health monitoring: a timing counter that reports to System.Diagnostics.Trace.
using System.Collections.Generic;
using System.Diagnostics;

namespace Telerik.Framework.Utilities.HealthMonitoring
{
	/// <summary>
	/// Times one event, from creation to Increment, and keeps the count and average time of all
	/// events of the same name; each Increment writes the average to the trace.
	/// </summary>
	public class Counter : ICounter
	{
		private static readonly Dictionary<string, long[]> totals = new Dictionary<string, long[]>();
		private readonly string name;
		private readonly Stopwatch watch = Stopwatch.StartNew();

		public Counter(string name)
		{
			this.name = name;
		}

		public void Increment()
		{
			long count, ticks;
			lock (totals)
			{
				long[] total;
				if (!totals.TryGetValue(this.name, out total))
					totals[this.name] = total = new long[2];
				total[0]++;
				total[1] += this.watch.Elapsed.Ticks;
				count = total[0];
				ticks = total[1];
			}
			Trace.WriteLine(string.Format("{0}: {1:0.0} ms average over {2}", this.name, ticks / count / 10000.0, count), "HealthMonitoring");
		}
	}
}
