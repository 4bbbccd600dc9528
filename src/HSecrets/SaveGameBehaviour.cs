/*
 * Loads the persisted save game once its dependencies are ready, exposes it to the rest of the
 * game, and adds a debug-menu panel for editing its values. CoroutineInitialise polls the
 * player-prefs manager and then SettingData, one frame at a time, before it builds a
 * SaveGameDataStore from the serialized key and loads it. Data, LastModified and Save all go
 * through m_dataStore and cope with it still being null. The debug panel reads and changes the
 * loaded SaveGame directly, and its game/menu toggle supplies the flag passed to some of the
 * increase calls.
 */
using Belviro;
using Belviro.Core;
using RsDebugMenu;
using UnityEngine;

namespace HSecrets
{
    public class SaveGameBehaviour : SingletonBehaviour
    {
        /// <summary>
        /// Set in the Unity inspector; it is only read once, when it is handed to the
        /// SaveGameDataStore constructor.
        /// </summary>
        [SerializeField]
        private string m_dataStoreKey;
        /// <summary>
        /// Stays null until CoroutineInitialise reaches its load phase, which is why every accessor
        /// below checks it first.
        /// </summary>
        private SaveGameDataStore m_dataStore;
        /// <summary>
        /// Only the debug-menu toggle changes this; it is passed as the second argument to
        /// IncreasePremiumCurrency and IncreaseClues, but not to the energy or power-up calls.
        /// </summary>
        private bool m_InGame = false;

        /// <summary>
        /// Power-up types listed in the debug panel, in this order; ExtraTime and Boosted are not
        /// in the list, so the panel cannot edit them.
        /// </summary>
        private static PowerUps.PowerUpType[] DEBUG_PowerUpTypes = new PowerUps.PowerUpType[] { PowerUps.PowerUpType.TimeFreeze, PowerUps.PowerUpType.HyperWatson, PowerUps.PowerUpType.CleanerSweep, PowerUps.PowerUpType.TimeForScore, PowerUps.PowerUpType.HeadStart };
        
        public SaveGame Data
        {
            // Returns null before initialisation has created the store, so callers that run early
            // must allow for null.
            get { return m_dataStore == null ? null : m_dataStore.Data; }
        }

        public System.DateTime LastModified
        {
            // DateTime.MinValue is returned until the store exists, so comparisons made before
            // loading treat the save as older than any real time.
            get { return m_dataStore == null ? System.DateTime.MinValue : m_dataStore.LastModified; }
        }

        /// <summary>
        /// Runs in three phases that each wait for the previous one, because the data store's
        /// updaters and PostUpgrade read SettingData through SingletonManager.
        /// </summary>
        public override System.Collections.IEnumerator CoroutineInitialise()
        {
            Logging.Log("SaveGameBehaviour waiting ...");
            WaitingFor.SetIsWaitingFor<Belviro.Core.IPlayerPrefsManager>();
            // Yielding null waits one frame per check, so this loop spins for as long as the prefs
            // manager is not ready.
            while (!Belviro.Core.SingletonManager.IsReadyFromInterface<Belviro.Core.IPlayerPrefsManager>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SettingData>();
            while (!Belviro.Core.SingletonManager.IsReady<SettingData>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<SaveGameBehaviour>();
            Logging.Log("SaveGameBehaviour loading ...");
            // The store is created before the try block, so m_dataStore is non-null even when Load
            // throws.
            m_dataStore = new SaveGameDataStore(m_dataStoreKey);
            try
            {
                m_dataStore.Load();
                // IsReady is set only if Load returns normally; when loading throws, the singleton
                // is never marked ready.
                IsReady = true;
            }
            catch (System.Exception ex)
            {
                // The exception is logged and swallowed, so the coroutine still finishes and still
                // registers the debug menu.
                Logging.LogException(ex);
            }
            DebugMenuSubscribers.Register(OnDebugMenu);

            yield return null;
        }

        protected override void OnDestroy()
        {
            // Deregistering before the base teardown removes the callback so the menu stops
            // calling into this destroyed object.
            DebugMenuSubscribers.Deregister(OnDebugMenu);
            base.OnDestroy();
        }

        public void Save()
        {
            // Does nothing when called before initialisation has created the store.
            if (m_dataStore != null) m_dataStore.Save();
        }

        /// <summary>
        /// The event type, object and parameters are ignored; the whole panel is drawn inside one
        /// SectionBlock and only while its "Save Game" section is open.
        /// </summary>
        private void OnDebugMenu(System.Enum evtType, GameObject gObj, params object[] parameters)
        {
            using (var b = new Helpers.SectionBlock())
            {
                if (Helpers.SectionOpened("Save Game"))
                {
                    Helpers.Header("Game Mode");
                    Helpers.ShowProperty("Current State", m_InGame ? "In Game" : "In Menus");

                    // The button label names the mode the click switches to, not the current one.
                    if (Helpers.Button("Set In " + (!m_InGame ? "Game" : "Menu") + " Mode", 200f))
                    {
                        m_InGame = !m_InGame;
                    }

                    Helpers.Value("* Don't forget to check the correct state before applying changes below!");
                    Helpers.Space();
                    Helpers.Space();

                    DebugMenu_ShowCurrency();
                    DebugMenu_ShowEnergy();
                    DebugMenu_ShowClues();
                    DebugMenu_ShowPowerups();
                }
            }
        }

        private void DebugMenu_ShowCurrency()
        {
            Helpers.Header("Premium Currency");
            Helpers.ShowProperty("Current Balance", Data.PremiumCurrency.ToString("#,#"));
            Helpers.Space();

            GUILayout.BeginHorizontal();
            if (Helpers.Button("Set to Zero", 200f))
            {
                // Zeroes the balance by taking away the full current amount, read at the moment of
                // the click.
                Data.DecreasePremiumCurrency(Data.PremiumCurrency);
            }
            Helpers.Space();
            if (Helpers.Button("+10", 100f))
            {
                // Each amount button passes m_InGame, so the same click can be handled differently
                // in game mode and in menu mode.
                Data.IncreasePremiumCurrency(10, m_InGame);
            }
            if (Helpers.Button("+50", 100f))
            {
                Data.IncreasePremiumCurrency(50, m_InGame);
            }
            if (Helpers.Button("+100", 100f))
            {
                Data.IncreasePremiumCurrency(100, m_InGame);
            }
            if (Helpers.Button("+1,000", 100f))
            {
                Data.IncreasePremiumCurrency(1000, m_InGame);
            }
            GUILayout.EndHorizontal();
            Helpers.Space();
        }
        
        private void DebugMenu_ShowEnergy()
        {
            Helpers.Header("Energy");
            Helpers.ShowProperty("Current Energy Count", Data.Energy.ToString());
            Helpers.Space();

            GUILayout.BeginHorizontal();

            if (Helpers.Button("Clear Energy", 200f))
            {
                Data.DecreaseEnergy(Data.Energy);
            }
            Helpers.Space();
            if (Helpers.Button("+10", 100f))
            {
                // Energy is added through BuyEnergy rather than an increase method, and no mode
                // flag is passed.
                Data.BuyEnergy(10);
            }
            if (Helpers.Button("+50", 100f))
            {
                Data.BuyEnergy(50);
            }
            if (Helpers.Button("+100", 100f))
            {
                Data.BuyEnergy(100);
            }
            if (Helpers.Button("+999", 100f))
            {
                Data.BuyEnergy(999);
            }
            GUILayout.EndHorizontal();
            Helpers.Space();
        }

        private void DebugMenu_ShowClues()
        {
            Helpers.Header("Clues");
            Helpers.ShowProperty("Current Clue Count", Data.Clues.ToString());
            Helpers.Space();
            GUILayout.BeginHorizontal();
            if (Helpers.Button("Reset Clues", 200f))
            {
                // Clears clues by removing the current count, in the same way the currency and
                // energy resets work.
                Data.DecreaseClues(Data.Clues);
            }
            Helpers.Space();
            if (Helpers.Button("+1", 100f))
            {
                Data.IncreaseClues(1, m_InGame);
            }
            if (Helpers.Button("+5", 100f))
            {
                Data.IncreaseClues(5, m_InGame);
            }
            if (Helpers.Button("+10", 100f))
            {
                Data.IncreaseClues(10, m_InGame);
            }
            if (Helpers.Button("+20", 100f))
            {
                Data.IncreaseClues(20, m_InGame);
            }
            if (Helpers.Button("+50", 100f))
            {
                Data.IncreaseClues(50, m_InGame);
            }
            GUILayout.EndHorizontal();
            Helpers.Space();
        }

        private void DebugMenu_ShowPowerups()
        {
            Helpers.Header("Powerups");

            Helpers.Space();
            Helpers.Label("Powerups Available? : " + Data.ArePowerUpsAvailable());
            Helpers.Space();

            GUILayout.BeginVertical();

            // Each type gets two horizontal rows, a count label and then its buttons, all inside
            // the single vertical group opened above.
            foreach (var powerUpType in DEBUG_PowerUpTypes)
            {
                GUILayout.BeginHorizontal();
                // The count is read once per row before the buttons are drawn, so "Reset to 0"
                // subtracts the value shown on this pass.
                int currentNumber = Data.GetNumberOfPowerUpsAvaliable(powerUpType);
                Helpers.Space();
                Helpers.Label("Current number of " + powerUpType + " is " + currentNumber);
                Helpers.Space();
                GUILayout.EndHorizontal();

                GUILayout.BeginHorizontal();

                if (Helpers.Button("Reset to 0", 200f))
                {
                    Data.DecreasePowerups(powerUpType, currentNumber);
                }
                Helpers.Space();
                if (Helpers.Button("+1", 100f))
                {
                    Data.IncreasePowerups(powerUpType, 1);
                }
                if (Helpers.Button("+3", 100f))
                {
                    Data.IncreasePowerups(powerUpType,3);
                }
                if (Helpers.Button("+10", 100f))
                {
                    Data.IncreasePowerups(powerUpType, 10);
                }
                GUILayout.EndHorizontal();
                Helpers.Space();
            }

            GUILayout.EndVertical();
        }

    }
}
