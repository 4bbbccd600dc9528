using UnityEngine;

namespace Belviro.FastGUI
{
	/// <summary>
	/// Data the PSD exporter leaves on an exported sprite: the click area drawn for it in the
	/// artwork, in the sprite's local pixels, which the game uses in place of the sprite's own
	/// size for its collider.
	/// </summary>
	public class FastGUISpriteExportData : MonoBehaviour
	{
		public float BoxColliderCenterX;
		public float BoxColliderCenterY;
		public float BoxColliderWidth;
		public float BoxColliderHeight;
	}
}
