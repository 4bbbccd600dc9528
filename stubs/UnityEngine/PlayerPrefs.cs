// Stand-in for the Unity engine (UnityEngine): PlayerPrefs, the player's key/value store. Values
// (int, float or string per key) are kept in memory and written by Save (and on Application.Quit)
// to a JSON file, playerprefs.json, under Application.persistentDataPath, so they survive a
// restart. The file is read on first use (again after Engine.Reset).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "playerprefs.json";

		/// <summary>
		/// Any thread can read and write the values here because each call takes this lock, whereas
		/// Unity's PlayerPrefs calls throw a UnityException when made from a thread other than the
		/// main one.
		/// </summary>
		private static readonly object s_lock = new object();
		private static Dictionary<string, object> s_values;

		private static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = Load();
				}
				return s_values;
			}
		}

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		public static bool HasKey(string key)
		{
			lock (s_lock)
			{
				return Values.ContainsKey(key);
			}
		}

		public static void DeleteKey(string key)
		{
			lock (s_lock)
			{
				Values.Remove(key);
			}
		}

		public static void DeleteAll()
		{
			lock (s_lock)
			{
				Values.Clear();
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			lock (s_lock)
			{
				object value;
				return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (s_lock)
			{
				Values[key] = value;
			}
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			lock (s_lock)
			{
				object value;
				return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
			}
		}

		public static void SetString(string key, string value)
		{
			lock (s_lock)
			{
				Values[key] = value ?? string.Empty;
			}
		}

		/// <summary>Writes every value to the file.</summary>
		public static void Save()
		{
			lock (s_lock)
			{
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				string temporary = path + ".tmp";
				using (FileStream stream = File.Create(temporary))
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
				{
					writer.WriteStartObject();
					foreach (KeyValuePair<string, object> entry in Values)
					{
						writer.WriteStartObject(entry.Key);
						if (entry.Value is int)
						{
							writer.WriteNumber("int", (int)entry.Value);
						}
						else if (entry.Value is float)
						{
							writer.WriteNumber("float", (float)entry.Value);
						}
						else
						{
							writer.WriteString("string", (string)entry.Value);
						}
						writer.WriteEndObject();
					}
					writer.WriteEndObject();
				}
				File.Move(temporary, path, true);
			}
		}

		private static Dictionary<string, object> Load()
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			string path = FilePath;
			if (!File.Exists(path))
			{
				return values;
			}
			try
			{
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(path)))
				{
					foreach (JsonProperty entry in document.RootElement.EnumerateObject())
					{
						JsonElement value;
						if (entry.Value.TryGetProperty("int", out value))
						{
							values[entry.Name] = value.GetInt32();
						}
						else if (entry.Value.TryGetProperty("float", out value))
						{
							values[entry.Name] = value.GetSingle();
						}
						else if (entry.Value.TryGetProperty("string", out value))
						{
							values[entry.Name] = value.GetString();
						}
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogError("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
			return values;
		}

		/// <summary>Forgets the values in memory; the next use reads the file again.</summary>
		internal static void Internal_ClearCache()
		{
			lock (s_lock)
			{
				s_values = null;
			}
		}
	}
}
