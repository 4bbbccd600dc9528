// Stand-in for the NGUI widget library: UIGrid, which lays its children out in rows or columns of
// fixed-size cells. Repositioning moves the child transforms for real.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;

	/// <summary>
	/// Cells per row (or column); 0 puts every child on one line.
	/// </summary>
	public int maxPerLine = 0;

	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Lays the children out in name order instead of hierarchy order.
	/// </summary>
	public bool sorted = false;

	/// <summary>
	/// Inactive children take no cell.
	/// </summary>
	public bool hideInactive = true;

	/// <summary>
	/// Set to reposition on the next Update.
	/// </summary>
	public bool repositionNow = false;

	private bool mStarted = false;

	static public int SortByName(Transform a, Transform b)
	{
		return string.Compare(a.name, b.name);
	}

	void Start()
	{
		mStarted = true;
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			repositionNow = false;
			Reposition();
		}
	}

	/// <summary>
	/// Places the children in cells: left to right then downward (Horizontal), or top to bottom
	/// then rightward (Vertical). Before Start it only asks for a reposition.
	/// </summary>
	public void Reposition()
	{
		if (!mStarted)
		{
			repositionNow = true;
			return;
		}

		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();

		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);

			if (t != null && (!hideInactive || t.gameObject.activeSelf))
			{
				list.Add(t);
			}
		}

		if (sorted)
		{
			list.Sort(SortByName);
		}

		int x = 0;
		int y = 0;

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			float depth = t.localPosition.z;

			t.localPosition = (arrangement == Arrangement.Horizontal) ?
				new Vector3(cellWidth * x, -cellHeight * y, depth) :
				new Vector3(cellWidth * y, -cellHeight * x, depth);

			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}
	}
}
