// Stand-in for the Telerik framework's health monitoring: a counter.
namespace Telerik.Framework.Utilities.HealthMonitoring
{
	/// <summary>A counter of events.</summary>
	public interface ICounter
	{
		/// <summary>Counts one event.</summary>
		void Increment();
	}
}
