namespace Belviro.Core
{
	/// <summary>
	/// The player prefs service, as the services that only need to wait for it know it: they
	/// name it in WaitingFor and test it with SingletonManager.IsReadyFromInterface.
	/// </summary>
	public interface IPlayerPrefsManager
	{
	}
}
