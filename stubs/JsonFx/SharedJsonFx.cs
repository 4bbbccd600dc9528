// Stand-in for the parts of JsonFx v1 that the in-repo fork (src/Shared/JsonFx/Json, namespace
// Shared.JsonFx.Json) lacks: JsonIgnoreAttribute, and JsonReader and JsonWriter, which the fork's
// interfaces name but nothing calls.
using System;

namespace Shared.JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	public class JsonReader
	{
	}

	public class JsonWriter
	{
	}
}
