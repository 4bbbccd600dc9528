/*
 * Drives one dialogue character's NGUI portrait: it finds child textures and sprites by name,
 * fades and tints them, sets their draw depth for front or back placement, and runs blinking and
 * lip-flap coroutines. Initialise must run first, because it caches the elements, hides the
 * character at alpha 0 and starts blinking. The visibility methods form a small state machine:
 * BringCharacterToFront acts only from ShownAtBack, and PushCharacterToBack acts only from
 * ShownAtFront. The tint tween shares m_colour, m_alpha and m_isTweening with the facial methods,
 * and CloseEyes and the mouth-shape setters do nothing while a fade runs.
 */
using UnityEngine;
using System.Collections;

namespace HSecrets
{
	public class DialogueSceneCharacterData : MonoBehaviour
	{
		/// <summary>
		/// Duration in seconds of the tint tween used by HideCharacter, BringCharacterToFront and
		/// PushCharacterToBack.
		/// </summary>
		private const float CHARACTER_FADE_TIME = 0.15f;
		/// <summary>
		/// Before Initialise runs, the field holds the default value Unknown; no other code here
		/// assigns it.
		/// </summary>
		private enum VisibilityState
		{
			Unknown			= 0,
			Hidden			= 1,
			ShownAtFront	= 2,
			ShownAtBack		= 3
		}

		#region Variables
		// Inspector properties

		[SerializeField]
		public string					NameKey;
		[SerializeField]
		public CharacterIdentifier		CharacterIdentifier;

		// private vars
		VisibilityState					m_visibilityState;
		
		// cached NGUI elements
		UITexture[]						m_textures;
		UISprite[]						m_sprites;

		UITexture						m_mainTexture;
		
		UISprite						m_mainSprite;
		UISprite						m_blinkSprite;
		
		UISprite						m_mouthSprite_rest;
		UISprite						m_mouthSprite_a;
		UISprite						m_mouthSprite_e;
		UISprite						m_mouthSprite_m;
		UISprite						m_mouthSprite_o;
		UISprite						m_mouthSprite_w;

		// private vars
		Color							m_colour				= new Color(1f, 1f, 1f, 1f);
		/// <summary>
		/// The alpha last applied by SetTextureTints, which EnableSprite copies so a shown overlay
		/// matches the portrait's current fade.
		/// </summary>
		float							m_alpha					= 1f;
		/// <summary>
		/// True only while TweenTextureTintsCoroutine is running.
		/// </summary>
		bool							m_isTweening			= false;

		#endregion
		#region Initialisation

		/// <summary>
		/// SetTextureTints walks m_textures and m_sprites, so no visibility method may be called
		/// before this caches them.
		/// </summary>
		public void Initialise()
		{
			CacheTextures();
			HideImmediately();

			StartCoroutine(BlinkingCoroutine());
		}

		private void CacheTextures()
		{
			// The results include components on this object itself and, by Unity's default, only
			// active children.
			m_textures			= gameObject.GetComponentsInChildren<UITexture>();
			m_sprites			= gameObject.GetComponentsInChildren<UISprite>();

			foreach (UITexture tex in m_textures)
			{
				string name = tex.name;

				// If several elements share a matching name, the last one found wins.
				if (name == "Character Texture" || name == "base")
				{
					m_mainTexture = tex;
				}
			}

			foreach (UISprite spr in m_sprites)
			{
				string name = spr.name;

				// Unmatched names leave their fields null; the sprite helpers ignore null, so a
				// character may lack blink or mouth sprites.
				if (name == "Character Texture" || name == "base")
				{
					m_mainSprite = spr;
				}
				else if (name == "blink")
				{
					m_blinkSprite		= spr;
				}
				else if (name == "shape_rest")
				{
					m_mouthSprite_rest	= spr;
				}
				else if (name == "shape_a")
				{
					m_mouthSprite_a		= spr;
				}
				else if (name == "shape_e")
				{
					m_mouthSprite_e		= spr;
				}
				else if (name == "shape_m")
				{
					m_mouthSprite_m		= spr;
				}
				else if (name == "shape_o")
				{
					m_mouthSprite_o		= spr;
				}
				else if (name == "shape_w")
				{
					m_mouthSprite_w		= spr;
				}
			}
		}

		#endregion
		#region Sprite visibility helpers

		/// <summary>
		/// A null sprite is ignored.
		/// </summary>
		private void DisableSprite(UISprite sprite)
		{
			if (sprite != null)
			{
				// Let's see if this is a workaround to the Draw Call Bug
				sprite.alpha = 0.0015f;
			}
		}

		private void EnableSprite(UISprite sprite)
		{
			if (sprite != null)
			{
				// Let's see if this is a workaround to the Draw Call Bug
				float value = (m_alpha > 0.001f) ? m_alpha : 0.0015f;
				sprite.alpha = value;
			}
		}

		#endregion
		#region Facial animations

		private void OpenEyes()
		{
			// Unlike CloseEyes, this is not blocked during a tween, so SetTextureTints can always
			// reopen the eyes.
			DisableSprite(m_blinkSprite);
		}

		private void CloseEyes()
		{
			if (m_isTweening)
				return;
			
			EnableSprite(m_blinkSprite);
		}

		private void CloseMouth()
		{
			// Not blocked by m_isTweening: SetTextureTints calls it every tween frame, so the
			// mouth stays at rest through fades.
			EnableSprite(m_mouthSprite_rest);
			DisableSprite(m_mouthSprite_a);
			DisableSprite(m_mouthSprite_e);
			DisableSprite(m_mouthSprite_m);
			DisableSprite(m_mouthSprite_o);
			DisableSprite(m_mouthSprite_w);
		}

		/// <summary>
		/// Each shape setter shows exactly one mouth sprite and hides the other five.
		/// </summary>
		private void SetMouthShape_A()
		{
			if (m_isTweening)
				return;
			
			DisableSprite(m_mouthSprite_rest);
			EnableSprite(m_mouthSprite_a);
			DisableSprite(m_mouthSprite_e);
			DisableSprite(m_mouthSprite_m);
			DisableSprite(m_mouthSprite_o);
			DisableSprite(m_mouthSprite_w);
		}

		private void SetMouthShape_E()
		{
			if (m_isTweening)
				return;
			
			DisableSprite(m_mouthSprite_rest);
			DisableSprite(m_mouthSprite_a);
			EnableSprite(m_mouthSprite_e);
			DisableSprite(m_mouthSprite_m);
			DisableSprite(m_mouthSprite_o);
			DisableSprite(m_mouthSprite_w);
		}

		private void SetMouthShape_M()
		{
			if (m_isTweening)
				return;
			
			DisableSprite(m_mouthSprite_rest);
			DisableSprite(m_mouthSprite_a);
			DisableSprite(m_mouthSprite_e);
			EnableSprite(m_mouthSprite_m);
			DisableSprite(m_mouthSprite_o);
			DisableSprite(m_mouthSprite_w);
		}

		private void SetMouthShape_O()
		{
			if (m_isTweening)
				return;
			
			DisableSprite(m_mouthSprite_rest);
			DisableSprite(m_mouthSprite_a);
			DisableSprite(m_mouthSprite_e);
			DisableSprite(m_mouthSprite_m);
			EnableSprite(m_mouthSprite_o);
			DisableSprite(m_mouthSprite_w);
		}

		private void SetMouthShape_W()
		{
			if (m_isTweening)
				return;
			
			DisableSprite(m_mouthSprite_rest);
			DisableSprite(m_mouthSprite_a);
			DisableSprite(m_mouthSprite_e);
			DisableSprite(m_mouthSprite_m);
			DisableSprite(m_mouthSprite_o);
			EnableSprite(m_mouthSprite_w);
		}

		#endregion
		#region Coroutines

		private IEnumerator BlinkingCoroutine()
		{
			// Without a blink sprite, the coroutine ends at once.
			if (m_blinkSprite == null)
				yield break;

			while (true)
			{
				float blinkWait;

				// The eyes stay open for 0.5 to 5 seconds, then close for only 0.05 to 0.07
				// seconds.
				blinkWait = Random.Range(0.5f, 5f);
				yield return new WaitForSeconds(blinkWait);
				CloseEyes();

				blinkWait = Random.Range(0.05f, 0.07f);
				yield return new WaitForSeconds(blinkWait);
				OpenEyes();
			}
		}

		private IEnumerator SpeakingCoroutine()
		{
			if (m_mouthSprite_rest == null)
				yield break;

			float mouthShapeChangeTime = 0.11666f;

			while (true)
			{
				CloseMouth();
				yield return new WaitForSeconds(mouthShapeChangeTime);

				// The integer Random.Range excludes its maximum, so 3 to 5 shapes follow each rest
				// pose.
				int numOtherMouthShapesToShow = Random.Range(3, 6);
				int previousMouthShape = -1;
				int newMouthShape = -1;
				
				for (int i = 0; i < numOtherMouthShapesToShow; ++i)
				{
					// This rerolls until the shape differs from the previous one and the two are
					// not both M or W (3 or 4). For example, after M (3) only A, E or O may
					// follow. On the first pass both values are -1, so at least one roll happens.
					while (newMouthShape == previousMouthShape || (previousMouthShape >= 3 && newMouthShape >= 3))
					{
						newMouthShape = Random.Range(0, 5);
					}
					
					switch (newMouthShape)
					{
					case 0:
						SetMouthShape_A();
						break;
						
					case 1:
						SetMouthShape_E();
						break;
						
					case 2:
						SetMouthShape_O();
						break;
						
					case 3:
						SetMouthShape_M();
						break;
						
					case 4:
						SetMouthShape_W();
						break;
					}
					
					// previousMouthShape is reset to -1 on each outer pass, so the first shape
					// after the rest pose is unrestricted.
					previousMouthShape = newMouthShape;					
					yield return new WaitForSeconds(mouthShapeChangeTime);
				}
			}
		}

		#endregion
		#region Texture helpers

		/// <summary>
		/// Setting every sprite's alpha also reveals every blink and mouth overlay, so OpenEyes and
		/// CloseMouth then hide all of them except the rest mouth.
		/// </summary>
		private void SetTextureTints(Color colour, float alpha)
		{
			foreach (UITexture tex in m_textures)
			{
				tex.color = colour;
				tex.alpha = alpha;
			}

			foreach (UISprite spr in m_sprites)
			{
				spr.color = colour;
				spr.alpha = alpha;
			}

			m_colour		= colour;
			m_alpha			= alpha;

			OpenEyes();
			CloseMouth();
		}

		private void TweenTextureTints(Color colour, float alpha, float duration)
		{
			// The string overload stops only coroutines started by name, so StartCoroutine must
			// use the same string. A new fade cancels the old one and starts from the current
			// m_colour and m_alpha.
			StopCoroutine("TweenTextureTintsCoroutine");

			// The values are packed into an array because the string overload of StartCoroutine
			// passes only one argument.
			object[] parms = new object[3] { colour, alpha, duration };
			StartCoroutine("TweenTextureTintsCoroutine", parms);
		}

		private IEnumerator TweenTextureTintsCoroutine(object[] parameters)
		{
			m_isTweening = true;

			Color		targetColour		= (Color)parameters[0];
			float		targetAlpha			= (float)parameters[1];
			float		duration			= (float)parameters[2];

			// These are per-second rates. For example, a fade of alpha from 0 to 1 over 0.15 s
			// rises by about 6.67 per second.
			Color		deltaColourPerSecond= (targetColour - m_colour) / duration;
			float		deltaAlphaPerSecond	= (targetAlpha - m_alpha) / duration;

			float		time				= 0f;
			
			// The last frame can overshoot the target, so the call after the loop sets the exact
			// target values.
			while (time < duration)
			{
				yield return null;
				float deltaTime		= Time.deltaTime;

				time			+= deltaTime;

				m_colour		+= deltaColourPerSecond * deltaTime;
				m_alpha			+= deltaAlphaPerSecond * deltaTime;

				SetTextureTints(m_colour, m_alpha);
			}

			SetTextureTints(targetColour, targetAlpha);
			m_isTweening = false;
		}

		/// <summary>
		/// The base element sits one step lower than the overlays, so the eyes and mouth draw over
		/// it. For example, depth -1 puts the base at -2.
		/// </summary>
		private void SetTextureDepths(int depth)
		{
			foreach (UITexture tex in m_textures)
			{
				tex.depth = depth;
			}

			foreach (UISprite spr in m_sprites)
			{
				spr.depth = depth;
			}

			if (m_mainTexture != null)
				m_mainTexture.depth = depth - 1;

			if (m_mainSprite != null)
				m_mainSprite.depth = depth - 1;
		}

		#endregion
		#region Visibility

		private void HideImmediately()
		{
			// This sets alpha 0 at once, with no tween.
			SetTextureTints(new Color(1f, 1f, 1f, 1f), 0f);

			m_visibilityState		= VisibilityState.Hidden;
		}

		public void ShowCharacter()
		{
			// Setting ShownAtBack first lets BringCharacterToFront's guard pass, whatever the
			// prior state.
			m_visibilityState = VisibilityState.ShownAtBack;
			BringCharacterToFront();
		}

		public void HideCharacter()
		{
			// This works from any state and fades alpha to 0 without changing depth.
			TweenTextureTints(new Color(1f, 1f, 1f, 1f), 0f, CHARACTER_FADE_TIME);

			m_visibilityState		= VisibilityState.Hidden;
		}

		public void BringCharacterToFront()
		{
			if (m_visibilityState != VisibilityState.ShownAtBack)
				return;

			TweenTextureTints(new Color(1f, 1f, 1f, 1f), 1f, CHARACTER_FADE_TIME);
			// The depth changes at once while the tint is still fading in.
			SetTextureDepths(-1);

			m_visibilityState		= VisibilityState.ShownAtFront;
		}

		public void PushCharacterToBack(bool isInInsidePosition)
		{
			if (m_visibilityState != VisibilityState.ShownAtFront)
				return;

			// A half-grey tint at full alpha dims the character without hiding it.
			TweenTextureTints(new Color(0.5f, 0.5f, 0.5f, 1f), 1f, CHARACTER_FADE_TIME);

			// The inside position sits further back (-5) than the outside one (-3).
			if (isInInsidePosition)
			{
				SetTextureDepths(-5);
			}
			else
			{
				SetTextureDepths(-3);
			}

			m_visibilityState		= VisibilityState.ShownAtBack;
		}

		#endregion
		#region Speaking

		public void StartSpeaking()
		{
			// Stopping first keeps only one lip-flap coroutine running.
			StopCoroutine("SpeakingCoroutine");
			StartCoroutine("SpeakingCoroutine");
		}

		public void StopSpeaking()
		{
			StopCoroutine("SpeakingCoroutine");
			// CloseMouth is not blocked during a tween, so the mouth returns to rest even
			// mid-fade.
			CloseMouth();
		}

		#endregion
	}
}
