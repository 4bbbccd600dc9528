using System;
using System.Collections.Generic;

namespace Belviro.LocalNotifications
{
	/// <summary>
	/// Schedules notifications the device shows the player later, while the game is not running.
	/// This build has no device notification service to hand them to, so the manager keeps the
	/// schedule and logs it.
	/// </summary>
	public class LocalNotificationManager : SingletonBehaviour
	{
		private readonly List<LocalNotification> m_scheduledNotifications = new List<LocalNotification>();

		public LocalNotification ScheduleNotification(string message, TimeSpan delay)
		{
			LocalNotification notification = new LocalNotification
			{
				Message = message,
				FireTimeUtc = DateTime.UtcNow + delay
			};
			m_scheduledNotifications.Add(notification);

			Logging.Log("LocalNotificationManager: Scheduled for " + notification.FireTimeUtc.ToString("u") + ": " + message);
			return notification;
		}

		public void CancelNotification(LocalNotification notification)
		{
			if (m_scheduledNotifications.Remove(notification))
			{
				Logging.Log("LocalNotificationManager: Cancelled: " + notification.Message);
			}
		}
	}
}
