// Stand-in for the Fabric audio middleware (Fabric.EventManager, Fabric.OnEventNotify,
// Fabric.EventNotificationType, Fabric.EventAction): takes the audio events the game posts (with
// their action and its value, such as a volume to set) and remembers them; nothing plays, so no
// event ever reports that it finished.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public enum EventNotificationType
	{
		OnFinished
	}

	public enum EventAction
	{
		PlaySound,
		SetVolume
	}

	public delegate void OnEventNotify(EventNotificationType type, string eventName, object info, GameObject gameObject);

	public class EventManager : MonoBehaviour
	{
		/// <summary>
		/// An event as it was posted.
		/// </summary>
		public class PostedEvent
		{
			public string EventName;
			public EventAction Action;
			public object Parameter;
		}

		private static EventManager s_instance;

		private readonly List<PostedEvent> m_postedEvents = new List<PostedEvent>();

		/// <summary>
		/// The manager in the scene, or null when there is none.
		/// </summary>
		public static EventManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = (EventManager)FindObjectOfType(typeof(EventManager));
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Every event posted so far, oldest first.
		/// </summary>
		public IList<PostedEvent> PostedEvents
		{
			get { return m_postedEvents; }
		}

		private void Awake()
		{
			s_instance = this;
		}

		private void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
			}
		}

		public bool PostEvent(string eventName, GameObject parentGameObject)
		{
			return PostEventNotify(eventName, parentGameObject, null);
		}

		/// <summary>
		/// Posts the event with an action other than playing, and the action's value.
		/// </summary>
		public bool PostEvent(string eventName, EventAction eventAction, object parameter, GameObject parentGameObject)
		{
			if (string.IsNullOrEmpty(eventName))
			{
				return false;
			}

			m_postedEvents.Add(new PostedEvent() { EventName = eventName, Action = eventAction, Parameter = parameter });
			return true;
		}

		/// <summary>
		/// Posts the event; no sound plays or ends, so the callback is never called.
		/// </summary>
		public bool PostEventNotify(string eventName, GameObject parentGameObject, OnEventNotify notifyCallback)
		{
			if (string.IsNullOrEmpty(eventName))
			{
				return false;
			}

			m_postedEvents.Add(new PostedEvent() { EventName = eventName });
			return true;
		}
	}
}
