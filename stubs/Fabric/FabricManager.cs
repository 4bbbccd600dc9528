// Stand-in for the Fabric audio middleware (Fabric.FabricManager): loads audio prefabs into the Fabric
// hierarchy by parenting them under the component at the target path, and remembers what is loaded;
// nothing plays. Its hierarchy (its root object) is kept across level loads.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public class FabricManager : MonoBehaviour
	{
		/// <summary>
		/// Fabric paths name each level of the hierarchy, separated by '_'.
		/// </summary>
		private const char PathSeparator = '_';

		private static FabricManager s_instance;

		private readonly Dictionary<string, GameObject> m_loadedAssets = new Dictionary<string, GameObject>();

		/// <summary>
		/// The manager in the scene, or null when there is none.
		/// </summary>
		public static FabricManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = (FabricManager)FindObjectOfType(typeof(FabricManager));
				}
				return s_instance;
			}
		}

		private void Awake()
		{
			s_instance = this;
			DontDestroyOnLoad(transform.root.gameObject);
		}

		private void OnDestroy()
		{
			if (s_instance == this)
			{
				s_instance = null;
			}
		}

		/// <summary>
		/// Puts the asset under the component at targetPath. False when that component is not in the
		/// hierarchy.
		/// </summary>
		public bool LoadAsset(GameObject asset, string targetPath)
		{
			if (asset == null || string.IsNullOrEmpty(targetPath))
			{
				return false;
			}

			GameObject target = GameObject.Find(targetPath.Replace(PathSeparator, '/'));
			if (target == null)
			{
				Debug.LogWarning("FabricManager: LoadAsset: no component at '" + targetPath + "'");
				return false;
			}

			asset.transform.parent = target.transform;
			m_loadedAssets[targetPath + PathSeparator + asset.name] = asset;
			return true;
		}

		/// <summary>
		/// Takes the asset at path out of the hierarchy and destroys it. The flag is Fabric's own
		/// unload option; with no audio memory held here it changes nothing.
		/// </summary>
		public bool UnloadAsset(string path, bool unloadOption)
		{
			GameObject asset;
			if (m_loadedAssets.TryGetValue(path, out asset))
			{
				m_loadedAssets.Remove(path);
			}
			else
			{
				asset = GameObject.Find(path.Replace(PathSeparator, '/'));
			}

			if (asset == null)
			{
				return false;
			}

			Destroy(asset);
			return true;
		}
	}
}
