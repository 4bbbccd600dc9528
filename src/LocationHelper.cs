/*
 * Answers questions about locations by combining two singletons. The SaveGame holds per-player
 * status, the current location name and the ordering used for previous and next lookups.
 * SettingData holds unlock data by location and upgrade data by location and upgrade level. Most
 * "Current" methods read SaveGame.CurrentLocationName and call their named variant. Upgrade data
 * is chosen by the status's ClueUpgradeLevel, so the level to load and the game mode change as a
 * location is upgraded.
 */
using System;
using UnityEngine;
using Belviro.Core;
using HSecrets;

public static class LocationHelper
{
    private static SettingData GetSettingData() 
    {
        return SingletonManager.Get<SettingData>();
    }

    private static SaveGame GetSaveGame()
    {
        return SingletonManager.Get<SaveGameBehaviour>().Data;
    }

    #region Get Current Location
    // Current location represents the location the player is currently trying to play
    public static void SetCurrentLocation(String locationName)
    {
        // Every Current* method below reads the name stored here.
        SaveGame saveGame = GetSaveGame();
        saveGame.SetCurrentLocationName(locationName);
    }

    public static String GetCurrentLocationName()
    {
        return GetSaveGame().CurrentLocationName;
    }
    #endregion

    #region Get Location Status
    public static SaveGame.LocationStatus GetCurrentLocationStatus()
    {
        return GetLocationStatus(GetCurrentLocationName());
    }

    /// <summary>
    /// TrainTrackToNextLocationIsComplete and the previous/next checks null-check this result,
    /// while the accessor methods here use it directly.
    /// </summary>
    public static SaveGame.LocationStatus GetLocationStatus(String locationName)
    {
        return GetSaveGame().FindLocationStatus(locationName);
    }

    public static SaveGame.LocationStatus GetLocationStatusFromIndex(int index)
    {
        // Looks up by position in the save game's location list rather than by name.
        return GetSaveGame().FindLocationStatusByIndex(index);
    }

    public static SaveGame.LocationState GetCurrentLocationState()
    {
        return GetLocationState(GetCurrentLocationName());
    }

    public static SaveGame.LocationState GetLocationState(String locationName)
    {
        return GetLocationStatus(locationName).State;
    }
    #endregion

    #region Get Location Data
    // Gets unlock data for current locations
    public static SettingData.LocationUnlockData GetCurrentLocationUnlockData()
    {
        return GetLocationUnlockData(GetCurrentLocationName());
    }
    
    // Gets unlock data for the specified location
    public static SettingData.LocationUnlockData GetLocationUnlockData(String locationName)
    {
        return GetSettingData().FindLocationUnlockData(locationName);
    }

    // Gets upgrade data for current locations at the current upgrade level
    public static SettingData.LocationUpgradeData GetCurrentLocationUpgradeData()
    {
        return GetLocationUpgradeData(GetCurrentLocationName());
    }
    
    // Gets upgrade data for the specified locations at current upgrade level
    public static SettingData.LocationUpgradeData GetLocationUpgradeData(String locationName)
    {
        // This is a two-step lookup. The status supplies the upgrade level, then SettingData
        // returns the row for that name and level. For example, a location at level 2 reads its
        // level-2 row.
        return GetSettingData().FindLocationUpgradeData(locationName, GetLocationUpgradeLevel(locationName));
    }

    // Gets display name for current locations at the current upgrade level
    public static String GetCurrentLocationDisplayName()
    {
        return GetLocationDisplayName(GetCurrentLocationName());
    }

    public static String GetLocationDisplayNameFromIndex(int locationIndex)
    {
        // The display name is read from the saved status, not from SettingData.
        return GetLocationStatusFromIndex(locationIndex).DisplayName;
    }
    
    // Gets display name for the specified locations at the current upgrade level
    public static String GetLocationDisplayName(String locationName)
    {
        return GetLocationStatus(locationName).DisplayName;
    }

    // Gets level to load name for current locations at the current upgrade level
    public static String GetCurrentLevelToLoadName()
    {
        return GetLevelToLoadName(GetCurrentLocationName());
    }
    
    // Gets level to load name for the specified locations at the current upgrade level
    public static String GetLevelToLoadName(String locationName)
    {
        // Both the level name and the game mode come from the upgrade row for the location's
        // current level.
        return GetLocationUpgradeData(locationName).LevelToLoadName;
    }
    
    // Gets game mode to load name for current locations at the current upgrade level
    public static HOSMediator.GameMode GetCurrentLocationGameMode()
    {
        return GetLocationGameMode(GetCurrentLocationName());
    }
    
    // Gets game mode to load name for the specified locations at the current upgrade level
    public static HOSMediator.GameMode GetLocationGameMode(String locationName)
    {
        return GetLocationUpgradeData(locationName).GameMode;
    }

    public static float GetCurrentLocationCluesEarnt()
    {
        return GetLocationCluesEarnt(GetCurrentLocationName());
    }

    public static bool HasLocationBeenUnlockedWithClues(String locationName)
    {
        // Delegates to the status, which decides how a clue unlock is recorded.
        return GetLocationStatus(locationName).HasBeenUnlockedWithClues();
    }

    public static float GetLocationCluesEarnt(String locationName)
    {
        return GetLocationStatus(locationName).CluesEarnt;
    }

    public static String GetCurrentCountryIdentifier()
    {
        return GetCountryIdentifier(GetCurrentLocationName());
    }

    public static String GetCountryIdentifier(String locationName)
    {
        // Takes the first three characters, so "ITA_border" gives "ITA". Names shorter than three
        // characters make Substring throw ArgumentOutOfRangeException.
        return locationName.Substring(0, 3);
    }
    #endregion

    #region Get Upgrade Data
    // Gets the max upgrade level locations can be at
    public static int GetMaximumUpgradeLevel()
    {
        return GetSettingData().MaximumUpgradeLevel;
    }

    // Gets the current upgrade level current locations are at
    public static int GetCurrentLocationUpgradeLevel()
    {
        return GetLocationUpgradeLevel(GetCurrentLocationName());
    }

    // Gets the current upgrade level specified locations are at
    public static int GetLocationUpgradeLevel(String locationName)
    {
        return GetLocationStatus(locationName).ClueUpgradeLevel;
    }

    // Checks if current location has gained all the clues it needs for this upgrade level
    public static bool GetCurrentLocationHasEarntAllClues()
    {
        // ShouldShowGameModePopup applies this same test.
        return GetCurrentLocationStatus().HasEarntAllClues();
    }
    #endregion

    #region Get cost data
    public static int GetCluesNeededToUnlockCurrentLocation()
    {
        return GetCurrentLocationUnlockData().CluesNeededToUnlock;
    }

    public static int GetCluesNeededToUnlockLocation(String locationName)
    {
        return GetLocationUnlockData(locationName).CluesNeededToUnlock;
    }

    public static int GetEnergyCostForCurrentLocation()
    {
        return GetEnergyCostForLocation(GetCurrentLocationName());
    }

    public static int GetEnergyCostForLocationFromIndex(int locationIndex)
    {
        // Converts the index to a name and prices it through the unlock data, the same path as the
        // name-based overload.
        String locationName = GetLocationStatusFromIndex(locationIndex).Name;
        return GetEnergyCostForLocation(locationName);
    }
    
    public static int GetEnergyCostForLocation(String locationName)
    {
        SettingData.LocationUnlockData unlockData = GetLocationUnlockData(locationName);
        return unlockData.EnergyCost;
    }
    #endregion

    #region Location State
    public static bool IsLocationBorderPoint(String locationName)
    {
        // Both the saved IsBorderPoint flag and the substring "border" are required. Contains is
        // case-sensitive, so "Border" would not match.
        return GetLocationStatus(locationName).IsBorderPoint && locationName.Contains("border");
    }

    public static bool HasAchievedCleanSweep(String locationName)
    {
        return GetLocationStatus(locationName).HasAchievedCleanSweep;
    }

    public static bool GetHasCompletedBlueToadChallenge(String locationName)
    {
        return GetLocationStatus(locationName).HasCompletedBlueToadChallenge;
    }

    public static bool GetHasWonFriendChallenge(String locationName)
    {
        return GetLocationStatus(locationName).HasWonFriendChallenge;
    }

    public static bool ShouldShowGameModePopup()
    {
        return GetCurrentLocationStatus().HasEarntAllClues();
    }
    #endregion

    #region Is Last Location
    public static bool IsItalyAvailable()
    {
        return true;
    }

    public static bool IsAtLastLocation()
    {
        // IsItalyAvailable returns true, so the current location must equal "ITA_border".
        if(IsItalyAvailable())
        {
            return GetCurrentLocationName() == "ITA_border";
        }
        else
        {
            return GetCurrentLocationName() == "EGY_border";
        }
    }
    #endregion

    #region General checks for entrances
    public static String GetNextLockedLocationName()
    {
        // The lookup is relative to the last unlocked location in the save game, not to the
        // current location.
        return GetNextLocationName(GetSaveGame().GetLastUnlockedLocationName());
    }

    public static bool IsLockedLocationAnEntranceLocation()
    {
        // Returns true if either side of the unlock frontier is an entrance, checked by the
        // substring "entrance" in its name.
        String lastUnlockedLocation = GetSaveGame().GetLastUnlockedLocationName();
        if(lastUnlockedLocation.Contains("entrance"))
        {
            return true;
        }
        String nextLocation = GetNextLockedLocationName();
        if(nextLocation.Contains("entrance"))
        {
            return true;
        }
        
        return false;
    }

    public static bool TrainTrackToNextLocationIsComplete()
    {
        // An entrance at the frontier yields false. Otherwise the next locked location must exist
        // and be in the TracksAreBuilt state.
        if(IsLockedLocationAnEntranceLocation())
        {
            return false;
        }

        String nextLocationName = GetNextLockedLocationName();
        SaveGame.LocationStatus nextLocationStatus = GetLocationStatus(nextLocationName);
        return nextLocationStatus != null && nextLocationStatus.State == SaveGame.LocationState.TracksAreBuilt;
    }

    public static bool IsPreviousLocationLocked()
    {
        SaveGame.LocationStatus locationStatus = GetPreviousLocationStatus();
        // A missing previous location counts as not locked. The same applies to a missing next
        // location below.
        return locationStatus != null && !locationStatus.IsUnlocked();
    }

    public static bool IsNextLocationLocked()
    {
        SaveGame.LocationStatus locationStatus = GetNextLocationStatus();
        return locationStatus != null && !locationStatus.IsUnlocked();
    }

    private static SaveGame.LocationStatus GetPreviousLocationStatus()
    {
        String previousLocationName = GetPreviousLocationName();
        return GetLocationStatus(previousLocationName);
    }

    private static SaveGame.LocationStatus GetNextLocationStatus()
    {
        String nextLocationName = GetNextLocationName();
        return GetLocationStatus(nextLocationName);
    }

    public static String GetPreviousLocationName(String locationName)
    {
        return GetSaveGame().GetPreviousLocationName(locationName);
    }

    public static String GetPreviousLocationName()
    {
        return GetPreviousLocationName(GetCurrentLocationName());
    }

    public static String GetNextLocationName()
    {
        // This is relative to the current location. GetNextLockedLocationName is relative to the
        // last unlocked one.
        return GetSaveGame().GetNextLocationName(GetCurrentLocationName());
    }

    public static String GetNextLocationName(String locationName)
    {
        return GetSaveGame().GetNextLocationName(locationName);
    }
    #endregion
}
