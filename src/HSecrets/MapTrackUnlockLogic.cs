/*
 * Draws railway tracks as progressively unlocked by setting a "_TrackCutOff" float on each track
 * renderer's material. Tracks are grouped into ordered per-location sequences. Sequences before
 * the named location get a cutoff of 1, those after it get 0, and the named location's tracks fill
 * one after another in proportion to an unlock ratio. A track that uses the same renderer as the
 * track before it continues from that track's cutoff instead of from zero.
 */
using UnityEngine;

namespace HSecrets
{
    public class MapTrackUnlockLogic : MonoBehaviour
    {
        [System.Serializable]
        public class TrackUnlockDetails
        {
            public Renderer TrackRenderer;
            /// <summary>
            /// Cutoff this track reaches when fully unlocked. It is also the start point for the
            /// next track when that track uses the same renderer.
            /// </summary>
            public float UnlockCutOff;
        }

        [System.Serializable]
        public class TrackUnlockSequence
        {
            public string LocationName;
            public TrackUnlockDetails[] TrackUnlocks;
        }

        #region Editor Variables

        [SerializeField]
        private TrackUnlockSequence[] m_trackUnlockSequences;

        #endregion Editor variables
        
        /// <summary>
        /// Current runs last, so its interpolated values override the 1 or 0 written by the earlier
        /// passes on any shared renderer.
        /// </summary>
        public void SetTrackUnlockRatio(string locationName, float unlockRatio)
        {
            SetTrackUnlockRatioForPreviousLocations(locationName);
            SetTrackUnlockRatioForFutureLocations(locationName);
            SetTrackUnlockRatioForCurrentLocation(locationName, unlockRatio);
        }

        private void SetTrackCutOff(Renderer renderer, float cutoff)
        {
            // Renderer.material gives a per-renderer material instance, so this cutoff does not
            // change other renderers that share the same material asset.
            renderer.material.SetFloat("_TrackCutOff", cutoff);
        }

        private void SetTrackUnlockRatioForPreviousLocations(string locationName)
        {
            foreach (TrackUnlockSequence trackUnlockSequence in m_trackUnlockSequences)
            {
                // We only want to set cutoffs for tracks in locations before the current one.
                if (locationName == trackUnlockSequence.LocationName)
                    break;

                foreach (TrackUnlockDetails trackUnlockDetails in trackUnlockSequence.TrackUnlocks)
                {
                    SetTrackCutOff(trackUnlockDetails.TrackRenderer, 1.0f);
                }
            }
        }

        private void SetTrackUnlockRatioForFutureLocations(string locationName)
        {
            bool foundCurrentLocation = false;
            foreach (TrackUnlockSequence trackUnlockSequence in m_trackUnlockSequences)
            {
                // We only want to set cutoffs for tracks in locations after the current one.
                if (locationName == trackUnlockSequence.LocationName)
                    foundCurrentLocation = true;
                else if (foundCurrentLocation)
                {
                    foreach (TrackUnlockDetails trackUnlockDetails in trackUnlockSequence.TrackUnlocks)
                    {
                        SetTrackCutOff(trackUnlockDetails.TrackRenderer, 0.0f);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the range 0 to 1 evenly across the location's tracks. For example, with 4 tracks
        /// and a ratio of 0.6: tracks 0 and 1 (windows ending 0.25 and 0.5) are set to their full
        /// cutoff. Track 2 (window 0.5 to 0.75) gets trackRatio (0.6-0.5)/0.25 = 0.4, so its cutoff
        /// is previous + 0.4 × (own − previous). Track 3 starts at 0.75, which is above 0.6, so the
        /// loop stops.
        /// </summary>
        private void SetTrackUnlockRatioForCurrentLocation(string locationName, float unlockRatio)
        {
            Renderer previousLocationRenderer = null;
            float previousLocationCutOff = 0.0f;

            foreach (TrackUnlockSequence trackUnlockSequence in m_trackUnlockSequences)
            {
                // We only want to set cutoffs for tracks in the currentlocation.
                if (locationName != trackUnlockSequence.LocationName)
                {
                    // Because the outer loop breaks after the match, only earlier sequences reach
                    // here, and this ends holding the last track of the location just before the
                    // current one.
                    foreach (TrackUnlockDetails trackUnlockDetails in trackUnlockSequence.TrackUnlocks)
                    {
                        previousLocationRenderer = trackUnlockDetails.TrackRenderer;
                        previousLocationCutOff = trackUnlockDetails.UnlockCutOff;
                    }
                    continue;
                }

                float trackCount = trackUnlockSequence.TrackUnlocks.Length;
                float trackIndex = 0.0f;
                foreach (TrackUnlockDetails trackUnlockDetails in trackUnlockSequence.TrackUnlocks)
                {
                    float unlockTimeStart = trackIndex / trackCount;
                    float unlockTimeEnd = (trackIndex + 1.0f) / trackCount;

                    trackIndex++;
                    
                    // A ratio exactly equal to the window end falls to the branch below with
                    // trackRatio 1, which produces the same full cutoff.
                    if (unlockRatio > unlockTimeEnd)
                    {
                        SetTrackCutOff(trackUnlockDetails.TrackRenderer, trackUnlockDetails.UnlockCutOff);

                        previousLocationRenderer = trackUnlockDetails.TrackRenderer;
                        previousLocationCutOff = trackUnlockDetails.UnlockCutOff;
                    }
                    else if (unlockRatio >= unlockTimeStart)
                    {
                        // A different renderer starts from 0. The same renderer carries on from
                        // the previous track's cutoff.
                        if (previousLocationRenderer != trackUnlockDetails.TrackRenderer)
                        {
                            previousLocationRenderer = trackUnlockDetails.TrackRenderer;
                            previousLocationCutOff = 0.0f;
                        }

                        float trackRatio = (unlockRatio - unlockTimeStart) / (unlockTimeEnd - unlockTimeStart);
                        float currentLocationCutOff = trackUnlockDetails.UnlockCutOff;
                        float cutOff = previousLocationCutOff + (trackRatio * (currentLocationCutOff - previousLocationCutOff));

                        SetTrackCutOff(trackUnlockDetails.TrackRenderer, cutOff);
                    }
                    // This check means that tracks get unlocked in order, rather than unlocking later ones first and setting them all to zero.
                    else
                        break;
                }
                // Only the first matching sequence is processed.
                break;
            }
        }
    }
}
