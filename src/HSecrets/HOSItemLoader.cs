/*
 * Puts the hidden-object item prefab into the scene under a fixed root object, then removes the
 * loader's own GameObject.
 */
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class HOSItemLoader : MonoBehaviour
    {
        private const bool KeepTransforms = false;
        private const string HOSItemGameObjectName = "HOS_ITEMS";
        private const string HOSRootGameObjectPath = "Scene/[0] Background/HOS_ROOT";

        [SerializeField]
        private GameObject m_hosItemprefab;

        private void Awake()
        {
            // Find with a slash path looks the object up by its place in the hierarchy, so
            // renaming any parent breaks the lookup.
            GameObject parent = GameObject.Find(HOSRootGameObjectPath);
            if (parent == null)
            {
                Logging.LogError("Failed to find HOS Root gameobject with path 'Scene/[0] Background/HOS_ROOT'");
                // On either failure the method returns before Destroy, so the loader's GameObject
                // stays in the scene.
                return;
            }

            GameObject obj = Instantiate(m_hosItemprefab) as GameObject;
            if (obj == null)
            {
                Logging.LogError("Failed to instantiate new HOSItem root gameobject");
                return;
            }
            obj.name = HOSItemGameObjectName;
            obj.SetParentTransformIdentityLocalTransforms(parent);

            Destroy(gameObject);
        }
    }
}
