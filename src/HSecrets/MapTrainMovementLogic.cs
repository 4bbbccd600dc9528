/*
 * Moves a map train or boat toward a location by setting its Animation clips to chosen normalised
 * times instead of playing them. Each entry pairs a location with an Animation and the normalised
 * time at which the vehicle reaches that location. Earlier entries are posed at their end and
 * hidden, later ones are posed at their start and hidden, and the named entry is shown and driven
 * from the previous entry's time to its own. MoveTrainToLocation runs this over a fixed duration
 * while aiming the camera at the vehicle, switches train or boat smoke at the ends, and finally
 * notifies the unlocked-state object.
 */
using UnityEngine;
using System.Collections;

namespace HSecrets
{
    public class MapTrainMovementLogic : MonoBehaviour
    {
        [System.Serializable]
        public class TrainMovementDetails
        {
            public string LocationName;
            public Animation TrainAnimation;
            /// <summary>
            /// Normalised animation time at which the vehicle has arrived at LocationName. It is
            /// also the start time for the next entry when both use the same Animation.
            /// </summary>
            public float AnimationTime;
        }

        #region Editor Variables

        [SerializeField]
        private TrainMovementDetails[] m_trainMovementDetails;

        [SerializeField]
        private GameObject m_trainSmokeRoot;
        
        [SerializeField]
        private ParticleSystem m_trainSmokeParticles;

        [SerializeField]
        private GameObject m_boatSmokeRoot;

        [SerializeField]
        private ParticleSystem m_boatSmokeParticlesFront;

        [SerializeField]
        private ParticleSystem m_boatSmokeParticlesMid;

        [SerializeField]
        private ParticleSystem m_boatSmokeParticlesRear;

        #endregion Editor variables

        #region Private Variables

        /// <summary>
        /// Fixed duration of every move. It is not serialised, so the inspector cannot change it.
        /// </summary>
        private float m_trainMoveTimeSeconds = 7.92f;
        /// <summary>
        /// Stored by MoveTrainToLocation and called when the movement coroutine ends.
        /// </summary>
        private MapLocationFullyUnlockedState m_locationFullyUnlockedState = null;

        #endregion Private Variables

        public void MoveTrainToLocation(string locationName, MapLocationFullyUnlockedState locationFullyUnlockedState, HOSCameraController cameraController)
        {
            m_locationFullyUnlockedState = locationFullyUnlockedState;
            StartCoroutine(MoveTrainToUnlockLocation(locationName, cameraController));
        }

        /// <summary>
        /// Each frame the ratio is elapsed time divided by 7.92; for example, after 3.96 seconds it
        /// is 0.5. Once the ratio reaches 1, the final pose is applied, and the notification
        /// follows when the loop exits.
        /// </summary>
        IEnumerator MoveTrainToUnlockLocation(string locationName, HOSCameraController cameraController)
        {
            // Earlier and later entries are reset only once, here, rather than every frame. Ratio
            // 0 also sets up the smoke.
            SetTrainMovementRatio(locationName, 0.0f, cameraController, true, true);

            float movementTimeSeconds = 0.0f;
            while (movementTimeSeconds < m_trainMoveTimeSeconds)
            {
                float movementRatio = movementTimeSeconds / m_trainMoveTimeSeconds;
                // While the ratio is strictly between 0 and 1 the smoke is left alone, so the
                // smoke started at ratio 0 keeps running.
                SetTrainMovementRatio(locationName, movementRatio, cameraController, true, false); 

                yield return new WaitForEndOfFrame();

                movementTimeSeconds += Time.deltaTime;
                movementRatio = movementTimeSeconds / m_trainMoveTimeSeconds;
                if (movementRatio >= 1.0f)
                {
                    movementRatio = 1.0f;

                    // Only a location name containing "entrance" keeps the vehicle visible on
                    // arrival. Otherwise the final call hides it and stops all smoke.
                    bool shouldShowTrain = locationName.Contains("entrance");
                    SetTrainMovementRatio(locationName, movementRatio, cameraController, shouldShowTrain, false);
                }
            }

            m_locationFullyUnlockedState.OnTrainArrivedAtLocation();
        }
        
        /// <summary>
        /// Sets every state to the given normalised time at full weight and samples once to pose
        /// the hierarchy. It then disables the states so the Animation does not advance by itself.
        /// The camera target is read after sampling, so it follows the posed mesh.
        /// </summary>
        private void SetTrainAnimationTime(Animation trainAnimation, float time, HOSCameraController cameraController)
        {
            foreach (AnimationState state in trainAnimation)
            {
                state.normalizedTime = time;
                state.weight = 1.0f;
                state.enabled = true;
            }
            trainAnimation.Sample();

            if (cameraController != null)
            {
                MeshFilter meshFilter = trainAnimation.gameObject.GetComponentInChildren<MeshFilter>();
                if (meshFilter != null)
                    cameraController.SetTargetPosition(meshFilter.gameObject.transform.position, false);
            }

            foreach (AnimationState state in trainAnimation)
            {
                state.enabled = false;
            }
        }

        public void SetTrainMovementRatio(string locationName, float movementRatio, HOSCameraController cameraController, bool shouldShowTrain, bool setPastAndFutureToo)
        {
            if (setPastAndFutureToo)
            {
                SetTrainMovementRatioForPreviousLocations(locationName);
                SetTrainMovementRatioForFutureLocations(locationName);
            }

            SetTrainMovementRatioForCurrentLocation(locationName, movementRatio, cameraController, shouldShowTrain);
        }

        private void SetTrainMovementRatioForPreviousLocations(string locationName)
        {
            foreach (TrainMovementDetails trainMovementDetails in m_trainMovementDetails)
            {
                // We only want to set train ratios for tracks in locations before the current one.
                if (locationName == trainMovementDetails.LocationName)
                    break;

                // Earlier entries are left posed at their end and inactive.
                SetTrainAnimationTime(trainMovementDetails.TrainAnimation, 1.0f, null);

                trainMovementDetails.TrainAnimation.gameObject.SetActive(false);
            }
        }

        private void SetTrainMovementRatioForFutureLocations(string locationName)
        {
            bool foundCurrentLocation = false;
            foreach (TrainMovementDetails trainMovementDetails in m_trainMovementDetails)
            {
                // We only want to set train ratios for tracks in locations after the current one.
                if (locationName == trainMovementDetails.LocationName)
                    foundCurrentLocation = true;
                else if (foundCurrentLocation)
                {
                    // Later entries are left posed at their start and inactive.
                    SetTrainAnimationTime(trainMovementDetails.TrainAnimation, 0.0f, null);
                    trainMovementDetails.TrainAnimation.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Depth-first search that checks target itself first and returns the first transform whose
        /// name matches exactly, or null if there is none.
        /// </summary>
        private Transform SearchForNamedNode(Transform target, string name) 
        {
            if (target.name == name)
            {
                return target;
            }     
            
            for (int i = 0; i < target.childCount; i++)
            {
                Transform result = SearchForNamedNode(target.GetChild(i), name);
                if (result != null)
                {
                    return result;
                }
            }
            return null; 
        }   

        private void SetTrainMovementRatioForCurrentLocation(string locationName, float movementRatio, HOSCameraController cameraController, bool shouldShowTrain)
        {
            Animation previousLocationAnimation = null;
            float previousLocationAnimationTime = 0.0f;

            foreach (TrainMovementDetails trainMovementDetails in m_trainMovementDetails)
            {
                // We only want to set train ratios for tracks in the currentlocation.
                if (locationName != trainMovementDetails.LocationName)
                {
                    // The loop breaks after the match, so only entries before it reach here, and
                    // this ends holding the immediately preceding entry.
                    previousLocationAnimation = trainMovementDetails.TrainAnimation;
                    previousLocationAnimationTime = trainMovementDetails.AnimationTime;
                    continue;
                }

                // A different Animation starts from 0, and the same Animation continues from the
                // previous entry's time. For example, with a previous time of 0.4, an own time of
                // 0.7 and a ratio of 0.5, the animation time is 0.4 + 0.5 × 0.3 = 0.55.
                if (previousLocationAnimation != trainMovementDetails.TrainAnimation)
                {
                    previousLocationAnimation = trainMovementDetails.TrainAnimation;
                    previousLocationAnimationTime = 0.0f;
                }

                trainMovementDetails.TrainAnimation.gameObject.SetActive(shouldShowTrain);

                if (shouldShowTrain)
                {
                    // Smoke is switched only at the exact endpoints. Both kinds are stopped first,
                    // so only the one that matches this vehicle is started again.
                    if (movementRatio == 0.0f || movementRatio == 1.0f)
                    {
                        m_trainSmokeParticles.Stop();
                        m_trainSmokeRoot.SetActive(false);

                        m_boatSmokeParticlesFront.Stop();
                        m_boatSmokeParticlesMid.Stop();
                        m_boatSmokeParticlesRear.Stop();
                        m_boatSmokeRoot.SetActive(false);

                        Transform trainNode = SearchForNamedNode(trainMovementDetails.TrainAnimation.transform, "GEO_train");
                        Transform boatNode = SearchForNamedNode(trainMovementDetails.TrainAnimation.transform, "GEO_boat");

                        Transform trainSmokeAttach = SearchForNamedNode(trainMovementDetails.TrainAnimation.transform, "LOC_smoke");

                        // Train smoke needs both GEO_train and LOC_smoke. Its root is re-parented
                        // to LOC_smoke with its local transform reset, so it moves with the
                        // animated node. Boat smoke is not re-parented.
                        if (trainNode != null && trainSmokeAttach != null)
                        {
                            // Attach smoke to node
                            m_trainSmokeRoot.transform.parent = trainSmokeAttach;
                            m_trainSmokeRoot.transform.localPosition = Vector3.zero;
                            m_trainSmokeRoot.transform.localRotation = Quaternion.identity;
                            m_trainSmokeRoot.transform.localScale = Vector3.one;

                            m_trainSmokeRoot.SetActive(true);
                            m_trainSmokeParticles.Play();
                        }
                        else if (boatNode != null)
                        {
                            m_boatSmokeRoot.SetActive(true);
                            m_boatSmokeParticlesFront.Play();
                            m_boatSmokeParticlesMid.Play();
                            m_boatSmokeParticlesRear.Play();
                        }
                    }
                }
                else
                {
                    // A hidden vehicle has all smoke stopped and disabled.
                    m_trainSmokeParticles.Stop();
                    m_trainSmokeRoot.SetActive(false);

                    m_boatSmokeParticlesFront.Stop();
                    m_boatSmokeParticlesMid.Stop();
                    m_boatSmokeParticlesRear.Stop();
                    m_boatSmokeRoot.SetActive(false);
                }

                float animationTimeEnd = trainMovementDetails.AnimationTime;
                float animationTime = previousLocationAnimationTime + (movementRatio * (animationTimeEnd - previousLocationAnimationTime));

                SetTrainAnimationTime(trainMovementDetails.TrainAnimation, animationTime, cameraController);
                
                // Only the first matching entry is driven.
                break;
            }
        }
    }
}
