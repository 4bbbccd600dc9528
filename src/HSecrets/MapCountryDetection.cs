/*
 * Tracks which country region of a map the camera is over and announces each change as a game
 * event. Start caches the Camera on this GameObject and launches a coroutine. Once the
 * GameEventRouter singleton is ready, the coroutine samples the camera position once per second.
 * GetCountryFor maps that position to a country from its x coordinate and pairs of marker objects.
 * On a change, Transition sends an Ended event for the old country and then a Started event for
 * the new one, and m_currentCountry keeps the last result between samples.
 */
using Belviro;
using Belviro.Core;
using Belviro.GameEvents;
using System;
using System.Collections;
using UnityEngine;

namespace HSecrets
{
	public class MapCountryDetection : MonoBehaviour
	{
		#region NestedTypes

		/// <summary>
		/// None is the default value, so m_currentCountry starts as None and the first detected
		/// country raises only a Started event.
		/// </summary>
		private enum Countries
		{
			None,
			ENG,
			FRA,
			SPA,
			MOR,
			EGY,
			ITA,
		}
		#endregion

		#region Fields
		private Camera m_camera;

		/// <summary>
		/// Each marker array needs at least two entries: [0] gives the left x edge of the region
		/// and [1] the right x edge.
		/// </summary>
		[SerializeField]
		private GameObject[] m_markersENG;

		[SerializeField]
		private GameObject[] m_markersFRA;

		[SerializeField]
		private GameObject[] m_markersSPA;

		[SerializeField]
		private GameObject[] m_markersMOR;

		[SerializeField]
		private GameObject[] m_markersEGY;

		[SerializeField]
		private GameObject[] m_markersITA;

		private Countries m_currentCountry;
		private Transform m_cachedTransform;
		#endregion

		#region PrivateMethods
		private void Start()
		{
			m_camera = this.GetComponent<Camera>();
			StartCoroutine(CheckWhichCountryCameraIsIn());
		}

		private IEnumerator CheckWhichCountryCameraIsIn()
		{
			yield return null;
			// Polling starts only after the router reports ready, because Transition sends its
			// events through it.
			while (!SingletonManager.IsReady<GameEventRouter>()) {
				yield return null;
			}

			while (true) {
				Vector3 toTest = m_camera.transform.position;
				Countries country = GetCountryFor(toTest);

				// Events go out only when the region changes, so staying in one region sends
				// nothing more.
				if (country != m_currentCountry) {
					Transition(m_currentCountry, country);
					m_currentCountry = country;
				}

				yield return new WaitForSeconds(1f);
			}
		}

		private void Transition(Countries from, Countries to)
		{
			// A None on either side leaves mapState null, so that event is skipped; for example,
			// moving from ENG to no region sends only MapNavigationENGEnded.
			Enum mapState = null;
			switch(from) {
			case Countries.ENG:
				mapState = MapGameEvent.MapNavigationENGEnded;
				break;
			case Countries.FRA:
				mapState = MapGameEvent.MapNavigationFRAEnded;
				break;
			case Countries.SPA:
				mapState = MapGameEvent.MapNavigationSPAEnded;
				break;
			case Countries.MOR:
				mapState = MapGameEvent.MapNavigationMOREnded;
				break;
			case Countries.EGY:
				mapState = MapGameEvent.MapNavigationEGYEnded;
				break;
			case Countries.ITA:
				mapState = MapGameEvent.MapNavigationITAEnded;
				break;
			}

			if (mapState != null) {
				SingletonManager.Get<GameEventRouter>().SendEvent(mapState, this.gameObject);
			}

			mapState = null;
			switch (to) {
			case Countries.ENG:
				mapState = MapGameEvent.MapNavigationENGStarted;
				break;
			case Countries.FRA:
				mapState = MapGameEvent.MapNavigationFRAStarted;
				break;
			case Countries.SPA:
				mapState = MapGameEvent.MapNavigationSPAStarted;
				break;
			case Countries.MOR:
				mapState = MapGameEvent.MapNavigationMORStarted;
				break;
			case Countries.EGY:
				mapState = MapGameEvent.MapNavigationEGYStarted;
				break;
			case Countries.ITA:
				mapState = MapGameEvent.MapNavigationITAStarted;
				break;
			}

			if (mapState != null) {
				SingletonManager.Get<GameEventRouter>().SendEvent(mapState, this.gameObject);
			}
		}

		private Countries GetCountryFor(Vector3 toTest)
		{
			// Regions are tested in this fixed order and the first match wins, so where x ranges
			// overlap the earlier country gets the position.
			if (IsInBoundsOf(toTest, m_markersENG[0].transform.position, m_markersENG[1].transform.position)) {
				return Countries.ENG;
			}

			if (IsInBoundsOf(toTest, m_markersFRA[0].transform.position, m_markersFRA[1].transform.position)) {
				return Countries.FRA;
			}

			if (IsInBoundsOf(toTest, m_markersSPA[0].transform.position, m_markersSPA[1].transform.position)) {
				return Countries.SPA;
			}

			if (IsInBoundsOf(toTest, m_markersMOR[0].transform.position, m_markersMOR[1].transform.position)) {
				return Countries.MOR;
			}

			if (IsInBoundsOf(toTest, m_markersEGY[0].transform.position, m_markersEGY[1].transform.position)) {
				return Countries.EGY;
			}

			if (IsInBoundsOf(toTest, m_markersITA[0].transform.position, m_markersITA[1].transform.position)) {
				return Countries.ITA;
			}

			return Countries.None;
		}

		/// <summary>
		/// Only x is compared, inclusively at both ends: with from.x 0 and to.x 10, x 10 is inside
		/// and x 10.1 is not. If from.x is greater than to.x, nothing matches.
		/// </summary>
		private bool IsInBoundsOf(Vector3 toTest, Vector3 from, Vector3 to)
		{
			if (toTest.x >= from.x && toTest.x <= to.x) {
				return true;
			}

			return false;
		}
		#endregion
	}
}
