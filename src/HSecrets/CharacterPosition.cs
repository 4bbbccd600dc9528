/*
 * Serializable character positions, with Unknown as value 0, the enum's default.
 */
namespace HSecrets
{
	[System.Serializable]
	public enum CharacterPosition
	{
		Unknown,
		Left,
		Right,
		Middle,
		LeftMiddle,
		RightMiddle,
	}
}
