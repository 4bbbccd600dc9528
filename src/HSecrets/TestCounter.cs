/*
 * Writes the seconds since startup, read from Time.time, into a label on every frame. An endless
 * coroutine started in Awake does the writing.
 */
using UnityEngine;
using System.Collections;

namespace HSecrets
{

public class TestCounter : MonoBehaviour
{
    [SerializeField]
    private UILabel m_testLabel;

    void Awake()
    {
        StartCoroutine(UpdateTimeLabelCoroutine());
    }

    IEnumerator UpdateTimeLabelCoroutine()
    {
        while(true)
        {
            if(m_testLabel != null)
            {
                m_testLabel.text = Time.time.ToString();
            }

            yield return null;
        }
    }
}

}
