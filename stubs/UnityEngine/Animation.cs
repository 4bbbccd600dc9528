// Stand-in for the Unity engine (UnityEngine): the legacy animation component (Animation,
// AnimationState, AnimationClip, WrapMode). Nothing moves; the component keeps a state for each
// clip, Play marks one playing, and the engine's frames advance its time until the clip's length
// is passed (a clip of length 0 finishes after one frame), as the engine's Once mode does.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public class AnimationClip : Object
	{
		private float m_length;

		/// <summary>Length in seconds. Stand-in: settable, since no clip file is read.</summary>
		public float length
		{
			get { return m_length; }
			set { m_length = value; }
		}

		public WrapMode wrapMode { get; set; }
	}

	public class AnimationState
	{
		private readonly AnimationClip m_clip;
		private readonly string m_name;

		internal AnimationState(AnimationClip clip, string name)
		{
			m_clip = clip;
			m_name = name;
			speed = 1f;
			wrapMode = (clip != null) ? clip.wrapMode : WrapMode.Default;
		}

		public string name
		{
			get { return m_name; }
		}

		public AnimationClip clip
		{
			get { return m_clip; }
		}

		/// <summary>While enabled the state plays: the engine's frames advance its time.</summary>
		public bool enabled { get; set; }

		public float time { get; set; }

		public float weight { set { } }

		public float speed { get; set; }

		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return (m_clip != null) ? m_clip.length : 0f; }
		}

		/// <summary>time / length; 0 for a clip of no length.</summary>
		public float normalizedTime
		{
			get { return (length > 0f) ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		private readonly List<AnimationState> m_states = new List<AnimationState>();

		/// <summary>The default clip, played by Play().</summary>
		public AnimationClip clip { get; set; }

		public WrapMode wrapMode { get; set; }

		/// <summary>True while any state is playing.</summary>
		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in m_states)
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = FindState(name);
			return state != null && state.enabled;
		}

		/// <summary>Plays the default clip; false when there is none.</summary>
		public bool Play()
		{
			if (clip == null)
			{
				return false;
			}
			AnimationState state = FindStateForClip(clip);
			if (state == null)
			{
				AddClip(clip, clip.name);
				state = FindState(clip.name);
			}
			return Play(state);
		}

		/// <summary>
		/// Plays the named clip from its start and stops the others; false (and a warning) when
		/// this component has no clip of that name.
		/// </summary>
		public bool Play(string animation)
		{
			AnimationState state = FindState(animation);
			if (state == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
				return false;
			}
			return Play(state);
		}

		private bool Play(AnimationState state)
		{
			if (!IsActiveAndPlayable())
			{
				return false;
			}
			foreach (AnimationState other in m_states)
			{
				if (other != state)
				{
					other.enabled = false;
					other.time = 0f;
				}
			}
			state.time = 0f;
			state.weight = 1f;
			state.enabled = true;
			return true;
		}

		private bool IsActiveAndPlayable()
		{
			return enabled && gameObject.activeInHierarchy;
		}

		public void Stop()
		{
			foreach (AnimationState state in m_states)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}

		/// <summary>Applies the states at their current times. Nothing is drawn here.</summary>
		public void Sample()
		{
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState existing = FindState(newName);
			if (existing != null)
			{
				m_states.Remove(existing);
			}
			m_states.Add(new AnimationState(clip, newName));
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(m_states).GetEnumerator();
		}

		private AnimationState FindState(string name)
		{
			foreach (AnimationState state in m_states)
			{
				if (state.name == name)
				{
					return state;
				}
			}
			return null;
		}

		private AnimationState FindStateForClip(AnimationClip wanted)
		{
			foreach (AnimationState state in m_states)
			{
				if (state.clip == wanted)
				{
					return state;
				}
			}
			return null;
		}

		/// <summary>
		/// Advances each playing state by the frame's time. Once and Default stop when the time
		/// passes the clip's length; Loop and PingPong go on; ClampForever holds at the end.
		/// </summary>
		private void Update()
		{
			float deltaTime = Time.deltaTime;
			foreach (AnimationState state in m_states)
			{
				if (!state.enabled)
				{
					continue;
				}
				state.time += deltaTime * state.speed;

				WrapMode mode = (state.wrapMode != WrapMode.Default) ? state.wrapMode : wrapMode;
				if (mode == WrapMode.Loop || mode == WrapMode.PingPong)
				{
					continue;
				}
				if (state.time >= state.length)
				{
					if (mode == WrapMode.ClampForever)
					{
						state.time = state.length;
					}
					else
					{
						state.enabled = false;
						state.time = 0f;
					}
				}
			}
		}
	}
}
