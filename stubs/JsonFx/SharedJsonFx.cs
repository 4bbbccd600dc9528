// Stand-in for the parts of JsonFx v1 that the in-repo fork (src/Shared/JsonFx/Json, namespace
// Shared.JsonFx.Json) lacks: JsonIgnoreAttribute, JsonReader and JsonWriter. Reading and writing are
// handed to Newtonsoft.Json, keeping JsonFx's rules: public fields and public read/write properties
// are written, members marked with either JsonIgnore attribute are left out, and enums are written
// by name.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Shared.JsonFx.Json
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
	}

	/// <summary>
	/// Reads one JSON value from a string or a TextReader.
	/// </summary>
	public class JsonReader
	{
		private readonly TextReader m_input;

		public JsonReader(string input)
			: this(new StringReader(input ?? string.Empty))
		{
		}

		public JsonReader(TextReader input)
		{
			m_input = input;
		}

		public object Deserialize(Type type)
		{
			using (JsonTextReader reader = new JsonTextReader(m_input))
			{
				reader.CloseInput = false;
				return JsonFxRules.CreateSerializer().Deserialize(reader, type);
			}
		}

		public T Deserialize<T>()
		{
			return (T)Deserialize(typeof(T));
		}
	}

	/// <summary>
	/// Writes values as JSON to a TextWriter or a StringBuilder.
	/// </summary>
	public class JsonWriter
	{
		private readonly TextWriter m_output;

		public JsonWriter(TextWriter output)
		{
			m_output = output;
		}

		public JsonWriter(StringBuilder output)
			: this(new StringWriter(output))
		{
		}

		public void Write(object value)
		{
			JsonFxRules.CreateSerializer().Serialize(m_output, value);
			m_output.Flush();
		}
	}

	internal static class JsonFxRules
	{
		internal static JsonSerializer CreateSerializer()
		{
			JsonSerializerSettings settings = new JsonSerializerSettings();
			settings.ContractResolver = new JsonFxContractResolver();
			settings.Converters.Add(new StringEnumConverter());
			// A value read from JSON replaces a field's default list or object rather than adding to
			// it.
			settings.ObjectCreationHandling = ObjectCreationHandling.Replace;
			return JsonSerializer.Create(settings);
		}

		private class JsonFxContractResolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				JsonProperty property = base.CreateProperty(member, memberSerialization);

				PropertyInfo propertyInfo = member as PropertyInfo;
				bool readOnlyProperty = propertyInfo != null && !(propertyInfo.CanRead && propertyInfo.CanWrite);
				if (readOnlyProperty ||
					member.IsDefined(typeof(JsonIgnoreAttribute), true) ||
					member.IsDefined(typeof(global::JsonFx.Json.JsonIgnoreAttribute), true))
				{
					property.Ignored = true;
				}
				return property;
			}
		}
	}
}
