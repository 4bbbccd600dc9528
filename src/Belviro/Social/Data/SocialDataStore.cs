/*
 * Persists SocialData through the PersistedDataStore base under the name RSSocialData at schema
 * version 17. The constructor only keeps the encoded key string. AddVersionUpdaters decodes that
 * string, installs the key and IV, then registers one updater for each version from 8 to 17. Each
 * updater is a lambda that parses the stored JSON into SocialData and serialises it back, wrapped
 * by one of three encryption helpers.
 */
using System;
using Belviro.Data;
using JsonFx.Json;

namespace Belviro.Social.Data
{
    public class SocialDataStore : PersistedDataStore<SocialData>
    {
        /// <summary>
        /// Encoded key string given by the caller; it is not decoded until AddVersionUpdaters runs.
        /// </summary>
        string m_dataStoreKey;

        public SocialDataStore(string dataStoreKey)
            : base(null)
        {
            m_dataStoreKey = dataStoreKey;
        }

        /// <summary>
        /// Current schema version; it matches the highest version registered in AddVersionUpdaters,
        /// 17.
        /// </summary>
        protected override int Version
        {
            get { return 17; }
        }

        protected override string DataHashCode
        {
            get { return @"SOCIAL_DATA_HASH_SALT_PLACEHOLDER"; }
        }

        protected override string Name
        {
            get { return @"RSSocialData"; }
        }

        protected override void AddVersionUpdaters()
        {
            // The IV is derived from the decoded key rather than supplied separately, and both are
            // set before any updater is added.
            var key = Belviro.Data.DataCypher.DecodeKey(m_dataStoreKey);
            var iv = Belviro.Data.DataCypher.GetSafeKey(key);

            SetKey(key, iv);

            // Versions 8, 10 and 11 only round-trip the JSON through SocialData, with no field
            // changes, under OldWrapEncryption.
            AddVersionUpdater(8, OldWrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            // Carries the older Facebook flag into CurrentlyLinkedFacebook. For example, data
            // saved with HasLinkedFacebook true comes out with CurrentlyLinkedFacebook true as
            // well.
            AddVersionUpdater(9, OldWrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    socialData.CurrentlyLinkedFacebook = socialData.HasLinkedFacebook;
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(10, OldWrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(11, OldWrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            // Version 12 is the only step wrapped with OldToNewWrapEncryption; every step from 13
            // on uses WrapEncryption.
            AddVersionUpdater(12, OldToNewWrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(13, WrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(14, WrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(15, WrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            AddVersionUpdater(16, WrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    return JSONSerialiserAlternative.AsString(socialData);
                }));

            // Same copy as version 9, but for Google Play and Twitter: each CurrentlyLinked flag
            // takes the value of its HasLinked counterpart.
            AddVersionUpdater(17, WrapEncryption(s =>
                {
                    SocialData socialData = JSONSerialiserAlternative.Parse<SocialData>(s);
                    socialData.CurrentlyLinkedGooglePlay = socialData.HasLinkedGooglePlay;
                    socialData.CurrentlyLinkedTwitter = socialData.HasLinkedTwitter;
                    return JSONSerialiserAlternative.AsString(socialData);
                }));
        }
    }
}
