/*
 * Answers questions about the border point challenge sequence for the last unlocked location,
 * reading progress counters and a start time from the save game and challenge definitions from the
 * setting data, both fetched through SingletonManager on every call. The save's challenge count is
 * -1 until InitialiseBorderPointChallengesTask copies in the number of configured challenges. The
 * completed counter also serves as the index of the current challenge. A cooldown between
 * challenges is measured against server time and a local notification is kept in step with it,
 * while text getters wrap these values for the UI through localisation lookups and friend getters
 * read the friend ids stored for the border's country.
 */
using HSecrets;
using HSecrets.Notifications;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Network;
using Belviro.Network.Analytics;
using Belviro.Social;
using Belviro.Social.Data;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class BorderPointHelper
{
	#region Helper Methods

	static SettingData GetSettingData() { return SingletonManager.Get<SettingData>(); }
	static SaveGame GetSaveGame() { return SingletonManager.Get<SaveGameBehaviour>().Data; }

	#endregion

	#region Boarder Point

	/// <summary>
	/// True only while a sequence of two or more challenges is initialised and its cooldown has not
	/// run out; an uninitialised task, or a count of 0 or 1, never waits.
	/// </summary>
	public static bool IsBorderPointChallengeWaitingForTimer()
	{
		if (!HasBorderPointChallengesTaskBeenInitialised())
			return false;

		if (GetTotalNumberOfBorderPointChallenges() == 1)
			return false;

		if (GetTotalNumberOfBorderPointChallenges() == 0)
			return false;

		return GetBorderPointChallengeTimeLeftInt() > 0;
	}

	static float GetBorderPointChallengeWaitTimeInSeconds() { return GetSettingData().BorderPointChallengeWaitTimeInSeconds; }

	/// <summary>
	/// Passes a zero delay to the notification manager's border point scheduling method; it runs
	/// ahead of each reschedule and when the debug skip zeroes the wait.
	/// </summary>
	public static void RemoveBorderPointChallengeNotification()
	{
		GameNotificationManager gameNotificationManager = SingletonManager.Get<GameNotificationManager>();
		gameNotificationManager.ScheduleBorderPointChallengeNotification(TimeSpan.FromSeconds(0));
	}

	/// <summary>
	/// Makes the zero-delay request first, then, unless every challenge is done, schedules a
	/// reminder one full configured wait from now, not shortened by time already elapsed. An
	/// uninitialised task counts as not completed, so it still gets a reminder, and passing null
	/// skips the telemetry in the completion check.
	/// </summary>
	public static void ScheduleBorderPointChallengeNotification()
	{
		RemoveBorderPointChallengeNotification();

		if (!HasBorderPointChallengesTaskBeenCompleted(null)) {
			GameNotificationManager gameNotificationManager = SingletonManager.Get<GameNotificationManager>();
			gameNotificationManager.ScheduleBorderPointChallengeNotification(TimeSpan.FromSeconds(GetBorderPointChallengeWaitTimeInSeconds()));
		}
	}

	/// <summary>
	/// Returns the seconds left in the cooldown, clamped at 0. Example: a wait of 3600 with the
	/// stored time 1000.4 seconds before server now gives 2599.6.
	/// </summary>
	static float GetBorderPointChallengeTimeLeftFloat()
	{
		DateTime pauseTimeUTC = GetSaveGame().BorderPointChallengeParsedTimeUTC;
		DateTime currentTimeUTC = SetupNetworking.ServerTimeUtcNow;
		// If server time is earlier than the stored time, the stored time is pulled back to now
		// and the reminder is rescheduled, so the wait restarts at its full length instead of
		// exceeding it.
		if (currentTimeUTC < pauseTimeUTC) {
			GetSaveGame().BorderPointChallengeParsedTimeUTC = currentTimeUTC;
			pauseTimeUTC = GetSaveGame().BorderPointChallengeParsedTimeUTC;

			ScheduleBorderPointChallengeNotification();
		}

		TimeSpan timeSpan = (currentTimeUTC - pauseTimeUTC);
		float timeSinceStoppedInSeconds = (float)timeSpan.TotalSeconds;
		float timeNeededInSeconds = GetBorderPointChallengeWaitTimeInSeconds();
		float newTime = (timeNeededInSeconds - timeSinceStoppedInSeconds);

		if (newTime < 0) {
			newTime = 0;
		}

		GameState gameState = SingletonManager.Get<GameState>();
		// The debug flag forces zero time left once and is cleared here, so only the next read of
		// the timer, whoever makes it, sees the skip.
		if (gameState.DEBUG_SkipNextBorderChallengeWait) {
			gameState.DEBUG_SkipNextBorderChallengeWait = false;
			newTime = 0;

			RemoveBorderPointChallengeNotification();
		}

		return newTime;
	}

	/// <summary>
	/// Rounds up, so 2599.6 seconds shows as 2600 and any fraction above 0 keeps the timer waiting.
	/// </summary>
	public static int GetBorderPointChallengeTimeLeftInt() { return Mathf.CeilToInt(GetBorderPointChallengeTimeLeftFloat()); }

	public static bool IsOnFirstBorderPointChallenge()
	{
		DebugUtils.Assert(HasBorderPointChallengesTaskBeenInitialised(), "Was expecting the border point challenges to have been initialised!");
		return GetNumberOfCompletedBorderPointChallenges() == 0;
	}

	public static int GetTotalNumberOfBorderPointChallenges() { return GetSaveGame().BorderPointChallengeCount; }
	
	// Number of challenges completed up to and including the currently active challenge (if applicable).
	public static int GetNumberOfCompletedBorderPointChallenges() { return GetSaveGame().BorderPointChallengesCompleted; }
	
	/// <summary>
	/// A count of -1 in the save marks the sequence as not yet set up.
	/// </summary>
	public static bool HasBorderPointChallengesTaskBeenInitialised() { return (GetSaveGame().BorderPointChallengeCount != -1); }

	/// <summary>
	/// Sizes the save counters from the challenge list of the task for the last unlocked location.
	/// </summary>
	public static void InitialiseBorderPointChallengesTask()
	{
		GetSaveGame().InitialiseBorderPointChallengesTask(GetCurrentBorderPointTaskData().BorderPointChallenges.Count);
	}

	/// <summary>
	/// Complete when the completed counter equals the total; optional telemetry records both counts
	/// in invariant culture before the comparison.
	/// </summary>
	public static bool HasBorderPointChallengesTaskBeenCompleted(TelemetryParams telemeteryParameters)
	{
		if (!HasBorderPointChallengesTaskBeenInitialised())
			return false;

		if (telemeteryParameters != null) {
			telemeteryParameters.Add("BorderPointChallenges.TotalCount", GetTotalNumberOfBorderPointChallenges().ToString(CultureInfo.InvariantCulture));
			telemeteryParameters.Add("BorderPointChallenges.CompletedCount", GetNumberOfCompletedBorderPointChallenges().ToString(CultureInfo.InvariantCulture));
		}

		return GetNumberOfCompletedBorderPointChallenges() == GetTotalNumberOfBorderPointChallenges();
	}

	//Border Point Data
	public static SettingData.BorderPointTaskData GetCurrentBorderPointTaskData() { return GetSettingData().FindBorderPointTaskData(GetSaveGame().GetLastUnlockedLocationName()); }

	//Border Point Challenge
	public static SettingData.BorderPointChallengeData GetCurrentBorderPointChallengeData()
	{
		// The completed count is the index of the current challenge, so after 2 completions the
		// third entry, index 2, is returned.
		int challengeIndex = GetSaveGame().BorderPointChallengesCompleted;

		DebugUtils.Assert(challengeIndex < GetSaveGame().BorderPointChallengeCount, "Trying to get out of range border point challenge data");

		return GetCurrentBorderPointTaskData().BorderPointChallenges[challengeIndex];
	}

	/// <summary>
	/// When challengeWasPassed is true the index steps back one, returning the challenge before the
	/// one the counter points at.
	/// </summary>
	static SettingData.BorderPointChallengeData GetCurrentBorderPointChallengeData(bool challengeWasPassed)
	{
		int challengeIndex = GetSaveGame().BorderPointChallengesCompleted;
		if (challengeWasPassed)
			--challengeIndex;

		DebugUtils.Assert(challengeIndex < GetSaveGame().BorderPointChallengeCount, "Trying to get out of range border point challenge data");

		return GetCurrentBorderPointTaskData().BorderPointChallenges[challengeIndex];
	}

	/// <summary>
	/// Telemetry callers choose between the current and previous challenge with challengeWasPassed;
	/// all other callers get the current one.
	/// </summary>
	public static int GetBorderPointChallengeTimeLimit(bool isTelemetryCall, bool challengeWasPassed)
	{
		if (isTelemetryCall)
			return GetCurrentBorderPointChallengeData(challengeWasPassed).ChallengeTimeLimit;
		
		return GetCurrentBorderPointChallengeData().ChallengeTimeLimit;
	}

	/// <summary>
	/// The current challenge's location name keys the energy cost, level name and display name
	/// lookups through LocationHelper.
	/// </summary>
	public static string GetBorderPointChallengeLocationName() { return GetCurrentBorderPointChallengeData().LocationName; }

	public static int GetEnergyCostForBorderPointChallenge() { return LocationHelper.GetEnergyCostForLocation(GetBorderPointChallengeLocationName()); }

	public static string GetBorderPointChallengeLevelToLoadName() { return LocationHelper.GetLevelToLoadName(GetBorderPointChallengeLocationName()); }

	public static string GetBorderPointChallengeLocationDisplayName() { return LocationHelper.GetLocationDisplayName(GetBorderPointChallengeLocationName()); }

	static string GetLocalisedText(string textKey)
	{
		LocalisationBehaviour localisationData = SingletonManager.Get<LocalisationBehaviour>();
		return localisationData.GetText(textKey);
	}

	/// <summary>
	/// The display name is used as a localisation key and passed through the text lookup.
	/// </summary>
	public static string GetBorderPointChallengeLocationDisplayText()
	{
		string textKey = GetBorderPointChallengeLocationDisplayName();
		return GetLocalisedText(textKey);
	}

	/// <summary>
	/// Maps the current country identifier to the text key of the next country; any identifier
	/// outside the six listed gives an empty string.
	/// </summary>
	public static string GetNextCountryTextKey()
	{
		string countryToTransistionTo = LocationHelper.GetCurrentCountryIdentifier();

		switch (countryToTransistionTo) {
			case "ENG": return "MAP_BorderCountry_France";
			case "FRA": return "MAP_BorderCountry_Spain";
			case "SPA": return "MAP_BorderCountry_Morocco";
			case "MOR": return "MAP_BorderCountry_Egypt";
			case "EGY": return "MAP_BorderCountry_Italy";
			case "ITA": return "MAP_BorderCountry_Brazil";
		}

		return string.Empty;
	}

	/// <summary>
	/// Inserts the localised next-country name into the intro text for an unfinished border.
	/// </summary>
	public static string GetBorderPointChallengeIncompleteIntroText()
	{
		LocalisationBehaviour localisationData = SingletonManager.Get<LocalisationBehaviour>();
		return localisationData.GetFormattedText("GUI_BorderChallenge_IntroIncomplete", GetLocalisedText(GetNextCountryTextKey()));
	}

	public static HOSMediator.GameMode GetBorderPointChallengeGameMode() { return GetCurrentBorderPointChallengeData().GameMode; }

	public static SettingData.RegularChallengeType GetBorderPointChallengeType() { return GetCurrentBorderPointChallengeData().ChallengeType; }
	static int GetBorderPointChallengeTarget() { return GetCurrentBorderPointChallengeData().ChallengeTarget; }
	public static int GetBorderPointChallengeTime() { return GetCurrentBorderPointChallengeData().ChallengeTimeLimit; }
	
	/// <summary>
	/// Builds the description for the current challenge type from its target and time limit. Score
	/// targets are digit-grouped, e.g. 12500 becomes 12,500 in the current culture; an Items target
	/// of exactly 1 uses a singular text; CleanSweep shows only the time; any other type yields an
	/// empty string.
	/// </summary>
	public static string GetBorderPointChallengeText()
	{
		LocalisationBehaviour localisationData = SingletonManager.Get<LocalisationBehaviour>();
		SettingData.RegularChallengeType challengeType = GetBorderPointChallengeType();
		switch (challengeType)
		{
			case SettingData.RegularChallengeType.Score:
				return localisationData.GetFormattedText("GUI_BorderChallenge_DescriptionScore", GetBorderPointChallengeTarget().ToString("#,0"), GetBorderPointChallengeTime());

			case SettingData.RegularChallengeType.Items:
				int amount = GetBorderPointChallengeTarget();
				if (amount == 1)
					return localisationData.GetFormattedText("GUI_BorderChallenge_DescriptionOneItem", GetBorderPointChallengeTime());
				else
					return localisationData.GetFormattedText("GUI_BorderChallenge_DescriptionItems", amount, GetBorderPointChallengeTime());

			case SettingData.RegularChallengeType.Multiplier:
				return localisationData.GetFormattedText("GUI_BorderChallenge_DescriptionMultiplier", GetBorderPointChallengeTarget(), GetBorderPointChallengeTime());

			case SettingData.RegularChallengeType.CleanSweep:
				return localisationData.GetFormattedText("GUI_BorderChallenge_DescriptionCleanSweep", GetBorderPointChallengeTime());
		}

		return string.Empty;
	}

	public static string GetBorderPointChallengeEnergyCostText()
	{
		return GetEnergyCostForBorderPointChallenge().ToString();
	}

	public static string GetBorderPointChallengeTimerText()
	{
		return StringHelper.GetTimeStringFromSeconds(GetBorderPointChallengeTimeLeftInt());
	}

	public static string GetBorderPointSkipAmountText()
	{
		return InGameCurrencyHelper.GetPGCNeededToAutoCompleteBorderPoint().ToString();
	}

	/// <summary>
	/// Counts the friend ids stored for the country of the last unlocked location, including any
	/// empty or repeated ids.
	/// </summary>
	public static int GetNumberOfFriendsHelpingAtBorder()
	{
		string lastUnlockedLocation = GetSaveGame().GetLastUnlockedLocationName();
		string locationCountry = MapMediator.GetCountryForLocation(lastUnlockedLocation);
		List<string> friendsHelpingAtCurrentBorder = GetSaveGame().GetFriendsHelpingAtBorder(locationCountry);

		return friendsHelpingAtCurrentBorder.Count;
	}

	/// <summary>
	/// Returns 0 when no task data is found for the location.
	/// </summary>
	public static int GetNumberOfFriendsNeededAtBorder()
	{
		SettingData.BorderPointTaskData borderPointTaskData = GetCurrentBorderPointTaskData();
		if (borderPointTaskData != null)
			return borderPointTaskData.NumberOfFriendsNeeded;

		return 0;
	}

	/// <summary>
	/// Uses the same country lookup as the helper count; when the needed number is 0, for example
	/// with no task data, the task counts as complete. Telemetry receives the country and the
	/// helper count.
	/// </summary>
	public static bool HasAskFriendsTaskBeenCompleted(TelemetryParams telemeteryParameters)
	{
		string lastUnlockedLocation = GetSaveGame().GetLastUnlockedLocationName();
		string locationCountry = MapMediator.GetCountryForLocation(lastUnlockedLocation);
		List<string> friendsHelpingAtCurrentBorder = GetSaveGame().GetFriendsHelpingAtBorder(locationCountry);

		if (telemeteryParameters != null) {
			telemeteryParameters.Add("CountryName", locationCountry);
			telemeteryParameters.Add("FriendsHelping", friendsHelpingAtCurrentBorder.Count.ToString());
		}

		return (friendsHelpingAtCurrentBorder.Count >= GetNumberOfFriendsNeededAtBorder());
	}

	/// <summary>
	/// Resolves stored friend ids to profiles; if the location has no country it logs and returns
	/// an empty list, empty ids are skipped, and a profile already in the list is not added again.
	/// </summary>
	public static List<UserProfile> GetBorderPointFriends()
	{
		List<UserProfile> friends = new List<UserProfile>();

		SocialManager socialManager = SingletonManager.Get<SocialManager>();

		string lastUnlockedLocation = GetSaveGame().GetLastUnlockedLocationName();
		string locationCountry = MapMediator.GetCountryForLocation(lastUnlockedLocation);
		if (string.IsNullOrEmpty(locationCountry)) {
			Logging.LogError("MapMediator: Failed to get country for location " + lastUnlockedLocation);
			return new List<UserProfile>();
		}

		List<string> friendsHelpingAtCurrentBorder = GetSaveGame().GetFriendsHelpingAtBorder(locationCountry);

		foreach (string id in friendsHelpingAtCurrentBorder)
		{
			if (string.IsNullOrEmpty(id))
				continue;

			// The Guid constructor throws on a string that is not in a GUID format.
			Guid userGuid = new Guid(id);
			UserProfile profile = socialManager.GetUserProfileFor(userGuid);
			if (!friends.Contains(profile))
				friends.Add(profile);
		}

		return friends;
	}

	public static void MarkBorderPointChallengeAsComplete()
	{
		GetSaveGame().MarkBorderPointChallengeAsComplete();
	}

	#endregion
}
