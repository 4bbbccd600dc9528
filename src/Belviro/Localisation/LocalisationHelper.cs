using System.Collections.Generic;

namespace Belviro.Localisation
{
	public static class LocalisationHelper
	{
		/// <summary>
		/// Adds each character that the table's translations use and the list lacks yet, in the
		/// order met; a missing table adds nothing.
		/// </summary>
		public static void CollectCharactersFor( NamedTextTable namedTextTable, List<char> uniqueCharacters )
		{
			if( namedTextTable == null || namedTextTable.NamedTexts == null )
			{
				return;
			}

			HashSet<char> knownCharacters = new HashSet<char>(uniqueCharacters);
			foreach( NamedTextEntry entry in namedTextTable.NamedTexts.Values )
			{
				if( entry == null || entry.Variations == null )
				{
					continue;
				}

				foreach( VariationEntry variation in entry.Variations.Values )
				{
					if( variation == null || variation.Translations == null )
					{
						continue;
					}

					foreach( string translation in variation.Translations )
					{
						if( translation == null )
						{
							continue;
						}

						foreach( char character in translation )
						{
							if( knownCharacters.Add(character) )
							{
								uniqueCharacters.Add(character);
							}
						}
					}
				}
			}
		}
	}
}
