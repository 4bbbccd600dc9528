namespace Belviro
{
    using System;
    using UnityEngine;

    /// <summary>
    /// A scene, named as Application.LoadLevel takes it.
    /// </summary>
    [Serializable]
    public class LevelReference
    {
        [SerializeField]
        private string m_sceneName;

        public string SceneName
        {
            get { return this.m_sceneName; }
            set { this.m_sceneName = value; }
        }
    }
}
