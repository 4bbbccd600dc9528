/*
 * The four corner directions of a cascade: bottom or top, right or left.
 */
namespace HSecrets
{
	public enum CascadeDirection
	{
		BottomRight,
		BottomLeft,
		TopRight,
		TopLeft,
	}
}
