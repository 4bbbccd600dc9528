using System.Collections.Generic;
using Belviro.PushNotifications.Data;

namespace Belviro.PushNotifications
{
	/// <summary>
	/// Push notifications: registers this device to receive them and has the game server send
	/// them to other players. Both need the device's push service and the studio's server, and
	/// neither is set up in this build, so registering and sending are logged and go no further.
	/// </summary>
	public class PushManager : SingletonBehaviour
	{
		public void RegisterForPushNotifications()
		{
			Logging.LogWarning("PushManager: No push notification service; this device is not registered");
		}

		public void SendNotifications(List<ServerRemoteNotification> notifications)
		{
			Logging.LogWarning("PushManager: No push notification server; " + notifications.Count + " notification(s) not sent");
		}
	}
}
