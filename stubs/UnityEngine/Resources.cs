// Stand-in for the Unity engine (UnityEngine): Resources. There are no built asset bundles: Load
// finds an asset registered with the stand-in-only Resources.Register(path, asset); or a script's
// asset (a ScriptableObject) in a file <Application.dataPath>/Resources/<path>.asset, JSON of its
// class ("m_Script", the full type name) and its serialized fields by name; or, for a text asset,
// a file <Application.dataPath>/Resources/<path>.txt|.json|.bytes; else null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes" };
		private static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

		/// <summary>Stand-in only: makes Load(path) return this asset.</summary>
		public static void Register(string path, Object asset)
		{
			s_assets[path] = asset;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset;
			if (s_assets.TryGetValue(path, out asset) && asset != null)
			{
				return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			}
			string assetFile = Path.Combine(Application.dataPath, "Resources", path + ".asset");
			if (File.Exists(assetFile))
			{
				asset = LoadScriptAsset(assetFile);
				asset.name = Path.GetFileName(path);
				s_assets[path] = asset;
				return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
			}
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
			{
				return null;
			}
			foreach (string extension in s_textExtensions)
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + extension);
				if (File.Exists(file))
				{
					TextAsset text = new TextAsset(File.ReadAllBytes(file));
					text.name = Path.GetFileName(path);
					s_assets[path] = text;
					return text;
				}
			}
			return null;
		}

		/// <summary>Nothing to free here; the operation is done on the next frame.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation(Engine.FrameCount + 1);
		}

		/// <summary>Every live object of the type, active or not, assets included.</summary>
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> result = new List<Object>();
			foreach (Object obj in EngineRuntime.SnapshotObjects())
			{
				if (!obj.Internal_destroyed && type.IsInstanceOfType(obj))
				{
					result.Add(obj);
				}
			}
			return result.ToArray();
		}

		private static ScriptableObject LoadScriptAsset(string file)
		{
			JObject json = JObject.Parse(File.ReadAllText(file));
			string typeName = (string)json["m_Script"];
			Type type = null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = type ?? assembly.GetType(typeName);
			}
			ScriptableObject asset = ScriptableObject.CreateInstance(type);
			json.Remove("m_Script");
			JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new SerializedFieldsResolver() }).Populate(json.CreateReader(), asset);
			return asset;
		}

		// The engine's serialized fields of scripts' objects and serializable classes, by name.
		private sealed class SerializedFieldsResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
		{
			protected override List<MemberInfo> GetSerializableMembers(Type objectType)
			{
				if (typeof(ScriptableObject).IsAssignableFrom(objectType) || Cloning.IsSerializableClass(objectType))
				{
					return new List<MemberInfo>(Cloning.SerializedFields(objectType));
				}
				return base.GetSerializableMembers(objectType);
			}

			protected override Newtonsoft.Json.Serialization.JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				Newtonsoft.Json.Serialization.JsonProperty property = base.CreateProperty(member, memberSerialization);
				property.Readable = true;
				property.Writable = true;
				return property;
			}
		}

		internal static void Internal_Reset()
		{
			s_assets.Clear();
		}
	}
}
