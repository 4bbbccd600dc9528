/*
 * Spreads a fixed number of prefab clones as children along local x between start and end, each
 * with a random speed and scale, then drifts them right every frame. A cloud that passes the end
 * jumps back to the start, so the band keeps scrolling. Awake builds the list that Update walks,
 * and the y heights repeat through the serialized array.
 */
using UnityEngine;
using System.Collections.Generic;

namespace HSecrets
{
    public class MapCloudSingle : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_prefab;

        [SerializeField]
        private float[] m_yPositions;

        [SerializeField]
        private int m_cloudCount = 30;

        [SerializeField]
        private float m_startX = -1700.0f;

        [SerializeField]
        private float m_endX = 13000.0f;

        [SerializeField]
        private float m_minSpeed = 50;

        [SerializeField]
        private float m_maxSpeed = 60;

        [SerializeField]
        private float m_minScale = 0.7f;

        [SerializeField]
        private float m_maxScale = 1.0f;

        private class CloudInstance
        {
            public GameObject Cloud;
            public float Speed;
        }

        private List<CloudInstance> m_cloudInstances = new List<CloudInstance>();

        void Awake()
        {
            // Gives each cloud an equal slot: with the defaults, (13000 - (-1700)) / 30 = 490
            // units per cloud.
            float cloudSpacing = (m_endX - m_startX) / m_cloudCount;
            float currentX = m_startX;
            // Jitter is at most 60% of a slot (294 with the defaults), so each cloud stays inside
            // its own slot at spawn.
            float randomX = cloudSpacing * 0.6f;

            for (int i=0; i < m_cloudCount; ++i)
            {
                GameObject clone = GameObject.Instantiate(m_prefab) as GameObject;
                clone.transform.parent = transform;

                CloudInstance ci = new CloudInstance();
                ci.Cloud = clone;
                // Speed is fixed for the cloud's life, so clouds drift apart over time.
                ci.Speed = Random.Range(m_minSpeed, m_maxSpeed);

                clone.transform.localScale = Vector3.one * Random.Range(m_minScale, m_maxScale);

                Vector3 pos = Vector3.zero;
                // With the defaults, cloud 0 lands between -1700 and -1406, cloud 1 between -1210
                // and -916.
                pos.x = currentX + Random.Range(0, randomX);
                // Needs at least one entry. With three heights, clouds 0, 1, 2 and 3 use heights
                // 0, 1, 2 and 0.
                pos.y = m_yPositions[i % m_yPositions.Length];

                clone.transform.localPosition = pos;

                currentX += cloudSpacing;

                m_cloudInstances.Add(ci);
            }
        }

        void Update()
        {
            foreach(CloudInstance ci in m_cloudInstances)
            {
                Vector3 pos = ci.Cloud.transform.localPosition;
                pos += Vector3.right * ci.Speed * Time.deltaTime;
                // Resets to exactly the start, dropping any overshoot, rather than wrapping by the
                // excess.
                if (pos.x > m_endX)
                    pos.x = m_startX;

                ci.Cloud.transform.localPosition = pos;
            }
        }
    }
}
