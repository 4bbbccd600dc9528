using System;
using System.Collections.Generic;

namespace Belviro.Localisation
{
	/// <summary>
	/// The translations of a named text for one platform, in the order they were added; the first
	/// is the one used.
	/// </summary>
	[Serializable]
	public class VariationEntry
	{
		public LocalisationPlatform Platform;
		public List<string> Translations = new List<string>();

		public void AddTranslation( string translation )
		{
			Translations.Add(translation);
		}
	}
}
