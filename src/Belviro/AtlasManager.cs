using System;
using System.Collections;
using System.Collections.Generic;
using Belviro.Core;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Chooses between the SD and HD versions of the game's atlases, by the resolution the build
    /// was made for, and points sprites at the chosen version. Each atlas set has its two versions
    /// and a reference atlas: sprites made against the reference atlas follow it to whichever
    /// version it is set to replace with (UpdateReferencedAtlasFor); sprites holding one of the
    /// versions directly are moved to the chosen one (UpdateSprite).
    /// </summary>
    public class AtlasManager : SingletonBehaviour
    {
        [Serializable]
        public class AtlasSet
        {
            public UIAtlas Reference;
            public UIAtlas SD;
            public UIAtlas HD;
        }

        [SerializeField]
        private AtlasSet[] m_atlasSets = new AtlasSet[0];

        private bool m_isUsingHDTextures;

        /// <summary>
        /// The reference atlases pointed at a version, until ClearReferencedAtlases.
        /// </summary>
        private readonly List<UIAtlas> m_referencedAtlases = new List<UIAtlas>();

        public bool IsUsingHDTextures
        {
            get { return m_isUsingHDTextures; }
        }

        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<ApplicationSettingsBehaviour>();
            while (!SingletonManager.IsReady<ApplicationSettingsBehaviour>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<AtlasManager>();
            m_isUsingHDTextures = SingletonManager.Get<ApplicationSettingsBehaviour>().ApplicationSettings.resolution == Resolution.HD;
            Logging.Log("AtlasManager: Using " + (m_isUsingHDTextures ? "HD" : "SD") + " atlases");

            IsReady = true;
        }

        /// <summary>
        /// Sprites using an atlas of no known set are left as they are.
        /// </summary>
        public void UpdateSprite(UISprite sprite)
        {
            UIAtlas atlas = sprite.atlas;
            if (atlas == null)
            {
                return;
            }

            foreach (AtlasSet atlasSet in m_atlasSets)
            {
                if (atlasSet == null)
                {
                    continue;
                }

                if (atlasSet.Reference == atlas)
                {
                    UpdateReferencedAtlasFor(atlas);
                    return;
                }

                if (atlasSet.SD == atlas || atlasSet.HD == atlas)
                {
                    sprite.atlas = GetChosenVersion(atlasSet);
                    return;
                }
            }
        }

        /// <summary>
        /// Points the reference atlas at the chosen version of its set.
        /// </summary>
        public void UpdateReferencedAtlasFor(UIAtlas referenceAtlas)
        {
            foreach (AtlasSet atlasSet in m_atlasSets)
            {
                if (atlasSet != null && atlasSet.Reference == referenceAtlas)
                {
                    referenceAtlas.replacement = GetChosenVersion(atlasSet);
                    if (!m_referencedAtlases.Contains(referenceAtlas))
                    {
                        m_referencedAtlases.Add(referenceAtlas);
                    }
                    return;
                }
            }

            Logging.LogWarning("AtlasManager: " + referenceAtlas.name + " is not the reference atlas of any atlas set");
        }

        public void UpdateAllSpritesInScene()
        {
            foreach (UISprite sprite in FindObjectsOfType(typeof(UISprite)))
            {
                UpdateSprite(sprite);
            }
        }

        /// <summary>
        /// Lets go of the versions the reference atlases point at, so their textures can be
        /// unloaded (which this does itself if asked to).
        /// </summary>
        public void ClearReferencedAtlases(bool unloadUnusedAssets)
        {
            foreach (UIAtlas referenceAtlas in m_referencedAtlases)
            {
                if (referenceAtlas != null)
                {
                    referenceAtlas.replacement = null;
                }
            }
            m_referencedAtlases.Clear();

            if (unloadUnusedAssets)
            {
                Resources.UnloadUnusedAssets();
            }
        }

        private UIAtlas GetChosenVersion(AtlasSet atlasSet)
        {
            return m_isUsingHDTextures ? atlasSet.HD : atlasSet.SD;
        }
    }
}
