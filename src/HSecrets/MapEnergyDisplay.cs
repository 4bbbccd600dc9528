/*
 * Shows current energy on the map screen as a label, a fill bar and a countdown to the next energy
 * point. Initialise reads the capped maximum and caches two localised strings, and then UpdateUI
 * refreshes the widgets. Each widget is written only when its new text or value differs from a
 * cached copy, so repeated identical updates make no UI writes. Normal updates of the energy label
 * and bar can be paused and resumed, and SetLabel and SetFillBar stay public for direct calls. A
 * click sends a generic button event and notifies the mediator.
 */
using UnityEngine;
using System;
using Belviro;
using Belviro.Core;
using Belviro.Localisation;
using Belviro.GameEvents;

namespace HSecrets
{
    public class MapEnergyDisplay : MonoBehaviour
    {
        #region Editor Variables

        [SerializeField]
        private UILabel m_energyLabel;
        
        [SerializeField]
        private UILabel m_nextEnergyLabel;
        
        [SerializeField]
        private UISlider m_fillBar;

        [SerializeField]
        private UISprite m_energyIcon;

        #endregion Editor Variables
        
        #region Private Variables
        private MapMediator m_mediator;
        /// <summary>
        /// Capped maximum from the settings. A value of 0 or less turns off the "x/max" format and
        /// makes the bar show full.
        /// </summary>
        private int m_maxEnergyLevel = 0;

        /// <summary>
        /// The localised version of MAP_EnergyNext text.
        /// </summary>
        private string m_localisedNext = null;

        /// <summary>
        /// The localised version of MAP_EnergyFull text.
        /// </summary>
        private string m_localisedFull = null;

        /// <summary>
        /// Energy text value of the Energy Display in the Map Screen.
        /// </summary>
        private string m_energyLabelText = null;

        /// <summary>
        /// Next Energy text value of the Energy Display in the Map Screen.
        /// </summary>
        private string m_nextEnergyLabelText = null;

        /// <summary>
        /// Value bar fill value.
        /// </summary>
        private float m_fillBarValue = 0;

        /// <summary>
        /// Stops updating Energy and fill bar values in UpdateUI function.
        /// </summary>
        private bool m_areNormalLabelUpdatesDisabled = false;
        #endregion

        #region Public Methods


        public void Initialise(MapMediator mediator, int energy)
        {
            m_mediator = mediator;
            // Must run before UpdateUI does anything, because UpdateUI returns early until
            // m_mediator is set here.
            m_maxEnergyLevel = SingletonManager.Get<SettingData>().MaximumCappedEnergyLevel;

            // Cache the energy regen/full localisation text now, so that it doesn't need to be resolved everytime there's an update.
            m_localisedNext = SingletonManager.Get<LocalisationBehaviour>().GetText("MAP_EnergyNext");
            m_localisedFull = SingletonManager.Get<LocalisationBehaviour>().GetText("MAP_EnergyFull");

            // A null time leaves the next-energy label as authored on the first update.
            UpdateUI(energy, null);
        }
        
        private void OnDestroy()
        {
            m_mediator = null;
        }

        /// <summary>
        /// Clamps energy to 0 or more, and refreshes the energy label and bar unless they are
        /// paused. For the countdown label, a positive remaining time shows a countdown. A time of
        /// zero or less shows the full text only when energy is at or above a positive maximum. In
        /// every other case, including a null time, the label keeps its last text.
        /// </summary>
        public void UpdateUI(int energy, TimeSpan? timeToNextEnergy)
        {
            // Sometimes this gets called after the scene has been unloaded
            if (m_mediator == null)
                return;

            // For example, with a maximum of 5, an energy of -3 shows as "0/5" with an empty bar.
            if (energy < 0)
                energy = 0;

            if (m_areNormalLabelUpdatesDisabled == false)
            {
                SetLabel(energy);
                SetFillBar(energy);
            }

            // there is no next energy IF we are past/at whatever we deem to be the maximum energy.
            if (m_nextEnergyLabel != null)
            {
                bool next_energy_dirty = false;

                if (timeToNextEnergy != null)
                {
                    if (timeToNextEnergy.Value.TotalSeconds > 0)
                    {
                        // Total minutes: for 1h 5m 30s it gives 65, which makes a "65:30" style countdown.
                        int minutes = timeToNextEnergy.Value.Minutes + (timeToNextEnergy.Value.Hours * 60);
                        // The localised text receives total minutes as argument 0 and seconds as
                        // argument 1.
                        string next_label_text = string.Format(m_localisedNext, minutes, timeToNextEnergy.Value.Seconds);

                        // The cached text starts as null, so the first formatted text always
                        // counts as a change.
                        if (string.CompareOrdinal(next_label_text, m_nextEnergyLabelText) != 0)
                        {
                            next_energy_dirty = true;
                            m_nextEnergyLabelText = next_label_text;
                        }
                    }
                    else if (m_maxEnergyLevel > 0 && energy >= m_maxEnergyLevel)
                    {
                        // Reached only when time has run out and energy is at or above a positive
                        // maximum.
                        string full_label_text = m_localisedFull;
                        if (string.CompareOrdinal(full_label_text, m_nextEnergyLabelText) != 0)
                        {
                            next_energy_dirty = true;
                            m_nextEnergyLabelText = full_label_text;
                        }
                    }
                }

                if (next_energy_dirty)
                    m_nextEnergyLabel.text = m_nextEnergyLabelText;
            }
        }

        public void TemporarilyStopNormalLabelUpdates()
        {
            // While this is set, UpdateUI skips the energy label and fill bar but still refreshes
            // the countdown label.
            m_areNormalLabelUpdatesDisabled = true;
        }

        public void RestartNormalLabelUpdates()
        {
            m_areNormalLabelUpdatesDisabled = false;
        }

        public void SetLabel(int energy)
        {
            if (m_energyLabel != null)
            {
                bool energy_dirty = false;
                // With a maximum of 5: an energy of 3 shows "3/5", and 5 or 7 show "5" or "7".
                // With a maximum of 0 the plain number is shown.
                if (m_maxEnergyLevel > 0 && energy < m_maxEnergyLevel)
                {
                    string format = string.Format("{0}/{1}", energy, m_maxEnergyLevel);

                    if (string.CompareOrdinal(format, m_energyLabelText) != 0)
                    {
                        energy_dirty = true;
                        m_energyLabelText = format;
                    }
                }
                else
                {
                    string format = energy.ToString();
                    if (string.CompareOrdinal(format, m_energyLabelText) != 0)
                    {
                        energy_dirty = true;
                        m_energyLabelText = format;
                    }
                }

                if (energy_dirty)
                    m_energyLabel.text = m_energyLabelText;
            }
        }

        public void SetFillBar(int energy)
        {
            if (m_fillBar != null)
            {
                float fillValue = 0.0f;
                // The float cast avoids integer division. For example, 3 of 5 gives 0.6, whereas
                // integer division would give 0.
                if (m_maxEnergyLevel > 0 && energy < m_maxEnergyLevel)
                    fillValue = energy / (float)m_maxEnergyLevel;
                else
                    fillValue = 1.0f;

                // The cached value starts at 0, so a first fill of 0 leaves the slider at its
                // authored value.
                if (m_fillBarValue != fillValue)
                {
                    m_fillBarValue = fillValue;
                    m_fillBar.value = m_fillBarValue;
                }
            }
        }

        public Vector3 GetEnergyPosition()
        {
            return m_energyIcon.transform.position;
        }

        public void SendGameEvent(Enum eventType)
        {
            // If the router is not ready, no event is sent and a debug assertion names the event
            // instead.
            if (SingletonManager.IsReady<GameEventRouter>())
                SingletonManager.Get<GameEventRouter>().SendEvent(eventType, gameObject);
            else
                DebugUtils.Assert(false, string.Format("Attempted to SendGameEvent ({0}) before GameEventRouter was ready", eventType));
        }

        public void OnClick()
        {
            SendGameEvent(MapGameEvent.OtherGenericButtonPressed);
            // m_mediator is set only by Initialise and is cleared in OnDestroy.
            m_mediator.OnEnergyDisplayClicked(this);
        }

        #endregion
    }
}
