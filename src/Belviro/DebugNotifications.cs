using System;
using System.Collections.Generic;
using UnityEngine;

namespace Belviro
{
	/// <summary>
	/// Short messages for the people testing a build (for example "Failed to save to cloud"). Each
	/// is written to the log and stays in the list of current notifications for its duration.
	/// </summary>
	public static class DebugNotifications
	{
		public class Notification
		{
			public string Message;

			/// <summary>
			/// Time.realtimeSinceStartup at which the notification goes.
			/// </summary>
			public float ExpiresAt;
		}

		private static readonly List<Notification> Notifications = new List<Notification>();

		public static void AddNotification(string message, TimeSpan duration)
		{
			Logging.Log("DebugNotifications: " + message);

			Notifications.Add(new Notification() { Message = message, ExpiresAt = Time.realtimeSinceStartup + (float)duration.TotalSeconds });
		}

		/// <summary>
		/// The notifications that have not expired yet, oldest first.
		/// </summary>
		public static List<Notification> GetCurrentNotifications()
		{
			float now = Time.realtimeSinceStartup;
			Notifications.RemoveAll(notification => notification.ExpiresAt <= now);
			return new List<Notification>(Notifications);
		}
	}
}
