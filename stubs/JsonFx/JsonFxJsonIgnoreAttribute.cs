// Stand-in for JsonFx v2 (JsonFx.Json.JsonIgnoreAttribute): marks a field or property that JSON
// serialisation leaves out (JSONSerialiserAlternative honours it).
using System;

namespace JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}
}
