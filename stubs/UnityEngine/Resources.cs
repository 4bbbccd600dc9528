// Stand-in for the Unity engine (UnityEngine): Resources. There are no built asset bundles: Load
// finds an asset registered with the stand-in-only Resources.Register(path, asset), or, for a text
// asset, a file <Application.dataPath>/Resources/<path>.txt|.json|.bytes; else null.
using System;
using System.Collections.Generic;
using System.IO;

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

		internal static void Internal_Reset()
		{
			s_assets.Clear();
		}
	}
}
