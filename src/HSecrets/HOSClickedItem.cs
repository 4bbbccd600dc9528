using System.Collections;
using UnityEngine;

namespace HSecrets
{
    /// <summary>
    /// Pooled copy of a found item's list icon. It pops up where the item was tapped, then flies to
    /// the item's slot in the list while shrinking, and tells the mediator when it has arrived.
    /// </summary>
    public class HOSClickedItem : MonoBehaviour
    {
        [SerializeField]
        private UISprite m_sprite;

        private HOSItem m_item;
        private HOSMediator m_mediator;

        private void Awake()
        {
            iTween.Init(gameObject);
        }

        /// <summary>
        /// The icon uses the list atlas, with the same sprite naming as the item list ("list_" +
        /// unique name + extension).
        /// </summary>
        public void Initialise(HOSItem item, Vector3 startPosition, Vector3 targetPosition, UIAtlas itemListAtlas, string spriteNameExtension, HOSGUISettings guiSettings, HOSMediator mediator)
        {
            m_item = item;
            m_mediator = mediator;

            m_sprite.atlas = itemListAtlas;
            m_sprite.spriteName = "list_" + item.GetUniqueName() + spriteNameExtension;
            // Scale is reset before MakePixelPerfect so the size is not multiplied by an earlier
            // use's scale.
            m_sprite.transform.localScale = Vector3.one;
            m_sprite.MakePixelPerfect();

            transform.position = startPosition;
            transform.localScale = Vector3.one;

            StartCoroutine(TransitionCoroutine(targetPosition, guiSettings.ClickedItemSettings));
        }

        /// <summary>
        /// Stops the flight and puts the scale back, ready for the pool.
        /// </summary>
        public void Shutdown()
        {
            StopAllCoroutines();
            transform.localScale = Vector3.one;
            m_item = null;
        }

        private IEnumerator TransitionCoroutine(Vector3 targetPosition, HOSClickedItemSettings settings)
        {
            float scaleUpTime = settings.GetScaleUpTime();
            iTween.ScaleTo(gameObject, iTween.Hash(
                "scale", Vector3.one * settings.GetScaleUpSize(),
                "time", scaleUpTime,
                "easetype", iTween.EaseType.easeOutExpo)
                );
            yield return new WaitForSeconds(scaleUpTime);

            float moveAndScaleDownTime = settings.GetMoveAndScaleDownTime();
            iTween.MoveTo(gameObject, iTween.Hash(
                "position", targetPosition,
                "time", moveAndScaleDownTime,
                "easetype", iTween.EaseType.easeInExpo)
                );
            iTween.ScaleTo(gameObject, iTween.Hash(
                "scale", Vector3.one * settings.GetScaleDownSize(),
                "time", moveAndScaleDownTime,
                "easetype", iTween.EaseType.easeInExpo)
                );
            yield return new WaitForSeconds(moveAndScaleDownTime);

            transform.position = targetPosition;
            m_mediator.OnClickedItemFinishedTransition(this, m_item);
        }
    }
}
