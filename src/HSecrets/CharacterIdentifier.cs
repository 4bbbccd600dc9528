/*
 * Serializable character ids. None is 0, and each member counts up from the value before it.
 */
namespace HSecrets
{
	[System.Serializable]
	public enum CharacterIdentifier
	{
		None,
		Player,
		Dakota,
		FiveFingers,
		BankManager,
		Constable,
		Watson,
		Butler,
		ChefHenri,
		CodeBreaker,
		/// <summary>
		/// The explicit 16 leaves 10 to 15 unassigned, and the members after this one take 17 and
		/// upward.
		/// </summary>
		GardenerFemale = 16,
		Maid,
		GardenerMale,
		StallHolder,
		Vanderbosh,
		Maple,
		HotelManager,
		Rusty,
		Birdie,
		Ali,
		Villain,
		Raphael,
		Tito,
		Gina,
	}
}
