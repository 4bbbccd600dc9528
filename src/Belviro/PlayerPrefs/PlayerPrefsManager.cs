namespace Belviro.PlayerPrefs
{
	/// <summary>
	/// The player prefs service: the providers on its object keep the player prefs (locally, and
	/// where one is set up, in step with a copy in the cloud). Services that read or write saved
	/// data wait until it is ready, which it is once all its providers are.
	/// </summary>
	public class PlayerPrefsManager : ProviderManager, Belviro.Core.IPlayerPrefsManager
	{
	}
}
