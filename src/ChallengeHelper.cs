/*
 * Reads and updates challenge state for the current location and game. Clue piece challenges come
 * from the current location's upgrade data plus an attempt flag on its save status, and a
 * ChallengeTarget of -1 means the current clue needs no challenge. Friend, character, border point
 * and non-clue challenge states are read from GameState. The attempt flag is set lazily once clue
 * progress nears a whole clue, and a mediator supplies the achieved value when a pass is checked.
 */
using HSecrets;
using HSecrets.Notifications;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.Network.Analytics;
using Belviro.Social;
using Belviro.Social.Data;
using UnityEngine;

public static class ChallengeHelper
{
	#region Challenge Helper

	/// <summary>
	/// Sets the attempt flag when the fractional part of clues earned is 0.99 or more, e.g. 2.995
	/// gives 0.995 and sets it, while 3.0 gives 0 and does not; it then reports whether the flag is
	/// on and no non-clue challenge is under way.
	/// </summary>
	public static bool IsCluePieceChallengePendingAtCurrentLocation()
	{
		if (!CurrentClueRequiresCluePieceChallenge())
			return false;

		if (!IsAttemptingCluePieceChallenge()) {
			float cluesEarnt = LocationHelper.GetCurrentLocationCluesEarnt();

			float expectedClueFraction = (cluesEarnt % 1.0f);
			if (expectedClueFraction >= 0.99f)
				SetCluePieceChallengeFlag();
		}

		return CurrentClueRequiresCluePieceChallenge() && IsAttemptingCluePieceChallenge();
	}

	public static bool CurrentClueRequiresCluePieceChallenge()
	{
		SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
		if (locationUpgradeData.ChallengeTarget == -1)   // No Clue Challenge needed for current clue, this is automatically satisified.
			return false;

		return true;
	}

	/// <summary>
	/// Items, Score and Multiplier pass when the mediator's achieved value reaches the target, e.g.
	/// 1500 against 1500 passes; any other type, such as CleanSweep, returns false, while a clue
	/// needing no challenge counts as passed.
	/// </summary>
	public static bool HasPassedCluePieceChallenge(HOSMediator mediator)
	{
		if (!CurrentClueRequiresCluePieceChallenge())   // No Clue Challenge needed for current clue, this is automatically satisified.
			return true;

		SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
		switch (locationUpgradeData.ChallengeType) 
		{
			case SettingData.RegularChallengeType.Items: 
				int itemCount = mediator.GetCluePieceChallengeGot();
				int itemChallengeTarget = locationUpgradeData.ChallengeTarget;
				Debug.LogError(string.Format("<-- Items Challenge: Found {0}, Needed {1}", itemCount, itemChallengeTarget));
				return (itemCount >= itemChallengeTarget);

			case SettingData.RegularChallengeType.Score:
				int currentScore = mediator.GetCluePieceChallengeGot();
				int targetScore = locationUpgradeData.ChallengeTarget;
				Debug.LogError(string.Format("<-- Score Challenge: Scored {0}, Needed {1}", currentScore, targetScore));
				return (currentScore >= targetScore);

			case SettingData.RegularChallengeType.Multiplier:
				int currentMultiplier = mediator.GetCluePieceChallengeGot();
				int targetMultiplier = locationUpgradeData.ChallengeTarget;
				Debug.LogError(string.Format("<-- Multiplier Challenge: Highest Multiplier {0}, Needed {1}", currentMultiplier, targetMultiplier));
				return (currentMultiplier >= targetMultiplier);

		}

		return false;
	}

	public static bool IsAttemptingNonCluePieceChallenge()
	{
		GameState gameState = SingletonManager.Get<GameState>();
		return gameState.IsAttemptingNonCluePieceChallenge();
	}

	/// <summary>
	/// A non-clue challenge in progress takes priority, so the saved flag is ignored while one is
	/// active.
	/// </summary>
	public static bool IsAttemptingCluePieceChallenge()
	{
		if (IsAttemptingNonCluePieceChallenge())
			return false;

		return LocationHelper.GetCurrentLocationStatus().IsAttemptingCluePieceChallenge;
	}

	public static bool IsCreatingFriendChallenge()
	{
		GameState gameState = SingletonManager.Get<GameState>();
		return gameState.IsCreatingFriendChallenge();
	}

	public static bool IsAttemptingFriendChallenge()
	{
		GameState gameState = SingletonManager.Get<GameState>();
		return gameState.IsAttemptingFriendChallenge();
	}

	public static bool IsAttemptingCharacterChallenge()
	{
		GameState gameState = SingletonManager.Get<GameState>();
		return gameState.IsAttemptingCharacterChallenge();
	}

	public static bool IsAttemptingBorderPointChallenge()
	{
		GameState gameState = SingletonManager.Get<GameState>();
		return gameState.IsAttemptingBorderPointChallenge();
	}

	/// <summary>
	/// Sets the attempt flag on the current location's status; ClearCluePieceChallengeFlag resets
	/// it.
	/// </summary>
	public static void SetCluePieceChallengeFlag()
	{
		SaveGame.LocationStatus locationStatus = LocationHelper.GetCurrentLocationStatus();
		locationStatus.IsAttemptingCluePieceChallenge = true;
	}

	public static void ClearCluePieceChallengeFlag()
	{
		SaveGame.LocationStatus locationStatus = LocationHelper.GetCurrentLocationStatus();
		locationStatus.IsAttemptingCluePieceChallenge = false;
	}

	public static SettingData.RegularChallengeType GetCluePieceChallengeType()
	{
		SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
		return locationUpgradeData.ChallengeType;
	}

	public static int GetCluePieceChallengeTarget()
	{
		SettingData.LocationUpgradeData locationUpgradeData = LocationHelper.GetCurrentLocationUpgradeData();
		return locationUpgradeData.ChallengeTarget;
	}

	#endregion
}
