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

	protected bool mChanged = true;

	public Color color
	{
		get { return mColor; }
		set
		{
			mColor = value;
			mChanged = true;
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
			if (mDepth != value)
			{
				mDepth = value;
				mChanged = true;
			}
		}
	}

	public int width
	{
		get { return mWidth; }
		set
		{
			if (value < 2) value = 2;
			if (mWidth != value)
			{
				mWidth = value;
				mChanged = true;
			}
		}
	}

	public int height
	{
		get { return mHeight; }
		set
		{
			if (value < 2) value = 2;
			if (mHeight != value)
			{
				mHeight = value;
				mChanged = true;
			}
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set
		{
			if (mPivot != value)
			{
				mPivot = value;
				mChanged = true;
			}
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

	/// <summary>
	/// True when something changed since the widget was last drawn; nothing draws here, so it stays
	/// set until the next change is made.
	/// </summary>
	public bool hasChanged
	{
		get { return mChanged; }
	}

	public virtual void MarkAsChanged()
	{
		mChanged = true;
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

		mChanged = true;
	}
}
