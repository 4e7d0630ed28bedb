// Stand-in for the Telerik framework library: an object that names a service.
namespace Telerik
{
	/// <summary>An object tied to a service, that gives the service's name.</summary>
	public interface IServiceName
	{
		string ServiceName { get; }
	}
}
