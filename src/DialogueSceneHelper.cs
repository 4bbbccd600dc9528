/*
 * Answers dialogue-scene questions from two singletons: the save game, which holds the last played
 * scene index, a clue counter and an in-progress flag, and the setting data, which holds the
 * trigger condition for each scene. The trigger checks all look up the condition for the scene
 * after the last one played (index + 1) and compare it against the clue count or a location name.
 * The replay methods map a three-letter country code and a SceneReplayButton scene identifier to
 * availability, a localised display name, a level name and a camera target. The name and level
 * lookups check availability first, so they only produce real values for unlocked scenes.
 */
using System;
using System.Linq;
using Belviro.Core;
using Belviro.Localisation;

/// <summary>
/// Holds no state of its own: every query reads the singletons at call time, so results follow the
/// save data as it is at that moment.
/// </summary>
public static class DialogueSceneHelper
{
	/// <summary>
	/// Looked up on each call instead of stored in a field, so no reference is kept between
	/// queries.
	/// </summary>
	private static HSecrets.SettingData GetSettingData()
	{
		return SingletonManager.Get<HSecrets.SettingData>();
	}

	private static HSecrets.SaveGame GetSaveGame()
	{
		// The save data is reached through its behaviour's Data property; most methods only read
		// it, but the clue-unlock check below also changes it.
		HSecrets.SaveGameBehaviour saveGameBehaviour = SingletonManager.Get<HSecrets.SaveGameBehaviour>();
		return saveGameBehaviour.Data;
	}

	/// <summary>
	/// Returns true when the upcoming scene is triggered by clues and enough have been earned since
	/// the last scene. Example: with last index 4, condition 5 is read; if its
	/// PlayWhenCluePiecesAreReceived is 3, a counter of 3 or more returns true and 2 returns false.
	/// </summary>
	public static bool ShouldStartNextDialogueSceneAfterEarningClues()
	{
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;

		// Adding 1 selects the scene still to come, not the one already played; a null condition
		// returns false before any field is read.
		HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex + 1);

		if (dialogueSceneConditionData == null)
			return false;

		// A threshold of 0 marks a scene that is not clue-triggered; without this check, any count
		// of 0 or more would meet the >= test below and start the scene at once.
		if (dialogueSceneConditionData.PlayWhenCluePiecesAreReceived == 0)
			return false;

		int cluesEarntSinceLastDialogueScenePlayed = GetSaveGame().CluesEarntSinceLastDialogueScenePlayed;

		// The test is >=, not ==, so earning several clues at once that pass the threshold still
		// starts the scene.
		if (cluesEarntSinceLastDialogueScenePlayed >= dialogueSceneConditionData.PlayWhenCluePiecesAreReceived)
			return true;

		return false;
	}

	/// <summary>
	/// Returns true only when the upcoming scene is flagged to play on full unlock and its
	/// LocationName equals the argument. String == is an exact, case-sensitive comparison, so
	/// "Bank" and "bank" do not match.
	/// </summary>
	public static bool ShouldStartNextDialogueSceneAfterFullyUnlockingLocation(string locationName)
	{
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;

		HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex + 1);

		if (dialogueSceneConditionData == null)
			return false;

		if (dialogueSceneConditionData.PlayWhenLocationIsFullyUnlocked && dialogueSceneConditionData.LocationName == locationName)
			return true;

		return false;
	}

	/// <summary>
	/// Shared test for the public overload below, used on both its normal path and its adjusted
	/// path. A null condition gives false, and a matching name is not enough unless
	/// PlayWhenLocationIsUnlockedWithClues is also set.
	/// </summary>
	private static bool ShouldStartNextDialogueSceneAfterUnlockingLocationWithClues(HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData, string locationName)
	{
		if (dialogueSceneConditionData == null)
			return false;

		if (dialogueSceneConditionData.PlayWhenLocationIsUnlockedWithClues && dialogueSceneConditionData.LocationName == locationName)
			return true;

		return false;
	}

	/// <summary>
	/// Takes the location from LocationHelper instead of a parameter, then checks it against the
	/// upcoming scene's clue-unlock condition.
	/// </summary>
	public static bool ShouldStartNextDialogueSceneAfterUnlockingLocationWithClues()
	{
		// Read once, so both return paths compare against the same location name.
		string CurrentLocationName = LocationHelper.GetCurrentLocationName();

		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;

		// This condition is the one the normal path at the end tests; the index 2 branch below
		// replaces it before testing.
		HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex + 1);
		
		// Backwards compatibility fix-up!
		// If the player has been playing a version of the game between the build where we finally used the option to skip
		// scenes as designed and the build where scenes were turned off entirely, then we may have erroneously skipped a
		// scene, so will need to fix that up here. The erroneous skip would have happened at the standard location
		// unlock dialogue scene (unlock Bank, unlock garden etc. in the old full-length games), so that's what we check
		// for
		if (lastPlayedDialogueSceneIndex == 2)
		{
			// Writes to the save data, so this query has a side effect. The index is reread
			// afterwards instead of being computed locally, so the lookup below uses whatever
			// value the save now holds.
			GetSaveGame().ForceIncrementLastDialogueScenePlayedIndex();

			// Update the dialogueSceneConditionData according to our new last played dialogue scene index
			lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
			// If the stored index went from 2 to 3, this now fetches the condition for scene 4,
			// not scene 3.
			dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex + 1);

			bool shouldStartNextDialogueScene = ShouldStartNextDialogueSceneAfterUnlockingLocationWithClues(dialogueSceneConditionData, CurrentLocationName);

			// The assert only reports the failure; the computed result is still returned, so a
			// false here means no scene is started.
			DebugUtils.Assert(shouldStartNextDialogueScene, "Attempting to fix up for skipped dialogue scene but something has gone horribly wrong!");

			return shouldStartNextDialogueScene;
		}

		// Every index other than 2 comes here, and the save data is not touched.
		return ShouldStartNextDialogueSceneAfterUnlockingLocationWithClues(dialogueSceneConditionData, CurrentLocationName);
	}

	/// <summary>
	/// Reads the saved in-progress flag directly, so it reflects the state at the last write to the
	/// save data.
	/// </summary>
	public static bool WasPlayingDialogueSceneButItDidntFinish()
	{
		return GetSaveGame().IsPlayingDialogueScene;
	}

	public static bool WasPlayingLocationUnlockDialogueScene()
	{
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;

		// Same +1 lookup as the trigger checks, so this describes the scene that comes after the
		// last one completed.
		HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex + 1);

		// Sigh. We count the quest replacement for the bank entrance as a 'location unlock' dialogue scene
		// but we don't want to know about it if we're trying to decide which portrait to play...

		if (dialogueSceneConditionData.LocationName.Contains("entrance"))
			return false;

		// Reached only when LocationName does not contain the lowercase substring "entrance";
		// Contains is case-sensitive, so a name with "Entrance" capitalised still reaches this
		// line. A scene that plays only on clue unlock returns false here.
		return dialogueSceneConditionData.PlayWhenLocationIsFullyUnlocked;
	}

	public static string GetDialogueSceneLocationName()
	{
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;

		// Uses the same index + 1 lookup, so the name is that of the upcoming scene's location.
		HSecrets.SettingData.DialogueSceneConditionData dialogueSceneConditionData = GetSettingData().GetDialogueSceneConditionData(lastPlayedDialogueSceneIndex+1);
		return dialogueSceneConditionData.LocationName;
	}

	/// <summary>
	/// A country opens at the same index as its own Intro in the per-scene methods below. Example:
	/// with last index 13, FRA (&gt;= 6) is true and SPA (&gt;= 14) is false. Codes are matched
	/// exactly and case-sensitively, and any other code gives false.
	/// </summary>
	public static bool IsSceneReplayAvailableForCountry( string countryIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		// Read after the tutorial check, so an unfinished tutorial returns false without touching
		// the save data.
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( countryIdentifier )
		{
		case "ENG" :
			return true; // England is always available
		case "FRA" :
			return lastPlayedDialogueSceneIndex >= 6;
		case "SPA" :
			return lastPlayedDialogueSceneIndex >= 14;
		case "MOR" :
			return lastPlayedDialogueSceneIndex >= 22;
		case "EGY" :
			return lastPlayedDialogueSceneIndex >= 30;
		case "ITA" :
			return lastPlayedDialogueSceneIndex >= 38;
		default :
			return false;
		}
	}
	
	/// <summary>
	/// Sends the request to the method for that country. An unknown code returns false, and the
	/// name and level methods below treat that as a locked scene.
	/// </summary>
	public static bool IsReplayAvailableForScene( string countryIdentifier, SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		switch( countryIdentifier )
		{
		case "ENG" :
			return IsReplayAvailableForScene_ENG(sceneIdentifier);
		case "FRA" :
			return IsReplayAvailableForScene_FRA(sceneIdentifier);
		case "SPA" :
			return IsReplayAvailableForScene_SPA(sceneIdentifier);
		case "MOR" :
			return IsReplayAvailableForScene_MOR(sceneIdentifier);
		case "EGY" :
			return IsReplayAvailableForScene_EGY(sceneIdentifier);
		case "ITA" :
			return IsReplayAvailableForScene_ITA(sceneIdentifier);
		default :
			return false;
		}
	}

	/// <summary>
	/// Intro and Scene01 return true without using the index. Example: with index 2, Intro through
	/// Scene04 are open and Scene05 needs 3. Any identifier outside the eight cases reaches the
	/// final false.
	/// </summary>
	private static bool IsReplayAvailableForScene_ENG( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		// The tutorial check repeats the one in the caller, so this method gives the same result
		// if it is ever called on its own.
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			return true; // The first scene for the first country is always available
		case SceneReplayButton.SceneIdentifier.Scene01:
			return true; // Bank is the first location for the first country so always available
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 0;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 1;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 2;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 3;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 4;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 5;
		}

		return false;
	}
	
	/// <summary>
	/// Thresholds run 6 to 13, one per scene from Intro to Outro, starting just after ENG's Outro
	/// threshold of 5.
	/// </summary>
	private static bool IsReplayAvailableForScene_FRA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			// Equals the FRA threshold in IsSceneReplayAvailableForCountry, so the country and its
			// Intro open together.
			return lastPlayedDialogueSceneIndex >= 6;
		case SceneReplayButton.SceneIdentifier.Scene01:
			return lastPlayedDialogueSceneIndex >= 7; // Chateau is the first location for France
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 8;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 9;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 10;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 11;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 12;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 13;
		}
		
		return false;
	}
	
	/// <summary>
	/// Thresholds run 14 to 21, continuing straight on from FRA's Outro at 13.
	/// </summary>
	private static bool IsReplayAvailableForScene_SPA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			return lastPlayedDialogueSceneIndex >= 14;
		case SceneReplayButton.SceneIdentifier.Scene01:
			return lastPlayedDialogueSceneIndex >= 15;
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 16;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 17;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 18;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 19;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 20;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 21;
		}
		
		return false;
	}

	/// <summary>
	/// Thresholds run 22 to 29; each country's base is 8 above the previous one, matching its eight
	/// scene identifiers.
	/// </summary>
	private static bool IsReplayAvailableForScene_MOR( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			return lastPlayedDialogueSceneIndex >= 22;
		case SceneReplayButton.SceneIdentifier.Scene01:
			return lastPlayedDialogueSceneIndex >= 23;
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 24;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 25;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 26;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 27;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 28;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 29;
		}
		
		return false;
	}

	/// <summary>
	/// Thresholds run 30 to 37, continuing from MOR's Outro at 29.
	/// </summary>
	private static bool IsReplayAvailableForScene_EGY( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			return lastPlayedDialogueSceneIndex >= 30;
		case SceneReplayButton.SceneIdentifier.Scene01:
			return lastPlayedDialogueSceneIndex >= 31;
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 32;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 33;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 34;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 35;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 36;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 37;
		}
		
		return false;
	}

	/// <summary>
	/// Thresholds run 38 to 45, the highest index any replay check asks for.
	/// </summary>
	private static bool IsReplayAvailableForScene_ITA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !TutorialHelper.IsTutorialFinished() )
			return false;
		
		int lastPlayedDialogueSceneIndex = GetSaveGame().LastDialogueScenePlayedIndex;
		
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro:
			return lastPlayedDialogueSceneIndex >= 38;
		case SceneReplayButton.SceneIdentifier.Scene01:
			return lastPlayedDialogueSceneIndex >= 39;
		case SceneReplayButton.SceneIdentifier.Scene02:
			return lastPlayedDialogueSceneIndex >= 40;
		case SceneReplayButton.SceneIdentifier.Scene03:
			return lastPlayedDialogueSceneIndex >= 41;
		case SceneReplayButton.SceneIdentifier.Scene04:
			return lastPlayedDialogueSceneIndex >= 42;
		case SceneReplayButton.SceneIdentifier.Scene05:
			return lastPlayedDialogueSceneIndex >= 43;
		case SceneReplayButton.SceneIdentifier.Scene06:
			return lastPlayedDialogueSceneIndex >= 44;
		case SceneReplayButton.SceneIdentifier.Outro:
			return lastPlayedDialogueSceneIndex >= 45;
		}
		
		return false;
	}
	
	/// <summary>
	/// Locked scenes and unknown country codes both show the "???" placeholder, so a locked
	/// button's name does not reveal the scene.
	/// </summary>
	public static string GetReplaySceneName( string countryIdentifier, SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		// This also applies the tutorial check, so every scene name is "???" until the tutorial is
		// finished.
		if( !IsReplayAvailableForScene(countryIdentifier, sceneIdentifier) )
			return "???";
		
		switch( countryIdentifier )
		{
		case "ENG" :
			return GetReplaySceneName_ENG(sceneIdentifier);
		case "FRA" :
			return GetReplaySceneName_FRA(sceneIdentifier);
		case "SPA" :
			return GetReplaySceneName_SPA(sceneIdentifier);
		case "MOR" :
			return GetReplaySceneName_MOR(sceneIdentifier);
		case "EGY" :
			return GetReplaySceneName_EGY(sceneIdentifier);
		case "ITA" :
			return GetReplaySceneName_ITA(sceneIdentifier);
		}

		return "???";
	}

	/// <summary>
	/// Looks the key up through the localisation singleton on every call.
	/// </summary>
	private static string GetLocalisedText(string textKey)
	{
		LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
		return localisationBehaviour.GetText(textKey);
	}

	/// <summary>
	/// Builds a "location plus scene number" label. The location key is localised first, then
	/// passed with the number as the two format arguments, in that order. Example:
	/// ("REPLAYSTORY_CountryScenes_LocationChateau", 2) passes the localised chateau name and 2 to
	/// the LocationScene pattern.
	/// </summary>
	private static string GetLocationSceneName(string locationKey, int sceneNumber)
	{
		string location = GetLocalisedText(locationKey);

		LocalisationBehaviour localisationBehaviour = SingletonManager.Get<LocalisationBehaviour>();
		// The argument order must match the placeholders in the localised LocationScene pattern.
		string locationScene = localisationBehaviour.GetFormattedText("REPLAYSTORY_CountryScenes_LocationScene", location, sceneNumber);
		return locationScene;
	}
	
	/// <summary>
	/// ENG has two locations with three scenes each; the scene number starts again at 1 for the
	/// second location.
	/// </summary>
	private static string GetReplaySceneName_ENG( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			// Intro and Outro use the same keys for every country, so their labels carry no
			// location.
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationBankVault", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationBankVault", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationBankVault", 3);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationTowerOfLondon", 1);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationTowerOfLondon", 2);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationTowerOfLondon", 3);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}

		return "???";
	}
	
	/// <summary>
	/// FRA, like the later countries, has three locations with two scenes each, numbered 1 and 2
	/// within each location.
	/// </summary>
	private static string GetReplaySceneName_FRA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationChateau", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationChateau", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationCookerySchool", 1);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationCookerySchool", 2);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationVineyard", 1);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationVineyard", 2);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}
		
		return "???";
	}
	
	/// <summary>
	/// Same three-by-two layout; Scene05 and Scene06 use the beach key.
	/// </summary>
	private static string GetReplaySceneName_SPA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationGarden", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationGarden", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationButterflyHouse", 1);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationButterflyHouse", 2);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationBeach", 1);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationBeach", 2);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}
		
		return "???";
	}

	/// <summary>
	/// Same layout as FRA: market, oasis, then hotel.
	/// </summary>
	private static string GetReplaySceneName_MOR( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationMarket", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationMarket", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationOasis", 1);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationOasis", 2);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationHotel", 1);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationHotel", 2);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}
		
		return "???";
	}
	
	/// <summary>
	/// Same layout: tent, Nile boat, then museum.
	/// </summary>
	private static string GetReplaySceneName_EGY( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationTent", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationTent", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationNileBoat", 1);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationNileBoat", 2);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationMuseum", 1);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationMuseum", 2);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}
		
		return "???";
	}
	
	/// <summary>
	/// Same layout: artist studio, city of Venice, then gelato cafe.
	/// </summary>
	private static string GetReplaySceneName_ITA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Intro");
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationArtistStudio", 1);
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationArtistStudio", 2);
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationCityVenice", 1);
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationCityVenice", 2);
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationGelatoCafe", 1);
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return GetLocationSceneName("REPLAYSTORY_CountryScenes_LocationGelatoCafe", 2);
		case SceneReplayButton.SceneIdentifier.Outro :
			return GetLocalisedText("REPLAYSTORY_CountryScenes_Outro");
		}
		
		return "???";
	}
	
	/// <summary>
	/// Callers are expected to check availability first. Here a locked scene triggers the assert
	/// and then returns the "???" placeholder instead of a level name.
	/// </summary>
	public static string GetLevelToLoadName( string countryIdentifier, SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		if( !IsReplayAvailableForScene(countryIdentifier, sceneIdentifier) )
		{
			DebugUtils.Assert( false, "Shouldn't be asking for the level to load name for a scene which isn't available!" );
			return "???";
		}

		// This check runs first, so an unknown country code already returns at the availability
		// check above.
		switch( countryIdentifier )
		{
		case "ENG" :
			return GetLevelToLoadName_ENG(sceneIdentifier);
		case "FRA" :
			return GetLevelToLoadName_FRA(sceneIdentifier);
		case "SPA" :
			return GetLevelToLoadName_SPA(sceneIdentifier);
		case "MOR" :
			return GetLevelToLoadName_MOR(sceneIdentifier);
		case "EGY" :
			return GetLevelToLoadName_EGY(sceneIdentifier);
		case "ITA" :
			return GetLevelToLoadName_ITA(sceneIdentifier);
		}

		DebugUtils.Assert( false, "Didn't know which level to load for the country identifier passed!" );
		return "???";
	}
	
	/// <summary>
	/// Each case returns a literal level identifier; renaming a level means editing its string
	/// here.
	/// </summary>
	private static string GetLevelToLoadName_ENG( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			// ENG's Intro maps to a level with a _Replay suffix, while the other countries return
			// their plain Intro level name.
			return "ENG_Intro_Replay";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "ENG_BankVault_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "ENG_BankVault_SC03";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "ENG_BankVault_SC04";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "ENG_TowerLondon_SC01";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "ENG_TowerLondon_SC02";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "ENG_TowerLondon_SC03";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "ENG_Outro";
		}
		
		// An identifier outside the eight cases triggers the assert and returns the "???"
		// placeholder.
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Level names follow the pattern country_location_SCnn, with nn counting within each location.
	/// </summary>
	private static string GetLevelToLoadName_FRA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return "FRA_Intro";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "FRA_Chateau_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "FRA_Chateau_SC02";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "FRA_CookerySchool_SC01";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "FRA_CookerySchool_SC02";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "FRA_Vineyard_SC01";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "FRA_Vineyard_SC02";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "FRA_Outro";
		}
		
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Scene05 and Scene06 return Seaside levels, while their display labels use the beach key.
	/// </summary>
	private static string GetLevelToLoadName_SPA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return "SPA_Intro";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "SPA_Garden_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "SPA_Garden_SC02";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "SPA_ButterflyHouse_SC01";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "SPA_ButterflyHouse_SC02";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "SPA_Seaside_SC01";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "SPA_Seaside_SC02";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "SPA_Outro";
		}
		
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Same pattern as FRA, with one level string per identifier.
	/// </summary>
	private static string GetLevelToLoadName_MOR( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return "MOR_Intro";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "MOR_Market_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "MOR_Market_SC02";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "MOR_Oasis_SC01";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "MOR_Oasis_SC02";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "MOR_Hotel_SC01";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "MOR_Hotel_SC02";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "MOR_Outro";
		}
		
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Same pattern; the location parts match the display keys above.
	/// </summary>
	private static string GetLevelToLoadName_EGY( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return "EGY_Intro";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "EGY_Tent_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "EGY_Tent_SC02";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "EGY_NileBoat_SC01";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "EGY_NileBoat_SC02";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "EGY_Museum_SC01";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "EGY_Museum_SC02";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "EGY_Outro";
		}
		
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Same pattern; CityVenice and GelatoCafe match the display key suffixes.
	/// </summary>
	private static string GetLevelToLoadName_ITA( SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			return "ITA_Intro";
		case SceneReplayButton.SceneIdentifier.Scene01 :
			return "ITA_ArtistStudio_SC01";
		case SceneReplayButton.SceneIdentifier.Scene02 :
			return "ITA_ArtistStudio_SC02";
		case SceneReplayButton.SceneIdentifier.Scene03 :
			return "ITA_CityVenice_SC01";
		case SceneReplayButton.SceneIdentifier.Scene04 :
			return "ITA_CityVenice_SC02";
		case SceneReplayButton.SceneIdentifier.Scene05 :
			return "ITA_GelatoCafe_SC01";
		case SceneReplayButton.SceneIdentifier.Scene06 :
			return "ITA_GelatoCafe_SC02";
		case SceneReplayButton.SceneIdentifier.Outro :
			return "ITA_Outro";
		}
		
		DebugUtils.Assert( false, "Didn't know which level to load for the scene identifier passed!" );
		return "???";
	}

	/// <summary>
	/// Returns a border marker for the camera: an Intro gets the previous country's border, and
	/// ENG, the first country, gets an empty string. An Outro gets the country's own border, except
	/// SPA, which returns empty. Scene01 to Scene06 always get an empty string. Unlike the name and
	/// level methods, this one does not check availability.
	/// </summary>
	public static string LocationToMoveCameraTo( string countryIdentifier, SceneReplayButton.SceneIdentifier sceneIdentifier )
	{
		switch( sceneIdentifier )
		{
		case SceneReplayButton.SceneIdentifier.Intro :
			switch( countryIdentifier )
			{
			case "ENG" :
				return String.Empty;
			case "FRA" :
				return "ENG_border";
			case "SPA" :
				return "FRA_border";
			case "MOR" :
				return "SPA_border";
			case "EGY" :
				return "MOR_border";
			case "ITA" :
				return "EGY_border";
			}
			// An unknown country code breaks out here and falls through to the empty-string return
			// at the end.
			break;
			
		case SceneReplayButton.SceneIdentifier.Outro :
			switch( countryIdentifier )
			{
			case "SPA" :
				return String.Empty;
			case "ENG" :
				return "ENG_border";
			case "FRA" :
				return "FRA_border";
			case "MOR" :
				return "MOR_border";
			case "EGY" :
				return "EGY_border";
			case "ITA" :
				return "ITA_border";
			}
			// The same fall-through applies to Outro with an unknown code.
			break;
		}

		// Also reached for every identifier other than Intro and Outro.
		return String.Empty;
	}
}
