// Stand-in for iTween (the tweening library): MoveTo and ScaleTo add an iTween component to the
// object that moves its position or scales it over the engine's frames (Time.deltaTime) with the
// given easing, then sends the "oncomplete" message and removes itself. A new tween of a kind
// replaces an older one of the same kind on the object, as in iTween.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeInCubic,
		easeInExpo,
		easeOutExpo,
		linear,
	}

	private enum TweenType
	{
		Move,
		Scale,
	}

	// Defaults for arguments left out, as in iTween.
	private const float DefaultTime = 1f;
	private const EaseType DefaultEaseType = EaseType.easeOutExpo;

	private TweenType m_type;
	private Vector3 m_end;
	private Vector3 m_start;
	private float m_time = DefaultTime;
	private float m_delay = 0f;
	private EaseType m_easeType = DefaultEaseType;
	private bool m_isLocal = false;
	private string m_onComplete;
	private GameObject m_onCompleteTarget;
	private object m_onCompleteParams;

	private bool m_isRunning = false;
	private float m_runningTime = 0f;
	private float m_delayLeft = 0f;

	/// <summary>
	/// Builds an argument table from name, value pairs.
	/// </summary>
	public static Hashtable Hash(params object[] args)
	{
		Hashtable hashTable = new Hashtable(args.Length / 2);

		if (args.Length % 2 != 0)
		{
			Debug.LogError("Tween Error: Hash requires an even number of arguments!");
			return null;
		}

		for (int i = 0; i < args.Length - 1; i += 2)
		{
			hashTable.Add(args[i], args[i + 1]);
		}
		return hashTable;
	}

	/// <summary>
	/// iTween warms itself up on the object so the first real tween starts without a hitch; there
	/// is nothing to warm up here, so it starts no tween.
	/// </summary>
	public static void Init(GameObject target)
	{
	}

	public static void MoveTo(GameObject target, Vector3 position, float time)
	{
		MoveTo(target, Hash("position", position, "time", time));
	}

	/// <summary>
	/// Moves the object to "position" (a Vector3 or a Transform's position) over "time" seconds;
	/// "islocal" moves the local position instead of the world position.
	/// </summary>
	public static void MoveTo(GameObject target, Hashtable args)
	{
		Launch(target, TweenType.Move, args, "position");
	}

	public static void ScaleTo(GameObject target, Vector3 scale, float time)
	{
		ScaleTo(target, Hash("scale", scale, "time", time));
	}

	/// <summary>
	/// Scales the object's local scale to "scale" (a Vector3 or a Transform's local scale) over
	/// "time" seconds.
	/// </summary>
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Launch(target, TweenType.Scale, args, "scale");
	}

	private static void Launch(GameObject target, TweenType type, Hashtable args, string endKey)
	{
		if (target == null || args == null)
		{
			return;
		}

		iTween tween = target.AddComponent<iTween>();
		tween.m_type = type;

		bool isLocal = args.Contains("islocal") && (bool)args["islocal"];
		tween.m_isLocal = isLocal;

		object end = args[endKey];
		if (end is Transform)
		{
			Transform t = (Transform)end;
			if (type == TweenType.Scale) tween.m_end = t.localScale;
			else tween.m_end = isLocal ? t.localPosition : t.position;
		}
		else if (end is Vector3)
		{
			tween.m_end = (Vector3)end;
		}
		else
		{
			tween.m_end = tween.CurrentValue();
		}

		if (args.Contains("time")) tween.m_time = System.Convert.ToSingle(args["time"]);
		if (args.Contains("delay")) tween.m_delay = System.Convert.ToSingle(args["delay"]);

		if (args.Contains("easetype"))
		{
			object ease = args["easetype"];
			if (ease is EaseType)
			{
				tween.m_easeType = (EaseType)ease;
			}
			else if (ease is string)
			{
				tween.m_easeType = (EaseType)System.Enum.Parse(typeof(EaseType), (string)ease, true);
			}
		}

		if (args.Contains("oncomplete")) tween.m_onComplete = (string)args["oncomplete"];
		if (args.Contains("oncompletetarget")) tween.m_onCompleteTarget = (GameObject)args["oncompletetarget"];
		if (args.Contains("oncompleteparams")) tween.m_onCompleteParams = args["oncompleteparams"];

		tween.m_delayLeft = tween.m_delay;
	}

	private Vector3 CurrentValue()
	{
		if (m_type == TweenType.Scale) return transform.localScale;
		return m_isLocal ? transform.localPosition : transform.position;
	}

	private void Apply(Vector3 value)
	{
		if (m_type == TweenType.Scale) transform.localScale = value;
		else if (m_isLocal) transform.localPosition = value;
		else transform.position = value;
	}

	private void Update()
	{
		if (!m_isRunning)
		{
			if (m_delayLeft > 0f)
			{
				m_delayLeft -= Time.deltaTime;
				return;
			}
			TweenStart();
		}

		m_runningTime += Time.deltaTime;

		if (m_time <= 0f || m_runningTime >= m_time)
		{
			TweenComplete();
			return;
		}

		float eased = Ease(m_easeType, m_runningTime / m_time);
		Apply(m_start + (m_end - m_start) * eased);
	}

	/// <summary>
	/// Takes the start value from the object and replaces older tweens of the same kind on it.
	/// </summary>
	private void TweenStart()
	{
		iTween[] others = GetComponents<iTween>();
		for (int i = 0; i < others.Length; ++i)
		{
			iTween other = others[i];
			if (other != this && other.m_type == m_type)
			{
				Destroy(other);
			}
		}

		m_start = CurrentValue();
		m_runningTime = 0f;
		m_isRunning = true;
	}

	/// <summary>
	/// Ends exactly at the target, sends the completion message, then removes the tween.
	/// </summary>
	private void TweenComplete()
	{
		m_isRunning = false;
		Apply(m_end);

		if (!string.IsNullOrEmpty(m_onComplete))
		{
			GameObject receiver = (m_onCompleteTarget != null) ? m_onCompleteTarget : gameObject;

			if (m_onCompleteParams != null)
			{
				receiver.SendMessage(m_onComplete, m_onCompleteParams, SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				receiver.SendMessage(m_onComplete, SendMessageOptions.DontRequireReceiver);
			}
		}

		Destroy(this);
	}

	/// <summary>
	/// The eased fraction (0 at the start, 1 at the end) of the way for a time fraction.
	/// </summary>
	private static float Ease(EaseType easeType, float value)
	{
		switch (easeType)
		{
		case EaseType.easeInCubic:
			return value * value * value;

		case EaseType.easeInExpo:
			return Mathf.Pow(2f, 10f * (value - 1f));

		case EaseType.easeOutExpo:
			return -Mathf.Pow(2f, -10f * value) + 1f;

		default:
			return value;
		}
	}
}
