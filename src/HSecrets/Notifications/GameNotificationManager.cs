/*
 * Builds localised notification text, then either schedules device-local notifications for in-game
 * timers or sends push notifications to other players. Each public method picks a pair of text
 * keys and asks GetMessage for the final string. It then hands that string to ScheduleNotification
 * or SendRemoteNotifications, catching and logging any exception and returning false. Local
 * notifications are tracked in m_notifications by a per-type key, so scheduling the same type
 * again cancels the one already pending. Collaborators are fetched from SingletonManager on each
 * call rather than held in fields.
 */
using System;
using System.Collections.Generic;
using Belviro;
using Belviro.Core;
using Belviro.LocalNotifications;
using Belviro.Localisation;
using Belviro.PushNotifications;
using Belviro.PushNotifications.Data;
using Belviro.Social;
using Belviro.Social.Facebook;

namespace HSecrets.Notifications
{
	public class GameNotificationManager : SingletonBehaviour
	{
		public GameNotificationManager()
		{
		}

		#region API Methods
		
		/// <summary>
		/// Returns true when a notification was scheduled or when the duration was under ten
		/// seconds, and false when scheduling failed or threw.
		/// </summary>
		public bool ScheduleEnergyRefilledNotification(TimeSpan duration)
		{
			try
			{
				var message = this.GetMessage ("NOTIFY_EnergyRefilledMessage", "NOTIFY_EnergyRefilledMessageWithName");

				return this.ScheduleNotification(GameNotificationTypes.EnergyRefilled, message, duration);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: ScheduleEnergyRefilledNotification exception: {0}", ex.ToString ()));
			}

			return false;
		}
		
		/// <summary>
		/// The location name is itself a text key, so it is localised before being passed as a
		/// format argument to the message.
		/// </summary>
		public bool ScheduleTrackBuiltNotification(string locationName, TimeSpan duration)
		{
			try
			{
				var localisationManager = SingletonManager.Get<LocalisationBehaviour> ();
				var newLocationName = localisationManager.GetText(locationName);

				var message = this.GetMessage ("NOTIFY_TrackBuiltMessage", "NOTIFY_TrackBuiltMessageWithName", newLocationName);

				return this.ScheduleNotification(GameNotificationTypes.TrackBuilt, message, duration);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: ScheduleTrackBuiltNotification exception: {0}", ex.ToString ()));
			}
			
			return false;
		}

		public bool ScheduleCharacterChallengeNotification(TimeSpan duration)
		{
			try
			{
				// Both keys are the same, so a logged-in player with a name gets this text
				// formatted with the name as argument {0}.
				var message = this.GetMessage ("NOTIFY_LocalChallengeReceived", "NOTIFY_LocalChallengeReceived");
				
				return this.ScheduleNotification(GameNotificationTypes.CharacterChallenge, message, duration);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: ScheduleCharacterChallengeNotification exception: {0}", ex.ToString ()));
			}
			
			return false;
		}

		public bool ScheduleBorderPointChallengeNotification(TimeSpan duration)
		{
			try
			{
				var message = this.GetMessage ("NOTIFY_NewBorderChallenge", "NOTIFY_NewBorderChallenge");
				
				return this.ScheduleNotification(GameNotificationTypes.BorderPointChallenge, message, duration);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: ScheduleBorderPointChallengeNotification exception: {0}", ex.ToString ()));
			}
			
			return false;
		}

		public bool ScheduleAgencyBonusReadyNotification(TimeSpan duration)
		{
			try
			{
				var message = this.GetMessage ("NOTIFY_AgencyBonusReadyMessage", "NOTIFY_AgencyBonusReadyMessageWithName");
				
				return this.ScheduleNotification(GameNotificationTypes.AgencyBonusReady, message, duration);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: ScheduleAgencyBonusReadyNotification exception: {0}", ex.ToString ()));
			}
			
			return false;
		}

		/// <summary>
		/// Returns false only if an exception is thrown; an empty recipient list still sends an
		/// empty batch and returns true.
		/// </summary>
		public bool SendLeaderboardPassedNotification(string locationName, IEnumerable<Guid> userIdsTo)
		{
			try
			{
				var localisationManager = SingletonManager.Get<LocalisationBehaviour> ();
				var newLocationName = localisationManager.GetText(locationName);
				
				var message = this.GetMessage ("NOTIFY_LeaderboardPassedMessage", "NOTIFY_LeaderboardPassedMessageWithName", newLocationName);

				return this.SendRemoteNotifications(userIdsTo, message);
			}
			catch (Exception ex)
			{
				Logging.LogError (string.Format("GameNotificationManager: SendLeaderboardPassedNotification exception: {0}", ex.ToString ()));
			}
			
			return false;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds one notification per recipient, each with a fresh Id, all sharing the same
		/// message, sender and action text, and submits them in a single batch.
		/// </summary>
		private bool SendRemoteNotifications(IEnumerable<Guid> userIdsTo, string message)
		{
			var localisationManager = SingletonManager.Get<LocalisationBehaviour> ();
			// The action text always comes from the leaderboard-passed key, whatever message is
			// being sent.
			var localisedActionText = localisationManager.GetText("NOTIFY_LeaderboardPassedActionText");

			var socialManager = SingletonManager.Get<SocialManager> ();
			var fromUserId = socialManager.UserId;

			var notifications = new List<ServerRemoteNotification> ();
			foreach (var userIdTo in userIdsTo)
			{
				var notification = 
					new ServerRemoteNotification ()
					{
						LocalisedActionText = localisedActionText,
						LocalisedMessage = message,
						From = fromUserId,
						To = userIdTo,
						Sound = string.Empty,
						Id = Guid.NewGuid (),
					};

				notifications.Add (notification);
			}

			var pushManager = SingletonManager.Get<PushManager> ();
			pushManager.SendNotifications (notifications);

			return true;
		}
		
		/// <summary>
		/// Replaces any pending notification of the same type by cancelling the old one first, so a
		/// duration under ten seconds acts as a cancel and still reports true.
		/// </summary>
		private bool ScheduleNotification(GameNotificationTypes typeOfNotification, string message, TimeSpan duration)
		{
			var notificationKey = this.GetNotificationKey (typeOfNotification, string.Empty);
			// Only reached for types that GetNotificationKey does not handle.
			if (string.IsNullOrEmpty(notificationKey))
			{
				Logging.LogError (string.Format ("GameNotificationManager: ScheduleNotification: Could not get valid key for {0}", typeOfNotification.ToString ()));
				return false;
			}

			var localNotificationManger = SingletonManager.Get<LocalNotificationManager> ();
			LocalNotification oldNotification = null;
			// Looking up and removing by key keeps at most one tracked notification per key.
			if (this.m_notifications.ContainsKey(notificationKey))
			{
				oldNotification = this.m_notifications[notificationKey];
			}
			
			if (oldNotification != null)
			{
				localNotificationManger.CancelNotification(oldNotification);
				this.m_notifications.Remove(notificationKey);
				oldNotification = null;
			}
			
			// Too short to be worth scheduling; treat as done
			if (duration.TotalSeconds < 10d)
			{
				return true;
			}

			// Schedule the new one
			oldNotification = localNotificationManger.ScheduleNotification(message, duration);
			// A null result means scheduling failed; nothing is stored, so the next call for this
			// type has nothing to cancel.
			if (oldNotification != null)
			{
				this.m_notifications.Add(notificationKey, oldNotification);
			}
			
			return (oldNotification != null);
		}

		/// <summary>
		/// Prefers the with-name text when Facebook is logged in and the player has a name. It
		/// falls back to the plain text otherwise, or when the with-name text comes back empty.
		/// </summary>
		private string GetMessage(string namedTextKey, string namedTextKeyWithName, params object[] parameters)
		{
			var localisationManger = SingletonManager.Get<LocalisationBehaviour> ();
			
			string message = null;			
			if (string.IsNullOrEmpty(namedTextKeyWithName) == false)
			{
				var facebookManager = SingletonManager.Get<FacebookManager> ();
				if (facebookManager.IsLoggedIn == true)
				{
					var socialManager = SingletonManager.Get<SocialManager> ();

					var name = socialManager.PlayerName;
					if (string.IsNullOrEmpty(name) == false)
					{
						message = localisationManger.GetText(namedTextKeyWithName);

						// The player name is always argument {0}; for a track built at location L,
						// the with-name text is formatted with the name then L, while the fallback
						// gets L as {0}.
						var fullParameters = new List<object> (){ name };
						if (parameters != null && parameters.Length > 0)
						{
							fullParameters.AddRange(parameters);
						}
						message = string.Format(message, fullParameters.ToArray ());
					}
				}
			}

			if (string.IsNullOrEmpty (message) == true)
			{
				message = localisationManger.GetText(namedTextKey);
				// Uses the caller's parameters unchanged, without the player name.
				message = string.Format (message, parameters);
			}
			
			return message;
		}
		
		/// <summary>
		/// Callers here always pass an empty extra string, so most keys end with an underscore,
		/// such as "AgencyBonusReady_"; EnergyRefilled has no suffix.
		/// </summary>
		private string GetNotificationKey(GameNotificationTypes type, string extraInformation)
		{
			switch (type)
			{
				case GameNotificationTypes.EnergyRefilled:
					return "EnergyRefilled";
				case GameNotificationTypes.SceneUpgraded:
					return "SceneUpgraded_" + extraInformation;
				case GameNotificationTypes.TrackBuilt:
					// TrackBuilt notifications are stored under the "LeaderboardRival_" prefix.
					return "LeaderboardRival_" + extraInformation;
				case GameNotificationTypes.AgencyBonusReady:
					return "AgencyBonusReady_" + extraInformation;
				case GameNotificationTypes.CharacterChallenge:
					return "CharacterChallenge_" + extraInformation;
				case GameNotificationTypes.BorderPointChallenge:
					return "BorderPointChallenge_" + extraInformation;
			}

			// An empty key makes ScheduleNotification log an error and refuse the request.
			return string.Empty;
		}

		#endregion

		#region Private members
		
		/// <summary>
		/// Holds pending local notifications keyed by GetNotificationKey, owned by this instance so
		/// they can be cancelled when rescheduled.
		/// </summary>
		private readonly Dictionary<string, LocalNotification> m_notifications = new Dictionary<string, LocalNotification> ();

		#endregion
	}
}
