/*
 * Shows map objects for every location up to and including a named one, and hides those of all
 * later locations, using array order as the unlock sequence. Objects whose name contains "_button"
 * are handled by toggling their MapLocationButton child instead.
 */
using UnityEngine;
using Belviro;

namespace HSecrets
{
    public class MapLocationUnlockLogic : MonoBehaviour
    {
        [System.Serializable]
        public class LocationUnlockDetails
        {
            public string LocationIdentifier;
            public GameObject[] ObjectsToShow;
        }

        #region Editor Variables

        [SerializeField]
        private LocationUnlockDetails[] m_locationUnlockDetails;

        #endregion Editor variables

        /// <summary>
        /// The flag is set inside the matching iteration before its objects are shown, so the named
        /// location itself counts as unlocked. For example, with entries A, B and C, unlocking B
        /// shows A's and B's objects and hides C's. An identifier that matches no entry shows
        /// everything.
        /// </summary>
        public void UnlockLocation(string locationIdentifier)
        {
            bool foundUnlockedLocation = false;
            foreach (LocationUnlockDetails locationUnlockDetails in m_locationUnlockDetails)
            {
                if (!foundUnlockedLocation)
                {
                    if (locationIdentifier == locationUnlockDetails.LocationIdentifier)
                    {
                        foundUnlockedLocation = true;
                    }

                    foreach (GameObject objectToShow in locationUnlockDetails.ObjectsToShow)
                        SetActivation(objectToShow, true);
                }
                else
                {
                    foreach (GameObject objectToShow in locationUnlockDetails.ObjectsToShow)
                        SetActivation(objectToShow, false);
                }
            }
        }

        private void SetActivation(GameObject gameObjectToSetActiveOn, bool isActive)
        {
            // Exported emitter buttons come into Unity with a prefab as the parent and all the scripts attached to a child object,
            // so for those the child holding the MapLocationButton is activated or deactivated instead.
            if (gameObjectToSetActiveOn.name.Contains("_button"))
            {
                MapLocationButton locationButton = gameObjectToSetActiveOn.GetComponentInChildrenIncludeInactive<MapLocationButton>();
                // If no MapLocationButton is found under a "_button" object, its activation is
                // left unchanged.
                if (locationButton != null)
                    locationButton.gameObject.SetActive(isActive);
            }
            else
                gameObjectToSetActiveOn.SetActive(isActive);
        }
    }
}
