// Stand-in for the Facebook Unity SDK's hidden game object (Facebook SDK): it hands the SDK's answers
// back to the game on a later frame, as the native SDK does. Nothing here talks to Facebook.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook
{
	internal class FacebookCallbackQueue : MonoBehaviour
	{
		private static FacebookCallbackQueue s_instance;

		private readonly List<Action> m_pending = new List<Action>();

		/// <summary>
		/// Queues an answer; it runs in the queue object's next Update, never inside the call that
		/// asked for it.
		/// </summary>
		internal static void Post(Action answer)
		{
			if (s_instance == null)
			{
				GameObject host = new GameObject("UnityFacebookSDKPlugin");
				UnityEngine.Object.DontDestroyOnLoad(host);
				s_instance = host.AddComponent<FacebookCallbackQueue>();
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
