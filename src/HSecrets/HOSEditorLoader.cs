/*
 * Gives an in-game, three-step picker for loading hidden-object scenes. Awake collects the names
 * of every scene file under the HSecrets/HOS asset folder. OnGUI then shows one phase at a time,
 * driven by three flags that only ever go from false to true. First it shows a button per scene,
 * then a button per game mode, which is written to the GameState singleton. Finally it loads the
 * chosen scene additively once.
 */
using System;
using System.IO;
using Belviro;
using Belviro.Core;
using UnityEngine;

namespace HSecrets
{
    public class HOSEditorLoader : MonoBehaviour
    {
        private string[] m_sceneFiles;

        private bool m_haveChosenLevelToLoad;
        private bool m_haveChosenGameMode;
        private bool m_haveStartedLevelLoad;

        private string m_chosenLevelName = string.Empty;

        private string m_HOSFolder = "HSecrets/HOS";

        private void Awake()
        {
            // Application.dataPath is the project's Assets folder in the editor, so the search
            // starts at Assets/HSecrets/HOS.
            var scenePath = Path.Combine(Application.dataPath, m_HOSFolder);

            // The search is recursive, so scenes in subfolders are listed too, and two scenes with
            // the same name in different folders give two identical buttons.
            m_sceneFiles = Directory.GetFiles(scenePath, "*.unity", SearchOption.AllDirectories);            
            for (var i = 0; i < m_sceneFiles.Length; i++)
            {
                m_sceneFiles[i] = Path.GetFileNameWithoutExtension(m_sceneFiles[i]);
                if (m_sceneFiles[i] == "HOS_BaseScene")
                {
                    // The base scene is blanked rather than removed so the array keeps its length,
                    // and OnGUI skips empty entries.
                    m_sceneFiles[i] = string.Empty;
                }
                else
                {
                    Belviro.Logging.LogWarning(m_sceneFiles[i]);
                }
            }
        }

        private void OnGUI()
        {
            // OnGUI can run several times per frame; each phase reads only the flags, so a button
            // press takes effect on the next pass.
            if (!m_haveChosenLevelToLoad)
            {
                GUILayout.BeginArea(new Rect(100, 100, Screen.width - 100, Screen.height - 100));
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();
                // i counts only the buttons actually drawn. After every fourth one the current row
                // is closed and a new one opened, so nine scenes give rows of 4, 4 and 1.
                int i = 0;
                foreach (string fileString in m_sceneFiles)
                {
                    if (!string.IsNullOrEmpty(fileString))
                    {
                        if (GUILayout.Button(fileString))
                        {
                            m_haveChosenLevelToLoad = true;
                            m_chosenLevelName = fileString;
                        }

                        i++;
                        if (i != 0 && i % 4 == 0)
                        {
                            GUILayout.FlexibleSpace();
                            GUILayout.EndHorizontal();
                            GUILayout.FlexibleSpace();
                            GUILayout.BeginHorizontal();
                            GUILayout.FlexibleSpace();
                        }
                    }
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndArea();
            }
            else if (!m_haveChosenGameMode)
            {
                GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.FlexibleSpace();

                Array gameModes = Enum.GetValues(typeof(HOSMediator.GameMode));
                foreach (object gameMode in gameModes)
                {
                    // Unchanged is left off the list, so only real modes can be picked.
                    if ((int)gameMode == (int)HOSMediator.GameMode.Unchanged)
                    {
                        continue;
                    }

                    if (GUILayout.Button(gameMode.ToString()))
                    {
                        m_haveChosenGameMode = true;
                        SingletonManager.Get<GameState>().GameMode = (HOSMediator.GameMode)gameMode;
                    }
                }

                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndArea();

            }
            else if (!m_haveStartedLevelLoad)
            {
                // The flag is set before the load so later OnGUI passes never request the same
                // scene again.
                m_haveStartedLevelLoad = true;

                // Additive loading keeps this loader's scene alive and adds the chosen scene's
                // objects alongside it.
                Application.LoadLevelAdditive(m_chosenLevelName);
            }
        }
    }
}
