/*
 * Keeps a fixed set of GameObject instances made from one prefab and hands them out and takes them
 * back instead of creating and destroying them. Initialise must run first, because it creates both
 * lists. Objects move between a reserve list, where they are inactive, and an active list. When
 * the reserve is empty, nothing new is created.
 */
using System;
using System.Collections.Generic;
using Belviro;
using UnityEngine;

namespace HSecrets
{
    public class HOSGameObjectPool
    {
        List<GameObject> m_ActivePool;
        List<GameObject> m_ReservePool;

        /// <summary>
        /// Each instance is parented under root at local zero with unit scale and starts inactive,
        /// so a capacity of 0 leaves the pool empty.
        /// </summary>
        public void Initialise(int capacity, GameObject prefab, GameObject root)
        {
            m_ActivePool = new List<GameObject>();
            m_ReservePool = new List<GameObject>();

            for (int i = 0; i < capacity; ++i)
            {
                GameObject poolObject = UnityEngine.Object.Instantiate(prefab) as GameObject;

                poolObject.transform.parent = root.transform;
                poolObject.transform.localPosition = Vector3.zero;
                poolObject.transform.localScale = Vector3.one;

                poolObject.SetActive(false);

                m_ReservePool.Add(poolObject);
            }
        }

        public GameObject GetObjectFromPool()
        {
            return GetObjectFromPool(true);
        }

        public GameObject GetObjectFromPool(bool shouldActivate)
        {
            if (m_ReservePool.Count > 0)
            {
                // Taking from the end of the list makes this last-in, first-out and avoids
                // shifting the list on removal.
                int availableObjectIndex = m_ReservePool.Count - 1;

                GameObject availableObject = m_ReservePool[availableObjectIndex];

                m_ReservePool.RemoveAt(availableObjectIndex);
                m_ActivePool.Add(availableObject);

                // Passing false lets the caller set the object up before it becomes visible.
                if (shouldActivate)
                {
                    availableObject.SetActive(true);    
                }
                
                return availableObject;
            }
            else
            {
                Logging.LogError("Object Pool has no spare objects! - The pool capacity probably needs to be increased");
                // Callers must handle null here.
                return null;
            }           
        }

        public void ReturnToPool(GameObject gameObject)
        {
            gameObject.SetActive(false);
            // Any iTween components on the object or its children, including inactive ones, are
            // destroyed so an old tween does not carry over when the object is reused.
            var tweens = gameObject.GetComponents<iTween>();
            foreach(var tween in tweens) GameObject.Destroy(tween);
            tweens = gameObject.GetComponentsInChildren<iTween>(true);
            foreach(var tween in tweens) GameObject.Destroy(tween);

            m_ActivePool.Remove(gameObject);
            // The Contains check means returning the same object twice still leaves only one
            // reserve entry.
            if (!m_ReservePool.Contains(gameObject))
            {
                m_ReservePool.Add(gameObject);
            }
        }
    }
}
