/*
 * A contract for a service whose one member starts dependent sub-agents.
 */
namespace Torritix.UUE.CoreInterfaces
{
	public interface ICommonService
	{
		void StartDependentSubAgents();
	}
}
