using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Belviro.Core;

namespace HSecrets
{
    /// <summary>
    /// The hint system (Watson). Once activated its meter fills over the refill time; when full,
    /// Watson appears and a tap on him lays a trail of paw prints from him to the item the player
    /// is looking for. The prints stay until that item is tapped, and then the meter fills again.
    /// A full meter left unused is pulsed again after each reminder time. With the Hyper Watson
    /// power-up the meter fills in the power-up's charge time and the prints come at its pace.
    /// </summary>
    public class HOSHintMeter : HOSHUDDisplay
    {
        [SerializeField]
        private UISprite m_meterFillSprite;

        /// <summary>
        /// Shown only while the meter is full.
        /// </summary>
        [SerializeField]
        private GameObject m_watsonObject;

        [SerializeField]
        private GameObject m_pawPrintPrefab;

        [SerializeField]
        private int m_numberOfPawPrints = 8;

        [SerializeField]
        private float m_timeBetweenPawPrints = 0.15f;

        private HOSMediator m_mediator;
        private bool m_isActive = false;
        private bool m_isFull = false;
        private bool m_isShowingHint = false;
        private float m_chargeSeconds = 0f;
        private float m_reminderSeconds = 0f;
        private string m_hintTargetItemName = string.Empty;
        private List<GameObject> m_pawPrints = new List<GameObject>();
        private Coroutine m_pawPrintsCoroutine = null;

        /// <summary>
        /// Starts filling an empty meter. A meter that is already active keeps its charge.
        /// </summary>
        public void Activate(HOSMediator mediator)
        {
            if(m_isActive)
            {
                return;
            }

            m_mediator = mediator;
            Initialise(mediator);

            m_isActive = true;
            m_isFull = false;
            m_isShowingHint = false;
            m_chargeSeconds = 0f;
            m_reminderSeconds = 0f;

            if(m_watsonObject != null)
            {
                m_watsonObject.SetActive(false);
            }
            SetFillAmount(0f);
        }

        public void UpdateHintMeter()
        {
            // The meter does not fill while paw prints point at an item.
            if(!m_isActive || m_isShowingHint)
            {
                return;
            }

            if(!m_isFull)
            {
                float refillTimeSeconds = GetRefillTimeSeconds();
                m_chargeSeconds += Time.deltaTime;
                if(m_chargeSeconds >= refillTimeSeconds)
                {
                    m_chargeSeconds = refillTimeSeconds;
                    OnMeterFull();
                }
                else
                {
                    SetFillAmount(m_chargeSeconds / refillTimeSeconds);
                }
            }
            else
            {
                m_reminderSeconds += Time.deltaTime;
                if(m_reminderSeconds >= SingletonManager.Get<SettingData>().HintSystemReminderTimeSeconds)
                {
                    m_reminderSeconds = 0f;
                    StartCoroutine(PulseNow());
                }
            }
        }

        /// <summary>
        /// Tapping the hinted item clears the paw prints and starts a new refill. Other items
        /// leave the hint as it is.
        /// </summary>
        public void OnItemClicked(string itemName)
        {
            if(!m_isShowingHint || itemName != m_hintTargetItemName)
            {
                return;
            }

            // A pulse may be running too, so only the paw prints are stopped.
            if(m_pawPrintsCoroutine != null)
            {
                StopCoroutine(m_pawPrintsCoroutine);
                m_pawPrintsCoroutine = null;
            }
            m_mediator.SendGameEvent(HintGameEvent.TargetTapped);
            ClearPawPrints();

            m_isShowingHint = false;
            m_hintTargetItemName = string.Empty;
            m_chargeSeconds = 0f;
            SetFillAmount(0f);
        }

        public Vector3 GetPosition()
        {
            return transform.position;
        }

        /// <summary>
        /// NGUI sends this when Watson is tapped. Only a full meter gives a hint, and only while
        /// there is an item to find.
        /// </summary>
        private void OnClick()
        {
            if(!m_isActive || !m_isFull || m_isShowingHint)
            {
                return;
            }

            string targetItemName = m_mediator.GetHintTargetItemName();
            if(string.IsNullOrEmpty(targetItemName))
            {
                return;
            }

            m_mediator.OnHintSystemClicked();

            m_isFull = false;
            m_isShowingHint = true;
            m_hintTargetItemName = targetItemName;
            if(m_watsonObject != null)
            {
                m_watsonObject.SetActive(false);
            }

            m_pawPrintsCoroutine = StartCoroutine(PawPrintsCoroutine());
        }

        private void OnMeterFull()
        {
            m_isFull = true;
            m_reminderSeconds = 0f;
            SetFillAmount(1f);

            if(m_watsonObject != null)
            {
                m_watsonObject.SetActive(true);
            }

            m_mediator.SendGameEvent(HintGameEvent.WatsonAppears);
            StartCoroutine(PulseNow());
        }

        /// <summary>
        /// Lays the prints evenly from Watson to the item, the last one on the item itself. The
        /// item sits in the background camera's view, so its position is brought into the HUD's.
        /// </summary>
        private IEnumerator PawPrintsCoroutine()
        {
            m_mediator.SendGameEvent(HintGameEvent.PawPrintsStarted);

            Vector3 startPosition = GetPosition();
            Vector3 targetPosition = m_mediator.ConvertPositionFromBackgroundCameraToUICamera(m_mediator.GetItemPosition(m_hintTargetItemName));
            // The HUD's depth is kept, so the prints draw in the same layer as Watson.
            targetPosition.z = startPosition.z;

            float timeBetweenPawPrints = GetTimeBetweenPawPrints();
            for(int i = 1; i <= m_numberOfPawPrints; ++i)
            {
                AddPawPrint(Vector3.Lerp(startPosition, targetPosition, (float)i / (float)m_numberOfPawPrints));
                yield return new WaitForSeconds(timeBetweenPawPrints);
            }

            m_pawPrintsCoroutine = null;
            m_mediator.SendGameEvent(HintGameEvent.PawPrintsFinished);
            m_mediator.SendGameEvent(HintGameEvent.TargetWoof);
        }

        private void AddPawPrint(Vector3 position)
        {
            if(m_pawPrintPrefab == null)
            {
                return;
            }

            GameObject pawPrint = Instantiate(m_pawPrintPrefab) as GameObject;
            pawPrint.transform.parent = transform.parent;
            pawPrint.transform.position = position;
            pawPrint.SetActive(true);
            m_pawPrints.Add(pawPrint);
        }

        private void ClearPawPrints()
        {
            foreach(GameObject pawPrint in m_pawPrints)
            {
                Destroy(pawPrint);
            }
            m_pawPrints.Clear();
        }

        private float GetRefillTimeSeconds()
        {
            if(m_mediator.IsHyperWatsonActive())
            {
                return m_mediator.GetHyperWatsonChargeTimeInSeconds();
            }

            return SingletonManager.Get<SettingData>().HintSystemRefillTimeSeconds;
        }

        private float GetTimeBetweenPawPrints()
        {
            if(m_mediator.IsHyperWatsonActive())
            {
                return m_mediator.GetHyperWatsonTimeBetweenPrints();
            }

            return m_timeBetweenPawPrints;
        }

        private void SetFillAmount(float fillAmount)
        {
            if(m_meterFillSprite != null)
            {
                m_meterFillSprite.fillAmount = fillAmount;
            }
        }

        private void OnDestroy()
        {
            ClearPawPrints();
        }
    }
}
