// Stand-in for the NGUI widget library: UIWidget, the base of every drawn widget (labels, sprites,
// textures). It keeps colour, alpha, depth, size and pivot for real; nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	/// <summary>
	/// Which point of the widget sits at its transform's position.
	/// </summary>
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;

	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
		}
	}

	public float alpha
	{
		get { return mColor.a; }
		set
		{
			Color c = mColor;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return mDepth; }
		set
		{
			mDepth = value;
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			if (value < 2) value = 2;
			mWidth = value;
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			if (value < 2) value = 2;
			mHeight = value;
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			mPivot = value;
		}
	}

	/// <summary>
	/// The pivot as a fraction of the size: x 0 left, 0.5 centre, 1 right; y 0 bottom, 0.5 centre,
	/// 1 top.
	/// </summary>
	public Vector2 pivotOffset
	{
		get
		{
			float x = 0.5f;
			float y = 0.5f;

			if (mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft) x = 0f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) x = 1f;

			if (mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) y = 1f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) y = 0f;

			return new Vector2(x, y);
		}
	}

	/// <summary>
	/// The four corners in world space (bottom-left, top-left, top-right, bottom-right).
	/// </summary>
	public Vector3[] worldCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * mWidth;
			float y0 = -offset.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;

			Transform t = transform;
			return new Vector3[]
			{
				t.TransformPoint(new Vector3(x0, y0, 0f)),
				t.TransformPoint(new Vector3(x0, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y1, 0f)),
				t.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}

	public virtual void MarkAsChanged()
	{
	}

	/// <summary>
	/// Rounds the position to whole pixels and sets the scale to plus or minus one.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = transform;

		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		pos.z = Mathf.Round(pos.z);
		t.localPosition = pos;

		Vector3 ls = t.localScale;
		t.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}
}
