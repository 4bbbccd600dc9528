// Stand-in for the Google Play Games plugin's callback dispatch (GooglePlayGames): answers are handed
// back to the game on a later frame, as the native client does. Nothing here talks to Google.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames
{
	internal class PlayGamesCallbackQueue : MonoBehaviour
	{
		private static PlayGamesCallbackQueue s_instance;

		private readonly List<Action> m_pending = new List<Action>();

		/// <summary>
		/// Queues an answer; it runs in the queue object's next Update, never inside the call that
		/// asked for it.
		/// </summary>
		internal static void Post(Action answer)
		{
			if (s_instance == null)
			{
				GameObject host = new GameObject("PlayGames_QueueRunner");
				UnityEngine.Object.DontDestroyOnLoad(host);
				s_instance = host.AddComponent<PlayGamesCallbackQueue>();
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
