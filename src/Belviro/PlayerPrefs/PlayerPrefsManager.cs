using System.Collections.Generic;
using Belviro.Core;
using Belviro.PlayerPrefs.Providers;

namespace Belviro.PlayerPrefs
{
	/// <summary>
	/// The player prefs service: the providers on its object keep the player prefs (locally, and
	/// where one is set up, in step with a copy in the cloud). Services that read or write saved
	/// data wait until it is ready, which it is once all its providers are; the static members
	/// then go through its provider, and before that (or without the service) straight to the
	/// device's player prefs.
	/// </summary>
	public class PlayerPrefsManager : ProviderManager, Belviro.Core.IPlayerPrefsManager
	{
		private static PlayerPrefsProviderBase Provider
		{
			get
			{
				if (!SingletonManager.IsReady<PlayerPrefsManager>())
				{
					return null;
				}
				List<PlayerPrefsProviderBase> providers = SingletonManager.Get<PlayerPrefsManager>().AllProviders<PlayerPrefsProviderBase>();
				return providers.Count > 0 ? providers[0] : null;
			}
		}

		public static bool HasKey(string key)
		{
			PlayerPrefsProviderBase provider = Provider;
			return provider != null ? provider.HasKey(key) : UnityEngine.PlayerPrefs.HasKey(key);
		}

		public static string GetString(string key)
		{
			PlayerPrefsProviderBase provider = Provider;
			return provider != null ? provider.GetString(key) : UnityEngine.PlayerPrefs.GetString(key);
		}

		public static void SetString(string key, string stringValue)
		{
			PlayerPrefsProviderBase provider = Provider;
			if (provider != null)
			{
				provider.SetString(key, stringValue);
			}
			else
			{
				UnityEngine.PlayerPrefs.SetString(key, stringValue);
			}
		}

		public static int GetInt(string key)
		{
			PlayerPrefsProviderBase provider = Provider;
			return provider != null ? provider.GetInt(key) : UnityEngine.PlayerPrefs.GetInt(key);
		}

		public static void SetInt(string key, int intValue)
		{
			PlayerPrefsProviderBase provider = Provider;
			if (provider != null)
			{
				provider.SetInt(key, intValue);
			}
			else
			{
				UnityEngine.PlayerPrefs.SetInt(key, intValue);
			}
		}

		/// <summary>
		/// Writes the player prefs to storage (and, through a cloud provider, to the cloud).
		/// </summary>
		public static void Save()
		{
			PlayerPrefsProviderBase provider = Provider;
			if (provider != null)
			{
				provider.Save();
			}
			else
			{
				UnityEngine.PlayerPrefs.Save();
			}
		}
	}
}
