using System;

namespace Belviro.PushNotifications.Data
{
	/// <summary>
	/// A notification the game server sends to another player's device.
	/// </summary>
	[Serializable]
	public class ServerRemoteNotification
	{
		public Guid Id;

		/// <summary>
		/// The user ids of the sender and the receiver.
		/// </summary>
		public Guid From;
		public Guid To;

		public string LocalisedMessage;

		/// <summary>
		/// The text of the button that opens the game from the notification.
		/// </summary>
		public string LocalisedActionText;

		/// <summary>
		/// The sound to play; empty for the device's default.
		/// </summary>
		public string Sound;
	}
}
