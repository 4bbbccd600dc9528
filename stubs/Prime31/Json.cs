// Stand-in for Prime31's JSON helpers (Prime31.Json, Prime31.JsonObject); the work is handed to
// Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Prime31
{
	public static class Json
	{
		public static string encode(object obj)
		{
			return JsonConvert.SerializeObject(obj);
		}
	}

	/// <summary>
	/// A decoded JSON object: its keys and values, written back out as JSON by ToString.
	/// </summary>
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return Json.encode(this);
		}
	}
}
