using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;

namespace HSecrets
{
	/// <summary>
	/// Keeps a stack of open message boxes with only the top one active, and fades the background
	/// when the first box opens and after the last one closes.
	/// </summary>
	public class MessageBoxManager : SingletonBehaviour
	{
		[ SerializeField ]
		private UIWidget m_faderSprite;

		[ SerializeField ]
		private UIWidget[] m_alphaWidgets;

		[ SerializeField ]
		private GameObject m_messageBoxParent;

		[ SerializeField ]
		private GameObject m_messageBoxUI;

		[ SerializeField ]
		private GameObject m_defaultMessageBoxPrefab;

		[ SerializeField ]
		private float m_fadeTime = 0.25f;

		private List< GameMessageBox > m_messageBoxOrder = new List< GameMessageBox >();
		/// <summary>
		/// Maps each box to its instance. A box is in here from the first GetMessageBoxInstance
		/// call until it is hidden, so it also acts as the "already showing" check.
		/// </summary>
		private Dictionary< GameMessageBox, GameObject > m_messageBoxes = new Dictionary< GameMessageBox, GameObject >();

		public override IEnumerator CoroutineInitialise()
		{
			while ( !SingletonManager.IsReady< GameEventRouter >() )
			{
				yield return new WaitForEndOfFrame();
			}

			IsReady = true;
		}

		private void Start()
		{
			// move the container of message boxes to an ngui layer
			gameObject.SetLayerInChildren( 18 );
		}

		/// <summary>
		/// Returns false if the box already has an instance, which includes a box whose show
		/// coroutine is still running.
		/// </summary>
		public bool Show( GameMessageBox messageBox )
		{
			if ( !m_messageBoxes.ContainsKey( messageBox ) )
			{
				StartCoroutine( DoShowMessageBox( messageBox ) );
				return true;
			}

			return false;
		}

		public void Hide( GameMessageBox messageBox )
		{
			if ( m_messageBoxes.ContainsKey( messageBox ) )
			{
				StartCoroutine( DoHideMessageBox( messageBox ) );
			}
		}

		private IEnumerator DoShowMessageBox( GameMessageBox messageBox )
		{
			SingletonManager.Get< GameEventRouter >().SendEvent( MessageBoxManagerGameEvents.ShowMessageBox, gameObject );
			yield return new WaitForEndOfFrame();

			// Making the instance here registers the box right away, so a second Show call made
			// during the fade returns false.
			GameObject messageBoxInstance = GetMessageBoxInstance( messageBox );

			if ( m_messageBoxOrder.Count > 0 )
			{
				// there are other message boxes open,
				// so deactivate the last one
				GameMessageBox messageBoxToHide = m_messageBoxOrder.Last();
				GameObject messageBoxToHideInstance = GetMessageBoxInstance( messageBoxToHide );
				// Older boxes stay instantiated but hidden, so they can come back when the box
				// above them closes.
				messageBoxToHideInstance.SetActive( false );

			}
			else
			{
				// no message boxes are open, so
				m_messageBoxUI.SetActive( true );

				// fade out the background only if its the first message box
				yield return StartCoroutine( FadeOut() );
			}
			
			// the box may have been hidden while the background was fading
			if ( !m_messageBoxes.ContainsKey( messageBox ) || m_messageBoxes[ messageBox ] != messageBoxInstance )
			{
				yield break;
			}

			// add the message box to the list
			m_messageBoxOrder.Add( messageBox );

			// activate the instance now
			messageBoxInstance.SetActive( true );
		}

		private IEnumerator DoHideMessageBox( GameMessageBox messageBox )
		{
			SingletonManager.Get<GameEventRouter>().SendEvent( MessageBoxManagerGameEvents.HideMessageBox, gameObject );
			yield return new WaitForEndOfFrame();

			// remove from the list of open message boxes
			m_messageBoxOrder.Remove( messageBox );

			// did we remove the actively shown message box
			bool wasTheActiveMessageBox = false;

			// destroy the instance if there is one
			if ( m_messageBoxes.ContainsKey( messageBox ) )
			{
				GameObject existingInstance = m_messageBoxes[ messageBox ];

				// remove if we are not hiding all and this is the visible message box
				wasTheActiveMessageBox = existingInstance.activeInHierarchy;

				Destroy( existingInstance );
				existingInstance = null;
				m_messageBoxes.Remove( messageBox );

				// wait for the instance to be destroyed
				yield return new WaitForEndOfFrame();
			}

			if ( m_messageBoxOrder.Count > 0 )
			{
				// there are more message boxes left to activate but they wont have an instance
				if ( wasTheActiveMessageBox )
				{
					// we hid the message box that was shown, so get the new last message box
					GameMessageBox messageBoxToShow = m_messageBoxOrder.Last();
					// Reuses the existing hidden instance; it is only rebuilt if it is missing
					// from the map.
					GameObject messageBoxToShowInstance = GetMessageBoxInstance( messageBoxToShow );

					// activate the now top message box
					messageBoxToShowInstance.SetActive( true );
				}
			}
			else
			{
				// fade in until all boxes are gone
				yield return StartCoroutine( FadeIn() );

				// hide the message box ui parent
				m_messageBoxUI.SetActive( false );

				// tell anyone who's interested
				SingletonManager.Get<GameEventRouter>().SendEvent( MessageBoxManagerGameEvents.AllMessageBoxesHidden, gameObject );
				yield return new WaitForEndOfFrame();
			}
		}

		private GameObject GetMessageBoxInstance( GameMessageBox messageBox )
		{
			if ( m_messageBoxes.ContainsKey( messageBox ) )
			{
				return m_messageBoxes[ messageBox ];
			}

			// instantiate the object
			GameObject messageBoxInstance = GameObject.Instantiate( messageBox.MessageBoxPrefab ) as GameObject;
			messageBoxInstance.SetParentTransformIdentityLocalTransforms( m_messageBoxParent );
			messageBoxInstance.layer = m_messageBoxParent.layer;
			messageBoxInstance.SetActive( false );

			// add to the boxes
			m_messageBoxes.Add( messageBox, messageBoxInstance );

			// return the box
			return messageBoxInstance;
		}

		private IEnumerator FadeOut()
		{
			// tell everyone that we are fading in/out
			SingletonManager.Get< GameEventRouter >().SendEvent( MessageBoxManagerGameEvents.StartFadeOut, gameObject );

			// fade the background
			yield return StartCoroutine( FadeBackground( 0.0f, 0.5f, m_fadeTime ) );

			// tell everyone that we stopped fading in/out
			SingletonManager.Get< GameEventRouter >().SendEvent( MessageBoxManagerGameEvents.EndFadeOut, gameObject );

			// just wait
			yield return new WaitForSeconds( m_fadeTime * 1.5f );
		}

		private IEnumerator FadeIn()
		{
			// small wait to ensure boxes have been destroyed
			yield return new WaitForSeconds( m_fadeTime * 0.5f );

			// tell everyone that we are fading in/out
			SingletonManager.Get< GameEventRouter >().SendEvent( MessageBoxManagerGameEvents.StartFadeIn, gameObject );

			// fade the background
			yield return StartCoroutine( FadeBackground( 0.5f, 0.0f, m_fadeTime ) );

			// tell everyone that we stopped fading in/out
			SingletonManager.Get< GameEventRouter >().SendEvent(  MessageBoxManagerGameEvents.EndFadeIn, gameObject );

			// just wait
			yield return new WaitForSeconds( m_fadeTime );
		}

		/// <summary>
		/// Uses AudioSettings.dspTime rather than Time, so the fade keeps running when the time
		/// scale is 0. For example, with a span of 0.25 and 0.125 s elapsed, the ratio is 0.5 and
		/// the alpha is the midpoint.
		/// </summary>
		private IEnumerator FadeBackground( float alpha0, float alpha1, float span )
		{
			// start dsp time
			double start = AudioSettings.dspTime;
			double time = 0.0;
			
			// do the interpolation
			do
			{
				// calculate the ratio
				float ratio = Mathf.Clamp01( (float)time / span );
				float alpha = Mathf.Lerp( alpha0, alpha1, ratio );
				
				// move the widgets
				SetFadeAmount( alpha );

				// wait
				yield return new WaitForEndOfFrame();

				// update our time
				time = AudioSettings.dspTime - start;
			} while ( time < span);
			
			// make sure the end result is correct
			SetFadeAmount( alpha1 );
		}
		
		private void SetFadeAmount( float alpha )
		{
			m_faderSprite.alpha = alpha;
			foreach ( UIWidget widget in m_alphaWidgets )
			{
				widget.alpha = alpha;
			}
		}
	}
}
