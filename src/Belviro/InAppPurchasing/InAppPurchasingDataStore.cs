using Belviro.Data;

namespace Belviro.InAppPurchasing
{
    /// <summary>
    /// Encrypted persisted store for InAppPurchasingData; the key string passed in is decoded when
    /// the store is first loaded.
    /// </summary>
    public class InAppPurchasingDataStore : PersistedDataStore<InAppPurchasingData>
    {
        string m_dataStoreKey;

        public InAppPurchasingDataStore(string dataStoreKey)
            : base(null)
        {
            m_dataStoreKey = dataStoreKey;
        }

        protected override int Version
        {
            get { return 1; }
        }

        protected override string DataHashCode
        {
            get { return @"IAP_DATA_HASH_SALT_PLACEHOLDER"; }
        }

        protected override string Name
        {
            get { return @"RSInAppPurchasingData"; }
        }

        protected override void AddVersionUpdaters()
        {
            // No updaters yet: only the key is set, before anything is decrypted.
            byte[] key = DataCypher.DecodeKey(m_dataStoreKey);
            byte[] safeKey = DataCypher.GetSafeKey(key);
            SetKey(key, safeKey);
        }
    }
}
