/*
 * Animates a country being unlocked by walking an ordered array of per-country settings, so array
 * order defines unlock order. Entries before the named country are set fully unlocked, entries
 * after it are set locked, and the named entry gets a ratio that StartCountryUnlock raises from 0
 * to 1 over several frames. Each state change turns configured objects on or off, passes a
 * saturation value to each renderer, and can move the camera bounds to a country's widget.
 */
using UnityEngine;
using System.Collections;
using Belviro;

namespace HSecrets
{
    public class MapCountryUnlockLogic : MonoBehaviour
    {
        /// <summary>
        /// One country's entry: the identifier to match, the widget whose bounds the camera is
        /// limited to, the renderers that receive a saturation value, and the objects shown or
        /// hidden once the country is unlocked.
        /// </summary>
        [System.Serializable]
        public class CountryUnlockDetails
        {
            public string CountryIdentifier;
            public UIWidget BoundsWidget;
            public Renderer[] SaturatedMaterialRenderers;
            public GameObject[] ObjectsToShow;
            public GameObject[] ObjectsToHide;
        }

        #region Editor Variables

        [SerializeField]
        private HOSCameraController m_cameraController;

        [SerializeField]
        private CountryUnlockDetails[] m_countryUnlocks;

        /// <summary>
        /// Ratio gained per second. At 1.0 the unlock takes about one second, and at 0.5 about two
        /// seconds.
        /// </summary>
        [SerializeField]
        private float m_countryUnlockSpeed = 1.0f;

        #endregion Editor variables
        
        public void StartCountryUnlock(string countryIdentifier)
        {
            StartCoroutine(UnlockCountry(countryIdentifier));
        }

        /// <summary>
        /// Each frame the ratio rises by deltaTime times speed. For example, at 60 fps and speed 1
        /// it goes 0, 0.0167, 0.033 and so on. When a step passes 1, the ratio is clamped to 1 and
        /// applied once more so the final state lands exactly at 1, which is the value that
        /// switches the camera bounds.
        /// </summary>
        IEnumerator UnlockCountry(string countryIdentifier)
        {
            float unlockRatio = 0.0f;

            while (unlockRatio < 1.0f)
            {
                SetCountryUnlockRatio(countryIdentifier, unlockRatio);

                yield return new WaitForEndOfFrame();

                unlockRatio += Time.deltaTime * m_countryUnlockSpeed;
                if (unlockRatio > 1.0f)
                {
                    unlockRatio = 1.0f;

                    SetCountryUnlockRatio(countryIdentifier, unlockRatio);
                }
            }
        }

        /// <summary>
        /// Current runs last, so where one object appears in several entries, the current entry's
        /// setting is the one that stays. An identifier that matches no entry makes the
        /// previous-locations pass cover the whole array, so every country is set as unlocked.
        /// </summary>
        public void SetCountryUnlockRatio(string countryIdentifier, float unlockRatio)
        {
            SetCountryUnlockRatioForPreviousLocations(countryIdentifier);
            SetCountryUnlockRatioForFutureLocations(countryIdentifier);
            SetCountryUnlockRatioForCurrentLocation(countryIdentifier, unlockRatio);
        }

        private void SetMaterialSaturation(Renderer renderer, float saturation)
        {
        }

        /// <summary>
        /// Stops at the matching entry. Each earlier entry gets full saturation and its show/hide
        /// objects applied, and the last earlier entry that has a widget ends up setting the camera
        /// bounds.
        /// </summary>
        private void SetCountryUnlockRatioForPreviousLocations(string countryIdentifier)
        {
            foreach (CountryUnlockDetails countryUnlockDetails in m_countryUnlocks)
            {
                if (countryIdentifier == countryUnlockDetails.CountryIdentifier)
                    break;

                foreach (Renderer saturatedMaterialRenderer in countryUnlockDetails.SaturatedMaterialRenderers)
                {
                    SetMaterialSaturation(saturatedMaterialRenderer, 1.0f);
                }
                
                foreach (GameObject objectToShow in countryUnlockDetails.ObjectsToShow)
                    SetActivation(objectToShow, true);

                foreach (GameObject objectToHide in countryUnlockDetails.ObjectsToHide)
                    SetActivation(objectToHide, false);

                if (countryUnlockDetails.BoundsWidget != null)
                    m_cameraController.SetBoundsWidget(countryUnlockDetails.BoundsWidget);
            }
        }

        /// <summary>
        /// Entries after the match get the reverse of the unlocked state: saturation 0,
        /// ObjectsToShow turned off and ObjectsToHide turned on. The camera bounds are left alone.
        /// </summary>
        private void SetCountryUnlockRatioForFutureLocations(string countryIdentifier)
        {
            bool foundCurrentCountry = false;
            foreach (CountryUnlockDetails countryUnlockDetails in m_countryUnlocks)
            {
                if (countryIdentifier == countryUnlockDetails.CountryIdentifier)
                {
                    foundCurrentCountry = true;
                }
                else if (foundCurrentCountry)
                {
                    foreach (Renderer saturatedMaterialRenderer in countryUnlockDetails.SaturatedMaterialRenderers)
                    {
                        SetMaterialSaturation(saturatedMaterialRenderer, 0.0f);
                    }

                    foreach (GameObject objectToShow in countryUnlockDetails.ObjectsToShow)
                        SetActivation(objectToShow, false);

                    foreach (GameObject objectToHide in countryUnlockDetails.ObjectsToHide)
                        SetActivation(objectToHide, true);
                }
            }
        }

        /// <summary>
        /// Only the first matching entry is changed. Because the bounds widget is applied only at
        /// exactly 1.0, the camera keeps the previous country's bounds while the animation runs.
        /// </summary>
        private void SetCountryUnlockRatioForCurrentLocation(string countryIdentifier, float unlockRatio)
        {
            foreach (CountryUnlockDetails countryUnlockDetails in m_countryUnlocks)
            {
                if (countryIdentifier == countryUnlockDetails.CountryIdentifier)
                {
                    foreach (Renderer saturatedMaterialRenderer in countryUnlockDetails.SaturatedMaterialRenderers)
                    {
                        SetMaterialSaturation(saturatedMaterialRenderer, unlockRatio);
                    }

                    foreach (GameObject objectToShow in countryUnlockDetails.ObjectsToShow)
                        SetActivation(objectToShow, true);

                    foreach (GameObject objectToHide in countryUnlockDetails.ObjectsToHide)
                        SetActivation(objectToHide, false);

                    if (unlockRatio == 1.0f && countryUnlockDetails.BoundsWidget != null)
                        m_cameraController.SetBoundsWidget(countryUnlockDetails.BoundsWidget);

                    break;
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
                // If a "_button" object has no MapLocationButton under it, nothing is activated or
                // deactivated.
                if (locationButton != null)
                    locationButton.gameObject.SetActive(isActive);
            }
            else
                gameObjectToSetActiveOn.SetActive(isActive);
        }
    }
}
