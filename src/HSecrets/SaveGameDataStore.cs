/*
 * Stores the game's SaveGame through the generic persisted data store, at format version 68.
 * AddVersionUpdaters first sets the cipher key taken from the key string, then registers one
 * updater for each version from 39 to 68. Each updater parses the save as JSON, changes it in some
 * cases, and re-serialises it. Each one is wrapped in OldWrapEncryption, OldToNewWrapEncryption or
 * WrapEncryption, depending on its version. After an upgrade, PostUpgrade decrypts the result and
 * checks premium currency, energy and clues against the SettingData limits. It logs an
 * "InvalidSaveGame" telemetry event and throws if any limit is exceeded, and otherwise re-encrypts
 * the data.
 */
using Belviro;
using Belviro.Core;
using Belviro.Data;
using Belviro.Network.Analytics;
using System;
using System.Globalization;

namespace HSecrets
{
    public class SaveGameDataStore : PersistedDataStore<SaveGame>
    {
        /// <summary>
        /// Key string taken from the constructor; it is only read in AddVersionUpdaters, where it
        /// is decoded into the cipher key.
        /// </summary>
        private string m_dataStoreKey;

        /// <summary>
        /// The base constructor is given null, and the key is kept in a field of its own.
        /// </summary>
        public SaveGameDataStore(string key) : base(null)
        {
            m_dataStoreKey = key;
        }

        #region PersistedDataStore members

        protected override int Version
        {
            // Matches the highest updater registered below; a new updater number must go together
            // with a raise of this value.
            get { return 68; }
        }

        protected override string DataHashCode
        {
            get { return "DATA_HASH_CODE_PLACEHOLDER"; }
        }

        protected override string Name
        {
            get { return "HiddenSecretsSaveGame"; }
        }

        #endregion

        /// <summary>
        /// Used for a fresh save; Initialise runs before the object is returned, so callers never
        /// get an uninitialised SaveGame.
        /// </summary>
        protected override SaveGame CreateNew()
        {
            SaveGame saveGame = new SaveGame();

            saveGame.Initialise();

            return saveGame;
        }

        protected override void AddVersionUpdaters()
        {
            string dataStoreKey = m_dataStoreKey;               // COPY BECAUSE OF UNITY
            // The key text is turned into key bytes and a derived safe key, and both go to SetKey
            // before any updater is added.
            byte[] key = DataCypher.DecodeKey(dataStoreKey);
            byte[] safeKey = DataCypher.GetSafeKey(key);

            SetKey(key, safeKey);

            // Versions 39 to 51 all use OldWrapEncryption around a body that only parses and
            // re-serialises. Whatever such a version adds therefore comes from how SaveGame itself
            // parses and serialises, not from code here.
            AddVersionUpdater(39,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Abu
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(40,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Cleo
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(41,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Tut
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(42,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Collection
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(43, 
            OldWrapEncryption((string s) =>
            {
                //Paris Costume Unlock
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(44,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:French King
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(45,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:E.Hemingway
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(46,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:W.Hugo
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(47,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:NapoleanBonapart
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(48,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:UNESCO
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(49,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Eiffel
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(50,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:French_Coffee
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(51,
            OldWrapEncryption((string s) =>
            {
                //Add Statue:Croissant
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));
                        
            // Version 52 is the only step that uses OldToNewWrapEncryption; the steps from 53
            // onward use WrapEncryption. Along with the move between wrappers, this step runs the
            // same three limit checks as PostUpgrade.
            AddVersionUpdater(52, OldToNewWrapEncryption((string s) =>
            {
                // Get the save game data
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                SettingData settingData = SingletonManager.Get<SettingData>();
                TelemetryParams data;
                // The checks use a strict greater-than, so a balance equal to the maximum passes.
                // For example, with MaxPremiumCurrency at 1000, a save holding 1000 passes and one
                // holding 1001 fails.
                if (saveGame.PremiumCurrency > settingData.MaxPremiumCurrency)
                {
                    data = new TelemetryParams("ParamThatFailed", "PremiumCurrency");
                    data.Add("MaxLevel", settingData.MaxPremiumCurrency.ToString(CultureInfo.InvariantCulture));
                    HSecretsTelemetry.AddCurrentInGameCurrencyLevels(data, saveGame);
                    SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", data);
                    // Throwing aborts the upgrade, but only after the telemetry event, which
                    // records the failing field, its limit and the current currency levels.
                    throw new Exception("Detected invalid save game (PGC)");
                }

                // The checks run in a fixed order, so a save that is over the limit on several
                // fields reports only the first one, in the order currency, then energy, then
                // clues.
                if (saveGame.Energy > settingData.MaxTotalEnergy)
                {
                    data = new TelemetryParams("ParamThatFailed", "Energy");
                    data.Add("MaxLevel", settingData.MaxTotalEnergy.ToString(CultureInfo.InvariantCulture));
                    HSecretsTelemetry.AddCurrentInGameCurrencyLevels(data, saveGame);
                    SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", data);
                    throw new Exception("Detected invalid save game (Energy)");
                }

                if (saveGame.Clues > settingData.MaxClueLevel)
                {
                    data = new TelemetryParams("ParamThatFailed", "Clues");
                    data.Add("MaxLevel", settingData.MaxClueLevel.ToString(CultureInfo.InvariantCulture));
                    HSecretsTelemetry.AddCurrentInGameCurrencyLevels(data, saveGame);
                    SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", data);
                    throw new Exception("Detected invalid save game (Clues)");
                }
                
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(53, WrapEncryption((string s) =>
            {
                //Add Statue:Statue_Of_Liberty
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(54, WrapEncryption((string s) =>
            {
                //Add Statue:Broadway
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(55, WrapEncryption((string s) =>
            {
                //Add Statue:Women'sMarch
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(56, WrapEncryption((string s) =>
            {
                // Fix save games with an incorrect rounds played for ads value.
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);

                SettingData settingData = SingletonManager.Get<SettingData>();
                if (settingData != null)
                {
                    // The counter is overwritten, not adjusted. For example, with
                    // RoundsPlayedTillAdvert 5 and UpgradedUserExtraRounds 2, every upgraded save
                    // gets 3. If SettingData is missing, the save passes through with its old
                    // value.
                    saveGame.RoundsPlayedForAdverts = settingData.RoundsPlayedTillAdvert - settingData.UpgradedUserExtraRounds;	// Limits number of times round ad shown on upgrade.
                }

                return JSONSerialiserAlternative.AsString(saveGame);
            }));
            
            // Hands out the startup power-up counts from SettingData's power-up data to saves that
            // come from before this version.
            AddVersionUpdater(57, WrapEncryption((string s) =>
            {
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);

                SettingData settingData = SingletonManager.Get<SettingData>();
                if (settingData != null)
                {
                    SettingData.PowerUpData powerUpData = settingData.GetPowerUpData();
                    // Each of the seven types goes through IncreasePowerups, the same call the
                    // debug menu's "+" buttons use, so the existing stock is passed along rather
                    // than set.
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.TimeFreeze, powerUpData.TimeFreezeStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.HyperWatson, powerUpData.HyperWatsonStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.CleanerSweep, powerUpData.CleanerSweepStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.ExtraTime, powerUpData.ExtraTimeStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.TimeForScore, powerUpData.TimeForScoreStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.Boosted, powerUpData.BoostedComboStartupNumber);
                    saveGame.IncreasePowerups(PowerUps.PowerUpType.HeadStart, powerUpData.HeadStartStartupNumber);
                }

                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(58, WrapEncryption((string s) =>
            {
                //Add Statue:Gondola
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(59, WrapEncryption((string s) =>
            {
                //Add Statue:Pantheon
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(60, WrapEncryption((string s) =>
            {
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);

                // The only change this step makes is calling AddNewLocationStatusesForEgypt on the
                // parsed save before it is re-serialised; version 65 does the same for Italy.
                saveGame.AddNewLocationStatusesForEgypt();

                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(61, WrapEncryption((string s) =>
            {
                //Add Statue:Montreal
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(62, WrapEncryption((string s) =>
            {
                // Add Statue:Louvre
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(63, WrapEncryption((string s) =>
            {
                //Add Statue:Challenging Constiwhatsit
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(64, WrapEncryption((string s) =>
            {
                // Add Statue:Champagne
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(65, WrapEncryption((string s) =>
            {
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);

                saveGame.AddNewLocationStatusesForItaly();

                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(66, WrapEncryption((string s) =>
            {
                //Add Statue:Keats
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            AddVersionUpdater(67, WrapEncryption((string s) =>
            {
                // Statue
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));

            // Last registered step; its number equals Version, so a save already at 68 needs no
            // updater.
            AddVersionUpdater(68, WrapEncryption((string s) =>
            {
                // Statue
                SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(s);
                return JSONSerialiserAlternative.AsString(saveGame);
            }));
        }

        #region IPersistedDataStore members

        /// <summary>
        /// The input and the output are both encrypted: the data is decrypted here, parsed and
        /// checked, then encrypted again before it is returned.
        /// </summary>
        protected override string PostUpgrade(string data)
        {
            // version specific updaters don't understand encryption so need to decrypt
            if (System.String.IsNullOrEmpty(data)) throw new System.Exception("Detected invalid save game (empty string passed to PostUpgrade): " + GetLastCryptoError());
            // The empty check runs both before and after decryption, so both an empty input and a
            // failed decrypt throw, with the last crypto error added to the message.
            data = Decrypt(data);
            if (System.String.IsNullOrEmpty(data)) throw new System.Exception("Detected invalid save game (decrypt failed during PostUpgrade): " + GetLastCryptoError());

            // get the save game data
            SaveGame saveGame = JSONSerialiserAlternative.Parse<SaveGame>(data);
            SettingData settingData = SingletonManager.Get<SettingData>();
            TelemetryParams telemParams;
            // The same three limits as in the version 52 step, checked in the same order with the
            // same telemetry. Here they apply to every upgraded save, whatever version it started
            // from.
            if (saveGame.PremiumCurrency > settingData.MaxPremiumCurrency)
            {
                telemParams = new TelemetryParams("ParamThatFailed", "PremiumCurrency");
                // Invariant culture keeps the logged limit text the same whatever the device's
                // locale is.
                telemParams.Add("MaxLevel", settingData.MaxPremiumCurrency.ToString(CultureInfo.InvariantCulture));
                HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemParams, saveGame);
                SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", telemParams);
                throw new Exception("Detected invalid save game (PGC)");
            }

            if (saveGame.Energy > settingData.MaxTotalEnergy)
            {
                telemParams = new TelemetryParams("ParamThatFailed", "Energy");
                telemParams.Add("MaxLevel", settingData.MaxTotalEnergy.ToString(CultureInfo.InvariantCulture));
                HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemParams, saveGame);
                SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", telemParams);
                throw new Exception("Detected invalid save game (Energy)");
            }

            if (saveGame.Clues > settingData.MaxClueLevel)
            {
                telemParams = new TelemetryParams("ParamThatFailed", "Clues");
                telemParams.Add("MaxLevel", settingData.MaxClueLevel.ToString(CultureInfo.InvariantCulture));
                HSecretsTelemetry.AddCurrentInGameCurrencyLevels(telemParams, saveGame);
                SingletonManager.Get<Belviro.Network.Analytics.TelemetryManager>().LogEvent("InvalidSaveGame", telemParams);
                throw new Exception("Detected invalid save game (Clues)");
            }

            // The save is re-serialised from the parsed object, not from the decrypted input
            // string, before it is encrypted.
            data = JSONSerialiserAlternative.AsString(saveGame);
            data = Encrypt(data);

            return data;
        }

        #endregion
    }
}
