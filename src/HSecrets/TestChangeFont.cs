/*
 * Loads the localised text table for each listed language from Resources and collects every
 * character the tables use. It sorts those characters and writes them as one string into a default
 * label and into every font label. An immediate-mode toggle shows one button per font label.
 * Pressing a button shows that label and hides the others, so each font can be checked against the
 * full character set.
 */
using UnityEngine;
using System.Collections.Generic;
using Belviro.Localisation;

namespace HSecrets
{
public class TestChangeFont : MonoBehaviour
{
    [SerializeField]
    private UILabel m_defaultFont;

    [SerializeField]
    private UILabel[] m_fonts;

    bool m_showButtons = false;

    private Dictionary<string, NamedTextTable> m_namedTextTables = new Dictionary<string, NamedTextTable>();
    private List<char> m_uniqueCharacters = new List<char>();


    /// <summary>
    /// Each identifier names a Resources asset in LoadLocale, for example "fr" loads
    /// "fr.namedtext".
    /// </summary>
    static string[] LanguageIdentifiers = new string[]{"en", "fr", "it", "de", "es", "zh", "ru", "pt-BR"};
    

    void Awake()
    {
        foreach(string languageIdentifier in LanguageIdentifiers)
        {
            NamedTextTable namedTextTable = LoadLocale(languageIdentifier);
            if(namedTextTable != null)
            {
                m_namedTextTables.Add(languageIdentifier, namedTextTable);
            }
            // Runs even when the table failed to load, so null can be passed here. Only loaded
            // tables are added to the dictionary.
            LocalisationHelper.CollectCharactersFor(namedTextTable, m_uniqueCharacters);
        }

        // Order them
        m_uniqueCharacters.Sort();

        // Test: Display everything
        {
            // The characters come out in sorted order, so the same glyph set always gives the same
            // string.
            string contentsText = new string(m_uniqueCharacters.ToArray());

            // Display and show someone the result
            if(m_defaultFont != null)
            {
                m_defaultFont.text = contentsText;
                m_defaultFont.gameObject.SetActive(true);
            }

            foreach(UILabel fontLabel in m_fonts)
            {
                fontLabel.text = contentsText;
            }

            // Passing null hides every font label, so at startup only the default label is
            // switched on.
            ShowFont(null);
        }
    }

    void OnGUI()
    {
        GUILayout.Space(300.0f);
        m_showButtons = GUILayout.Toggle(m_showButtons, "Toggle Buttons");
        if(m_showButtons)
        {
            GUILayout.BeginHorizontal();
            {
                foreach(UILabel fontLabel in m_fonts)
                {
                    if(GUILayout.Button(fontLabel.name))
                    {
                        ShowFont(fontLabel);
                    }
                }
            }
            GUILayout.EndHorizontal();
        }
    }

    void ShowFont(UILabel fontLabelToDisplay)
    {
        foreach(UILabel fontLabel in m_fonts)
        {
            // A label is hidden unless it is the requested one. The requested label is then
            // activated below, even if it was inactive before.
            if(fontLabel != fontLabelToDisplay)
            {
                fontLabel.gameObject.SetActive(false);
            }
        }

        if(fontLabelToDisplay != null)
        {
            fontLabelToDisplay.gameObject.SetActive(true);
        }
    }

    NamedTextTable LoadLocale(string languageIdentifier)
    {
        // The as cast gives null when the asset is missing or has another type.
        NamedTextTable namedTextTable = Resources.Load(languageIdentifier + ".namedtext") as NamedTextTable;
        return namedTextTable;
    }
}

}
