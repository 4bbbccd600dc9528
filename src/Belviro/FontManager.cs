using System;
using System.Collections;
using System.Collections.Generic;
using Belviro.Core;
using Belviro.Localisation;
using UnityEngine;

namespace Belviro
{
    /// <summary>
    /// Chooses the bitmap fonts for the current language (a language whose characters a font
    /// lacks gets a font of its own) and points labels at them. Each font set has a default font,
    /// fonts for particular languages and a reference font: labels made against the reference
    /// font follow it to whichever font it is set to replace with; labels holding one of the
    /// set's fonts directly are moved to the chosen one. The choice is made again when the
    /// language changes.
    /// </summary>
    public class FontManager : SingletonBehaviour
    {
        [Serializable]
        public class LanguageFont
        {
            /// <summary>
            /// The language code as LocalisationBehaviour.CurrentLanguageCode gives it, e.g. "zh".
            /// </summary>
            public string LanguageCode;
            public UIFont Font;
        }

        [Serializable]
        public class FontSet
        {
            public UIFont Reference;
            public UIFont Default;
            public LanguageFont[] LanguageFonts = new LanguageFont[0];
        }

        [SerializeField]
        private FontSet[] m_fontSets = new FontSet[0];

        private LocalisationBehaviour m_localisation;
        private string m_languageCode = string.Empty;

        public override IEnumerator CoroutineInitialise()
        {
            WaitingFor.SetIsWaitingFor<LocalisationBehaviour>();
            while (!SingletonManager.IsReady<LocalisationBehaviour>())
            {
                yield return null;
            }

            WaitingFor.SetIsWaitingFor<FontManager>();
            m_localisation = SingletonManager.Get<LocalisationBehaviour>();
            m_localisation.LocaleChanged += OnLocaleChanged;
            m_languageCode = m_localisation.CurrentLanguageCode;
            UpdateReferenceFonts();

            IsReady = true;
        }

        protected override void OnDestroy()
        {
            if (m_localisation != null)
            {
                m_localisation.LocaleChanged -= OnLocaleChanged;
                m_localisation = null;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Labels using a font of no known set are left as they are.
        /// </summary>
        public void UpdateFont(UILabel label)
        {
            UIFont font = label.bitmapFont;
            if (font == null)
            {
                return;
            }

            foreach (FontSet fontSet in m_fontSets)
            {
                if (fontSet == null)
                {
                    continue;
                }

                if (fontSet.Reference == font)
                {
                    font.replacement = GetChosenFont(fontSet);
                    return;
                }

                if (IsFontOfSet(fontSet, font))
                {
                    label.bitmapFont = GetChosenFont(fontSet);
                    return;
                }
            }
        }

        public void UpdateAllLabelsInScene()
        {
            foreach (UILabel label in FindObjectsOfType(typeof(UILabel)))
            {
                UpdateFont(label);
            }
        }

        private void OnLocaleChanged()
        {
            m_languageCode = m_localisation.CurrentLanguageCode;
            UpdateReferenceFonts();
            UpdateAllLabelsInScene();
        }

        private void UpdateReferenceFonts()
        {
            foreach (FontSet fontSet in m_fontSets)
            {
                if (fontSet != null && fontSet.Reference != null)
                {
                    fontSet.Reference.replacement = GetChosenFont(fontSet);
                }
            }
        }

        /// <summary>
        /// The set's font for the current language, else its default font.
        /// </summary>
        private UIFont GetChosenFont(FontSet fontSet)
        {
            if (fontSet.LanguageFonts != null)
            {
                foreach (LanguageFont languageFont in fontSet.LanguageFonts)
                {
                    if (languageFont != null && languageFont.Font != null && string.Equals(languageFont.LanguageCode, m_languageCode, StringComparison.OrdinalIgnoreCase))
                    {
                        return languageFont.Font;
                    }
                }
            }
            return fontSet.Default;
        }

        private static bool IsFontOfSet(FontSet fontSet, UIFont font)
        {
            if (fontSet.Default == font)
            {
                return true;
            }

            if (fontSet.LanguageFonts != null)
            {
                foreach (LanguageFont languageFont in fontSet.LanguageFonts)
                {
                    if (languageFont != null && languageFont.Font == font)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
