// Stand-in for the Fabric audio middleware (Fabric.Component): the base of Fabric's audio components.
// Nothing plays here, so stopping has no sound to stop.
namespace Fabric
{
	public class Component : UnityEngine.MonoBehaviour
	{
		public void Stop(bool stopInstances, bool forceStop, bool ignoreFade)
		{
		}
	}
}
