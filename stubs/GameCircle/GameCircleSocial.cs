// Stand-in for the Amazon GameCircle plugin's social platform (GameCircleSocial, AGSSocialLocalUser),
// which the game makes UnityEngine.Social.Active. The service is never ready here: sign-in reports
// the service as not ready and fails, and every report or load fails or finds nothing, each answered
// on a later frame.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class GameCircleSocial : ISocialPlatform
{
	private static GameCircleSocial s_instance;

	private readonly AGSSocialLocalUser m_localUser = new AGSSocialLocalUser();

	/// <summary>
	/// Made on first use, as in the plugin.
	/// </summary>
	public static GameCircleSocial Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = new GameCircleSocial();
			}
			return s_instance;
		}
	}

	public ILocalUser localUser
	{
		get { return m_localUser; }
	}

	public void ReportProgress(string achievementID, double progress, Action<bool> callback)
	{
		Answer(callback, false);
	}

	public void ReportScore(long score, string board, Action<bool> callback)
	{
		Answer(callback, false);
	}

	public void LoadAchievements(Action<IAchievement[]> callback)
	{
		Answer(callback, new IAchievement[0]);
	}

	public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
	{
		Answer(callback, new IAchievementDescription[0]);
	}

	public void LoadScores(string leaderboardID, Action<IScore[]> callback)
	{
		Answer(callback, new IScore[0]);
	}

	public void ShowAchievementsUI()
	{
	}

	public void ShowLeaderboardUI()
	{
	}

	internal static void Answer<T>(Action<T> callback, T value)
	{
		if (callback != null)
		{
			Engine.Later(() => callback(value));
		}
	}
}

public class AGSSocialLocalUser : UnityEngine.SocialPlatforms.Impl.LocalUser
{
	private const string NotReady = "GameCircle is not available on this device";

	/// <summary>
	/// The plugin starts the service here; on this device it reports not ready, and sign-in fails.
	/// </summary>
	public override void Authenticate(Action<bool> callback)
	{
		Engine.Later(() =>
		{
			AGSClient.RaiseServiceNotReady(NotReady);
			if (callback != null)
			{
				callback(false);
			}
		});
	}
}
