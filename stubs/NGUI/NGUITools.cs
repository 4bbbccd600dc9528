// Stand-in for the NGUI widget library: NGUITools, NGUI's helper functions (child creation, random
// numbers, parent search).
using UnityEngine;

static public class NGUITools
{
	/// <summary>
	/// Random integer from min to max, both included.
	/// </summary>
	static public int RandomRange(int min, int max)
	{
		if (min == max)
		{
			return min;
		}
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// <summary>
	/// Instantiates the prefab as a child of the parent, with an identity local transform and the
	/// parent's layer.
	/// </summary>
	static public GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = UnityEngine.Object.Instantiate(prefab);

		if (go != null && parent != null)
		{
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	/// <summary>
	/// The first component of type T on the object or one of its parents, or null.
	/// </summary>
	static public T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null)
		{
			return null;
		}

		T comp = go.GetComponent<T>();

		if (comp == null)
		{
			Transform t = go.transform.parent;

			while (t != null && comp == null)
			{
				comp = t.gameObject.GetComponent<T>();
				t = t.parent;
			}
		}
		return comp;
	}
}
