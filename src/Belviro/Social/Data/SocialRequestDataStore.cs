/*
 * Persists SocialRequestPersistedData under the name RSSocialRequestData at schema version 2. As
 * in the social data store, the constructor only keeps the key string. AddVersionUpdaters decodes
 * it, sets the key and a key-derived IV, and registers a single updater.
 */
using System;
using Belviro.Data;
using JsonFx.Json;

namespace Belviro.Social.Data
{
    public class SocialRequestDataStore : PersistedDataStore<SocialRequestPersistedData>
    {
        string m_dataStoreKey;

        public SocialRequestDataStore(string dataStoreKey) : base(null)
        {
            m_dataStoreKey = dataStoreKey;
        }

        protected override int Version
        {
            get { return 2; }
        }

        protected override string DataHashCode
        {
            get { return @"SOCIAL_REQUEST_DATA_HASH_SALT_PLACEHOLDER"; }
        }

        protected override string Name
        {
            get { return @"RSSocialRequestData"; }
        }

        protected override void AddVersionUpdaters()
        {
            var key = Belviro.Data.DataCypher.DecodeKey(m_dataStoreKey);
            var iv = Belviro.Data.DataCypher.GetSafeKey(key);

            SetKey(key, iv);

            // The only updater. It round-trips the JSON through SocialRequestPersistedData inside
            // WrapEncryption, with no field changes.
            AddVersionUpdater(2, WrapEncryption(s =>
                {
                    SocialRequestPersistedData socialRequestData = JSONSerialiserAlternative.Parse<SocialRequestPersistedData>(s);
                    return JSONSerialiserAlternative.AsString(socialRequestData);
                }));

        }

    }
}
