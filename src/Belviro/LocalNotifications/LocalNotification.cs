using System;

namespace Belviro.LocalNotifications
{
	/// <summary>
	/// A notification scheduled on the device, as LocalNotificationManager hands it out for
	/// cancelling later.
	/// </summary>
	public class LocalNotification
	{
		public string Message;

		/// <summary>
		/// When the device shows it (UTC).
		/// </summary>
		public DateTime FireTimeUtc;
	}
}
