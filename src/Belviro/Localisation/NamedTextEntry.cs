/*
 * Holds one named text with a context and a per-platform map of variation entries. AddTranslation
 * creates and initialises the map on first use, makes a platform's entry the first time that
 * platform is seen, and then adds the text to that entry. Lookups report whether the platform has
 * an entry.
 */
using System;

namespace Belviro.Localisation
{
	[Serializable]
	public class NamedTextEntry
	{
		public string Name;
		public SerialisableVariationMap Variations;
		public LocalisationContext Context;

		public void AddTranslation( string translation, LocalisationPlatform platform )
		{
			if( Variations == null )
			{
				Variations = new SerialisableVariationMap();
				Variations.Initialise();
			}
			VariationEntry entry = null;
			if( Variations.ContainsKey(platform) )
			{
				entry = Variations[platform];
			}
			else
			{
				entry = new VariationEntry()
				{
					Platform = platform,
				};
				Variations.Add(platform, entry);
			}

			entry.AddTranslation(translation);
		}

		public bool TryGetTranslation( LocalisationPlatform platform, out string returnValue )
		{
			returnValue = null;
			if( Variations == null )
			{
				return false;
			}
			if( Variations.ContainsKey(platform) )
			{
				VariationEntry entry = Variations[platform];
				// Only the first stored translation is returned, whichever platform entry holds
				// more.
				returnValue = entry.Translations[0];
				return true;
			}
			return false;
		}

		public bool HasTranslation( LocalisationPlatform platform )
		{
			if( Variations == null )
			{
				return false;
			}
			return Variations.ContainsKey(platform);
		}

		public void Initialise()
		{
			// A null map is left null here, because AddTranslation creates and initialises its own
			// map when one is needed.
			if( Variations != null )
			{
				Variations.Initialise();
			}
		}
	}
}
