namespace Belviro
{
    using Fabric;
    using UnityEngine;

    /// <summary>
    /// Loads prefabs into the Fabric AssetTree.
    /// </summary>
    [AddComponentMenu("Fabric/FabricPrefabLoader")]
    public class FabricPrefabLoader : MonoBehaviour
    {
        // Expose to the Unity inspector.
        [SerializeField]
        private UnityEngine.GameObject m_assetPrefab;

        // Expose to the Unity inspector.
        [SerializeField]
        private FabricHierarchyReference m_targetComponentInHierarchy;

        // Expose to the Unity inspector.
        [SerializeField]
        private bool m_unloadWhenDestroyed = true;

        // Expose to the Unity inspector.
        [SerializeField]
        private bool m_forceStopWhenDestroyed = true;

        // Need if we are destroying during a level transition.
        [SerializeField]
        private bool m_ignoreFadeWhenDestroyed = false;

        // Expose to the Unity inspector.
        [SerializeField]
        private bool m_replaceExisting = true;

        // Holds the instance of the asset, once loaded, for later unloading.
        private GameObject m_instantiatedAsset;

        public GameObject AssetPrefab
        {
            get
            {
                return m_assetPrefab;
            }

            set
            {
                m_assetPrefab = value;
            }
        }

        public FabricHierarchyReference TargetComponentInHierarchy
        {
            get
            {
                return m_targetComponentInHierarchy;
            }

            set
            {
                m_targetComponentInHierarchy = value;
            }
        }

        public bool UnloadWhenDestroyed
        {
            get
            {
                return m_unloadWhenDestroyed;
            }

            set
            {
                m_unloadWhenDestroyed = value;
            }
        }

        public bool ReplaceExisting
        {
            get { return this.m_replaceExisting; }
            set { this.m_replaceExisting = value; }
        }

        // On behavior start we'll load our specified asset into our specified target.
        private void Start()
        {
            Logging.Log("FabricPrefabLoader: Start");

            // Cleared first, so OnDestroy acts only after a successful Load.
            this.m_instantiatedAsset = null;

            if (m_assetPrefab == null)
            {
                Logging.LogError("FabricPrefabLoader: Start: m_assetPrefab == null in gameobject " + ((Object)this.gameObject).name);
                return;
            }

            if (string.IsNullOrEmpty(m_targetComponentInHierarchy.Path))
            {
                Logging.LogError("FabricPrefabLoader: Start: m_targetComponentInHierarchy.Path == null in gameobject " + ((Object)this.gameObject).name);
                return;
            }

            // Load the asset into Fabric
            this.m_instantiatedAsset = FabricPrefabLoader.Load(m_targetComponentInHierarchy.Path, m_assetPrefab, m_replaceExisting);
        }

        // On destroy we'll unload our asset.
        private void OnDestroy()
        {
            // Nothing was loaded if Start returned early. A destroyed asset also compares equal to
            // null here.
            if (this.m_instantiatedAsset != null)
            {
                if (m_forceStopWhenDestroyed == true)
                {
                    Fabric.Component[] comps = this.m_instantiatedAsset.GetComponentsInChildren<Fabric.Component>();
                    foreach (Fabric.Component comp in comps)
                    {
                        if (comp != null)
                        {
                            // Stops every component before it is unloaded, so no sound keeps
                            // playing.
                            comp.Stop(true, true, m_ignoreFadeWhenDestroyed);
                        }
                    }
                }

                if (m_unloadWhenDestroyed == true)
                {
                    FabricPrefabLoader.UnLoad(m_targetComponentInHierarchy.Path, this.m_instantiatedAsset);

                    this.m_instantiatedAsset = null;
                }
            }
        }

        // Load the prefab into the target path in Fabric.
        public static GameObject Load(string targetComponentPath, GameObject assetPrefab, bool replaceExisting)
        {
            if (assetPrefab == null)
            {
                Logging.LogError("FabricPrefabLoader: Load: assetPrefab == null");
                return null;
            }

            // Sanitize the load parameters
            string instantiatedAssetName = assetPrefab.name.Replace("_", string.Empty);
            Logging.Log("FabricPrefabLoader: Load: '" + instantiatedAssetName + "' loading to '" + targetComponentPath + "'");

            const char SEPARATOR = '/';
            // For example, target "Audio_Music" with prefab "Menu_Loop" gives the name "MenuLoop"
            // and the lookup path "Audio/Music/MenuLoop".
            string instantiatedAssetPath = targetComponentPath.Replace("_", "/") + SEPARATOR + instantiatedAssetName;

            GameObject existingAsset = UnityEngine.GameObject.Find(instantiatedAssetPath);

            if (replaceExisting)
            {
                // The old copy is unloaded before the new instance is added, so only one object
                // with this name remains under the target.
                if (existingAsset != null)
                {
                    UnLoad(targetComponentPath, existingAsset);
                }
            }
            else
            {
                if (existingAsset != null)
                {
                    Logging.LogWarning("FabricPrefabLoader: Load: '" + instantiatedAssetName + "' already existed.");

                    // The existing object is returned and treated as the caller's own instance, so
                    // the caller's OnDestroy can stop and unload it.
                    return existingAsset;
                }
            }

            // Get the FabricManager
            FabricManager fabricManager = FabricManager.Instance;
            if (fabricManager == null)
            {
                Logging.LogError("FabricPrefabLoader: Load: failed to find FabricManager");
                return null;
            }

            // Instantiate the prefab
            GameObject instantiatedAsset = UnityEngine.Object.Instantiate(assetPrefab) as GameObject;
            if (instantiatedAsset == null)
            {
                Logging.LogError("FabricPrefabLoader: Load: failed to instantiate Fabric prefab " + instantiatedAssetName);
                return null;
            }

            // Ensure the name of the prefab and loaded Fabric hierarchy don't contain underscores, so the delimiter on the path is unambiguous.
            instantiatedAsset.name = instantiatedAssetName;

            // Load the asset into Fabric
            fabricManager.LoadAsset(instantiatedAsset, targetComponentPath);

            // Check the asset can be found in Fabric
            existingAsset = UnityEngine.GameObject.Find(instantiatedAssetPath);
            // This only logs. The instance is still returned so it can later be stopped and
            // unloaded.
            if (existingAsset == null)
            {
                Logging.LogError("FabricPrefabLoader: Load: failed to find '" + instantiatedAssetPath + "' after adding instantiated Fabric prefab");
            }

            return instantiatedAsset;
        }

        // Unload the prefab from the target path in Fabric.
        public static void UnLoad(string targetComponentPath, GameObject instantiatedAsset)
        {
            if (instantiatedAsset == null)
            {
                return;
            }

            // Calculate the full path.
            string path = targetComponentPath + "_" + instantiatedAsset.name;
            Logging.Log("Audio: FabricPrefabLoader: UnLoad: '" + path + "'");

            // Get the FabricManager
            FabricManager fabricManager = FabricManager.Instance;
            if (fabricManager == null)
            {
                Logging.LogError("Audio: FabricPrefabLoader: Failed to find FabricManager");
                return;
            }

            // Replace the Fabric delimiter '_' with the standard path delimiter '/' and search for this item.
            string tempPath = path.Replace("_", "/");
            UnityEngine.GameObject tempFabricObject = UnityEngine.GameObject.Find(tempPath);
            // If the object is not found under the '/' path, UnloadAsset is not called and Fabric
            // is left unchanged.
            if (tempFabricObject == null)
            {
                Logging.LogError("Audio: FabricPrefabLoader: Failed to find GameObject with path '" + tempPath + "'");
                return;
            }

            // Unload the asset in the manager.
            fabricManager.UnloadAsset(path, false);
        }
    }
}
