using System;
using UnityEngine;

namespace Belviro.GameEvents
{
    /// <summary>
    /// Defines a reaction to a GameEvent by posting an event to the Fabric audio system.
    /// </summary>
    [Serializable]
    public class FabricGameEventReaction : GameEventReaction
    {
        /// <summary>
        /// The Fabric event to post.
        /// </summary>
        public string eventName;

        /// <summary>
        /// What the Fabric event does; an action other than playing a sound takes the game event's
        /// first value (the level for SetVolume).
        /// </summary>
        public Fabric.EventAction eventAction;

        /// <summary>
        /// Which object the Fabric event is posted on.
        /// </summary>
        public GameObjectBehaviour gameObjectBehaviour;

        /// <summary>
        /// The object used when gameObjectBehaviour is UseOther.
        /// </summary>
        public GameObject otherGameObject;

        /// <summary>
        /// Posts the event. When a reactionFinished handler is given, it is called with the audio
        /// clock time once Fabric reports that the event's sound has finished.
        /// </summary>
        public override void React(GameObject eventTranslator, GameObject eventSender, GameEventReceiver.ReactionFinishedHandler reactionFinished, params object[] paramlist)
        {
            Fabric.EventManager eventManager = Fabric.EventManager.Instance;
            if (eventManager == null)
            {
                Logging.LogError("FabricGameEventReaction: React: no Fabric EventManager for event '" + eventName + "'");
                return;
            }

            GameObject parentGameObject = GetParentGameObject(eventTranslator, eventSender);

            if (eventAction != Fabric.EventAction.PlaySound)
            {
                eventManager.PostEvent(eventName, eventAction, paramlist.Length > 0 ? paramlist[0] : null, parentGameObject);
            }
            else if (reactionFinished == null)
            {
                eventManager.PostEvent(eventName, parentGameObject);
            }
            else
            {
                eventManager.PostEventNotify(eventName, parentGameObject, (Fabric.EventNotificationType type, string notifiedEventName, object info, GameObject notifiedGameObject) =>
                {
                    if (type == Fabric.EventNotificationType.OnFinished)
                    {
                        reactionFinished(AudioSettings.dspTime);
                    }
                });
            }
        }

        private GameObject GetParentGameObject(GameObject eventTranslator, GameObject eventSender)
        {
            switch (gameObjectBehaviour)
            {
                case GameObjectBehaviour.UseSender:
                    return eventSender;

                case GameObjectBehaviour.UseSenderParent:
                    return GetParent(eventSender);

                case GameObjectBehaviour.UseTranslator:
                    return eventTranslator;

                case GameObjectBehaviour.UseTranslatorParent:
                    return GetParent(eventTranslator);

                case GameObjectBehaviour.UseOther:
                    return otherGameObject;

                default:
                    return null;
            }
        }

        /// <summary>
        /// The parent's object, or null for a missing or root object.
        /// </summary>
        private static GameObject GetParent(GameObject child)
        {
            if (child == null || child.transform.parent == null)
            {
                return null;
            }
            return child.transform.parent.gameObject;
        }
    }
}
