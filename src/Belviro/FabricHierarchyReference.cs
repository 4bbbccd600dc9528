/*
 * Serializable holder for one inspector-set string path, read and written through a plain get/set
 * property.
 */
namespace Belviro
{
    using System;
    using UnityEngine;

    [Serializable]
    public class FabricHierarchyReference
    {
        [SerializeField]
        private string m_path;

        public string Path
        {
            get { return this.m_path; }
            set { this.m_path = value; }
        }
    }

    // End of FabricHierarchyReference.cs
}
