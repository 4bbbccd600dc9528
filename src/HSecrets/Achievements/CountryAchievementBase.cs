/*
 * Reveals a country-based achievement once the player's current location lies in its configured
 * country, or in a country that comes after it in the map's country order. Check runs as a
 * coroutine and invalidates the achievement when no country name is set. Otherwise it waits until
 * the save game is ready and then asks HasPlayerPassedThisCountry and IsPlayerInThisCountry. Both
 * of those resolve the save game's current location to a country through MapMediator. This base
 * class only changes visibility and never sets progress.
 */
using UnityEngine;
using System.Collections;

using Belviro.Core;

using Belviro;

namespace HSecrets.Achievements
{
	public abstract class CountryAchievementBase : Belviro.Achievement
	{
		[SerializeField] protected string m_countryName = null;
		
		public override IEnumerator Check()
		{
			Logging.Log("CountryAchievementBase: Check " + gameObject.name + " (" + AchievementId + ")");
			
			if (string.IsNullOrEmpty(m_countryName))
			{
				IsValid = false;
				
				Logging.LogError("CountryAchievementBase: m_countryName is null for " + AchievementId);
			}
			
			if (IsValid)
			{
				while (!SingletonManager.Get<SaveGameBehaviour>().IsReady)
				{
					yield return null;
				}

				if (HasPlayerPassedThisCountry() || IsPlayerInThisCountry())
				{
					IsHidden = false;
					
					Logging.Log("CountryAchievementBase: " + AchievementId + " not hidden");
				}
			}
			else
			{
				Logging.LogError("CountryAchievementBase: Check country " + m_countryName + " not valid");
			}
			
			yield return null;
		}

		/// <summary>
		/// Passing means the configured country's map index is below the current country's index:
		/// index 2 against a current index of 5 gives true, and equal indices give false. A missing
		/// save, location or country, or a negative index, gives false.
		/// </summary>
		protected bool HasPlayerPassedThisCountry()
		{
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

			if (saveGame == null)
			{
				Logging.LogError("CountryAchievementBase: HasPlayerPassedThisCountry: saveGame is null");
				return false;
			}

			if (string.IsNullOrEmpty(saveGame.CurrentLocationName))
			{
				Logging.LogError("CountryAchievementBase: HasPlayerPassedThisCountry: saveGame.CurrentLocationName is null");
				return false;
			}

			string currentCountryName = MapMediator.GetCountryForLocation(saveGame.CurrentLocationName);
			if (string.IsNullOrEmpty(currentCountryName))
			{
				Logging.LogError("CountryAchievementBase: HasPlayerPassedThisCountry: currentCountryName is null");
				return false;
			}

			int currentCountryIndex = MapMediator.GetIndexForCountry(currentCountryName);
			if (currentCountryIndex < 0)
			{
				return false;
			}

			int index = MapMediator.GetIndexForCountry(m_countryName);
			if (index < 0)
			{
				return false;
			}

			return (index < currentCountryIndex);
		}

		protected bool IsPlayerInThisCountry()
		{
			SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;

			if (saveGame == null)
			{
				Logging.LogError("CountryAchievementBase: IsPlayerInThisCountry: saveGame is null");
				return false;
			}

			if (string.IsNullOrEmpty(saveGame.CurrentLocationName))
			{
				Logging.LogError("CountryAchievementBase: IsPlayerInThisCountry: saveGame.CurrentLocationName is null");
				return false;
			}

			string currentCountryName = MapMediator.GetCountryForLocation(saveGame.CurrentLocationName);
			if (string.IsNullOrEmpty(currentCountryName))
			{
				Logging.LogError("CountryAchievementBase: IsPlayerInThisCountry: currentCountryName is null");
				return false;
			}

			// The true argument makes the comparison ignore case, so the configured name need not
			// match the map's capitalisation.
			if (string.Compare(currentCountryName, m_countryName, true) != 0)
			{
				return false;
			}

			return true;
		}
	}
}
