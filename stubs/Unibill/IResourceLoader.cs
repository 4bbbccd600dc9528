// Stand-in for Uniject, the dependency-injection library bundled with Unibill (Uniject.IResourceLoader):
// the interface that src/Uniject/Impl/UnityResourceLoader.cs implements.
namespace Uniject
{
	public interface IResourceLoader
	{
	}
}
