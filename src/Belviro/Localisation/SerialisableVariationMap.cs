using System;

namespace Belviro.Localisation
{
	/// <summary>
	/// Concrete non-generic subclass so the platform-to-variation map can be serialised.
	/// </summary>
	[Serializable]
	public class SerialisableVariationMap : SerializableMap<LocalisationPlatform, VariationEntry>
	{}
}
