/*
 * Serializable map from string keys to named text entries, adding no members.
 */
using System;

namespace Belviro.Localisation
{
	[Serializable]
	public class SerialisableNamedTextMap : SerializableMap<string, NamedTextEntry>
	{}
}
