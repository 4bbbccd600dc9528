/*
 * Wraps the player's clue, premium currency and energy balances held in the SaveGameBehaviour
 * singleton's data, which is re-fetched on every call. Check methods get a cost from
 * LocationHelper, BorderPointHelper, TrackBuildingHelper or SettingData and compare it with the
 * balance. Increase and decrease methods delegate directly to SaveGame. Nothing is cached here, so
 * each result reflects the save data at the moment of the call.
 */
using System;
using Belviro.Core;
using HSecrets;

public static class InGameCurrencyHelper
{
    private static SettingData GetSettingData()
    {
        return SingletonManager.Get<SettingData>();
    }

    private static SaveGame GetSaveGame()
    {
        return SingletonManager.Get<SaveGameBehaviour>().Data;
    }

    public static int GetCurrentNumberOfClues()
    {
        return GetSaveGame().Clues;
    }

    #region Checks

    /// <summary>
    /// The comparison is inclusive, so 5 clues against a cost of 5 counts as enough. The other two
    /// checks follow the same rule.
    /// </summary>
    private static bool PlayerHasEnoughClues(int cluesNeeded)
    {
        return GetSaveGame().Clues >= cluesNeeded;
    }

    private static bool PlayerHasEnoughPremiumCurrency(int premiumCurrencyNeeded)
    {
        return GetSaveGame().PremiumCurrency >= premiumCurrencyNeeded;
    }

    private static bool PlayerHasEnoughEnergy(int energyNeeded)
    {
        return GetSaveGame().Energy >= energyNeeded;
    }

    public static int GetPGCNeededToCompleteTrackBuilding()
    {
        return TrackBuildingHelper.GetPGCNeededToCompleteTrackBuilding();
    }

    public static int GetPGCNeededToAutoCompleteBorderPoint()
    {
        // The border point task data is looked up by the current location's name.
        return GetSettingData().FindBorderPointTaskData(LocationHelper.GetCurrentLocationName()).PremiumCurrencyNeededToAutoComplete;
    }

    public static bool PlayerHasEnoughCluesToUnlockCurrentLocation()
    {
        return PlayerHasEnoughClues(LocationHelper.GetCluesNeededToUnlockCurrentLocation());
    }

    public static bool PlayerHasEnoughPremiumCurrencyToBuyItem(int premiumCurrency)
    {
        return PlayerHasEnoughPremiumCurrency(premiumCurrency);
    }

    /// <summary>
    /// The track-building cost shrinks as build time passes, so repeated calls can return different
    /// answers.
    /// </summary>
    public static bool PlayerHasEnoughPremiumCurrencyToCompleteTrackBuilding()
    {
        return PlayerHasEnoughPremiumCurrency(GetPGCNeededToCompleteTrackBuilding());
    }

    public static bool PlayerHasEnoughPGCToAutoCompleteBorderPoint()
    {
        return PlayerHasEnoughPremiumCurrency(GetPGCNeededToAutoCompleteBorderPoint());
    }

    /// <summary>
    /// The cost comes from the current location's unlock data.
    /// </summary>
    public static bool PlayerHasEnoughEnergyToPlayLevel()
    {
        return PlayerHasEnoughEnergy(LocationHelper.GetEnergyCostForCurrentLocation());
    }

    public static bool PlayerHasEnoughEnergyToPlayLevelFromIndex(int locationIndex)
    {
        return PlayerHasEnoughEnergy(LocationHelper.GetEnergyCostForLocationFromIndex(locationIndex));
    }

    public static bool PlayerHasEnoughEnergyToDoBorderPointChallenge()
    {
        int borderPointEnergyCost = BorderPointHelper.GetEnergyCostForBorderPointChallenge();
        return PlayerHasEnoughEnergy(borderPointEnergyCost);
    }

    /// <summary>
    /// Returns false when the locked location is an entrance, including when the last unlocked
    /// location is one. It also returns false when SaveGame reports the "NO_NEXT_LOCATION"
    /// sentinel. Otherwise it compares clues with the next locked location's unlock cost.
    /// </summary>
    public static bool PlayerHasEnoughCluesToUnlockNextLocation()
    {
        if(LocationHelper.IsLockedLocationAnEntranceLocation())
        {
            return false;
        }

        String nextLocationName = LocationHelper.GetNextLockedLocationName();
        if(nextLocationName == "NO_NEXT_LOCATION")
        {
            return false;
        }

        return PlayerHasEnoughClues(LocationHelper.GetCluesNeededToUnlockLocation(nextLocationName));
    }
    #endregion

    #region Increases and decreases

    public static void IncreasePremiumCurrency(int increase)
    {
        SaveGame saveGame = GetSaveGame();
        // Passes false as the second argument, where IncreasePremiumCurrencyFromHOS passes true.
        saveGame.IncreasePremiumCurrency(increase, false);
    }

    public static void DecreasePremiumCurrency(int decrease)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.DecreasePremiumCurrency(decrease);
    }

    public static void BuyEnergy(int increase)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.BuyEnergy(increase);
    }

    /// <summary>
    /// Returns whatever SaveGame reports for the time-based increase.
    /// </summary>
    public static bool IncreaseEnergyTimeBased(int increase, DateTime increaseTime)
    {
        SaveGame saveGame = GetSaveGame();
        return saveGame.IncreaseEnergyTimeBased(increase, increaseTime);
    }

    public static void DecreaseEnergy(int decrease)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.DecreaseEnergy(decrease);
    }

    public static void DecreaseClues(int decrease)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.DecreaseClues(decrease);
    }

    /// <summary>
    /// The clue amount is a float here, unlike the integer decrease, and is passed with true as the
    /// second argument.
    /// </summary>
    public static void IncreaseCluesFromHOS(float clueIncrease)
    {
        SaveGame saveGame = GetSaveGame();
        saveGame.IncreaseClues(clueIncrease, true);
    }

    public static void IncreasePremiumCurrencyFromHOS(int premiumCurrencyIncrease)
    {
        // A zero amount returns early without touching the save data. Negative values are passed
        // through.
        if(premiumCurrencyIncrease == 0)
        {
            return;
        }
        SaveGame saveGame = GetSaveGame();
        saveGame.IncreasePremiumCurrency(premiumCurrencyIncrease, true);
    }
    #endregion
}
