/*
 * Computes how much track-building time a location has left. It takes the server UTC time, the
 * build start time stored in the location's status and the build duration from its unlock data.
 * From that it derives a remaining ratio, the premium currency needed to finish early and an
 * hh:mm:ss countdown string. Every public method recomputes from the current server time.
 */
using System;
using UnityEngine;
using HSecrets;
using Belviro;

public static class TrackBuildingHelper
{
    private static float GetTotalTrackBuildingTime(String locationName)
    {
        float trackBuildingTime = LocationHelper.GetLocationUnlockData(locationName).TrackBuildTimeInSeconds;
        return trackBuildingTime;
    }

    private static float GetTrackBuildingSecondsLeftFloat(String locationName)
    {
        SaveGame.LocationStatus locationStatus = LocationHelper.GetLocationStatus(locationName);
        DateTime inGameTime = SetupNetworking.ServerTimeUtcNow;

        // A start time later than server time is overwritten with now. This changes the saved
        // status and makes the full duration remain.
        if (inGameTime < locationStatus.TrackBuildingStartParsedTime)
        {
            locationStatus.TrackBuildingStartParsedTime = inGameTime;
        }

        TimeSpan timeSoFar = inGameTime - locationStatus.TrackBuildingStartParsedTime;
        float timeSoFarInSeconds = (float)timeSoFar.TotalSeconds;
        float timeLeftInSeconds = GetTotalTrackBuildingTime(locationName) - timeSoFarInSeconds;
        
        // Clamps to zero once the build duration has passed, so finished builds report 0 rather
        // than a negative value.
        if(timeLeftInSeconds < 0)
        {
            timeLeftInSeconds = 0;
        }

        return timeLeftInSeconds;
    }

    public static int GetTrackBuildingSecondsLeftInt(String locationName)
    {
        float trackBuildingSecondsLeftFloat = GetTrackBuildingSecondsLeftFloat(locationName);
        // Rounds up, so 0.2 s left still shows as 1 second.
        return Mathf.CeilToInt(trackBuildingSecondsLeftFloat);
    }

    public static float GetTrackBuildingRatio(String locationName)
    {
        float trackBuildingTimeLeftInSeconds = GetTrackBuildingSecondsLeftFloat(locationName);
        // Goes from 1 at the start of the build to 0 when it is done.
        return trackBuildingTimeLeftInSeconds / GetTotalTrackBuildingTime(locationName);
    }

    public static int GetPGCNeededToCompleteTrackBuilding()
    {
        float trackBuildingTimeLeftRatio = GetTrackBuildingRatio(LocationHelper.GetCurrentLocationName());
        // Scales the full finish cost by the remaining ratio. For example, a cost of 30 with a
        // ratio of 0.25 gives 7.5, which rounds up to 8.
        float premiumCurrencyNeeded = (LocationHelper.GetCurrentLocationUnlockData().PremiumCurrencyNeededToCompleteTrackBuilding * trackBuildingTimeLeftRatio);
        int premiumCurrencyNeededInt = Mathf.CeilToInt(premiumCurrencyNeeded);
        // A ratio of 0 gives 0, which is raised to 1, so finishing always costs at least one.
        if (premiumCurrencyNeededInt == 0)
        {
            premiumCurrencyNeededInt = 1; // Minimum of 1
        }
        
        return premiumCurrencyNeededInt;
    }

    public static String GetTrackBuildingTimeString()
    {
        return GetTrackBuildingTimeString(LocationHelper.GetCurrentLocationName());
    }

    public static String GetTrackBuildingTimeString(String locationName)
    {
        int secondsLeft = GetTrackBuildingSecondsLeftInt(locationName);
        return StringHelper.GetTimeStringFromSeconds(secondsLeft);
    }
}
