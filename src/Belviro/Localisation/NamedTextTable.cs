using UnityEngine;

namespace Belviro.Localisation
{
	/// <summary>
	/// One language's named texts as an asset ("&lt;language&gt;.namedtext"): the entries by key,
	/// each with its translations per platform.
	/// </summary>
	public class NamedTextTable : ScriptableObject
	{
		[SerializeField]
		private SerialisableNamedTextMap m_namedTexts = new SerialisableNamedTextMap();

		public SerialisableNamedTextMap NamedTexts
		{
			get { return m_namedTexts; }
		}
	}
}
