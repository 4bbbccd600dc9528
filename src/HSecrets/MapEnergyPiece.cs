/*
 * Moves an energy piece from a start point to an end point with an easeInCubic iTween, then
 * reports to the mediator when the tween's time has elapsed. Shutdown removes the tweens, and
 * OnDestroy clears the mediator reference that the callback checks.
 */
using UnityEngine;
using System.Collections;

namespace HSecrets
{
    public class MapEnergyPiece : MonoBehaviour
    {
        private MapMediator m_mapMediator;

        private void OnDestroy()
        {
            m_mapMediator = null;
        }

        public void Initialise(Vector3 startPosition, Vector3 endPosition, float moveTime, MapMediator mediator)
        {
            m_mapMediator = mediator;

            transform.position = startPosition;

            StartCoroutine(Transition(endPosition, moveTime));
        }

        public void Shutdown()
        {
            // Destroying the tweens freezes the piece where it is, but the coroutine still calls
            // back after moveTime.
            var tweens = gameObject.GetComponents<iTween>();
            foreach (var tween in tweens)
                Destroy(tween);
        }

        private IEnumerator Transition(Vector3 endPosition, float moveTime)
        {
            iTween.MoveTo(
                gameObject, 
                iTween.Hash("position", endPosition, "time", moveTime, "easetype", iTween.EaseType.easeInCubic));

            yield return new WaitForSeconds(moveTime);

            // The reference is cleared in OnDestroy; a null value skips the callback.
            if (m_mapMediator != null)
            {
                m_mapMediator.OnEnergyPieceFinished(this);
            }
        }
    }
}
