using System;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Defines a reaction to a GameEvent by activating/deactivating some GameObject.
    /// </summary>
    [Serializable]
	public class ActivateObjectReaction : GameEventReaction
	{
        public GameObject TargetObject;
        public bool Activation = true;

        /// <summary>
        /// Simple activation/deactivation of the given object.
        /// </summary>
        /// <param name="eventTranslator"></param>
        /// <param name="eventSender"></param>
        /// <param name="reactionFinished"></param>
        /// <param name="paramlist"></param>
		public override void React(GameObject eventTranslator, GameObject eventSender, GameEventReceiver.ReactionFinishedHandler reactionFinished, params object[] paramlist)
		{
			// Runs synchronously and never invokes reactionFinished. An unassigned TargetObject
			// makes this throw. Activation false hides the object, and a matching state is left
			// unchanged.
			TargetObject.SetActive(Activation);
		}
	}
}
