using UnityEngine;
using Belviro;

namespace HSecrets
{
	/// <summary>
	/// Spawns each prefab in the list as a child, so the globals share this object's lifetime and
	/// position.
	/// </summary>
	public class HSecretsGlobals : MonoBehaviour
	{
		[ SerializeField ]
		private GameObject[] m_prefabbedGlobals;

		private void Awake()
		{
			// loop through prefabs and instantiate them a child of this object
			foreach ( GameObject prefabbedGlobal in m_prefabbedGlobals )
			{
				// skip if we have no prefab
				if ( prefabbedGlobal == null )
				{
					// Empty slots in the inspector array are allowed and ignored.
					continue;
				}

				// instantiate
				GameObject instance = GameObject.Instantiate( prefabbedGlobal, transform.position, transform.rotation ) as GameObject;
				if ( instance == null )
				{
					continue;
				}

				// name and parent
				instance.name = prefabbedGlobal.name;
				// Keeping the prefab's name (without the clone suffix) lets other code find the
				// instance with GameObject.Find by name.
				instance.transform.parent = transform;
			}
		}
	}
}
