// Stand-in for the Prime31 plugins' native side (Prime31): the hidden manager object that hands the
// plugin's answers back to the game on a later frame, as the Android plugin does through
// UnitySendMessage. Nothing here talks to a device.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	internal class Prime31CallbackQueue : MonoBehaviour
	{
		private static Prime31CallbackQueue s_instance;

		private readonly List<Action> m_pending = new List<Action>();

		/// <summary>
		/// Queues an answer; it runs in the queue object's next Update, never inside the call that
		/// asked for it.
		/// </summary>
		internal static void Post(Action answer)
		{
			if (s_instance == null)
			{
				GameObject host = new GameObject("Prime31Manager");
				UnityEngine.Object.DontDestroyOnLoad(host);
				s_instance = host.AddComponent<Prime31CallbackQueue>();
			}
			s_instance.m_pending.Add(answer);
		}

		private void Update()
		{
			if (m_pending.Count == 0)
			{
				return;
			}

			// Answers queued while these run wait for the next frame.
			List<Action> due = new List<Action>(m_pending);
			m_pending.Clear();
			foreach (Action answer in due)
			{
				try
				{
					answer();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
