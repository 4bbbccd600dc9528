/*
 * Drives the map popup shown when the player selects a location that is not yet open: previous
 * location still locked, not enough clues, enough clues, or track building under way or finished.
 * Start classifies the location once and either defers to a mediator sequence or opens the
 * matching popup through ActuallyStartState. After that, Update re-reads the save state every
 * frame and rewrites the popup text, so a running track-building timer or a build finishing
 * mid-display shows up at once. Button handlers act on the current classification, and Finish
 * destroys whichever of the three popups that classification maps to.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Belviro;
using Belviro.Core;
using Belviro.Network.Analytics;
using HSecrets.Shop;

namespace HSecrets
{
	public class MapLockedLocationPopupState : I_MapMediatorState
	{
		private const float ARROW_POSITION_OFFSET_X = -0.3f;
		private const float ARROW_POSITION_OFFSET_Y = -0.27f;
		
		
		/// <summary>
		/// Classification of the current location, recomputed by UpdateInternalState; it selects
		/// both which popup exists and what its main button does.
		/// </summary>
		private enum InternalState
		{
			Unknown,
			PreviousLocationIsLocked,
			NotEnoughCluesToUnlock,
			EnoughCluesToUnlock,
			TrackNeedsBuilding,
			TrackBuildingInProgress,
			TrackBuildingIsFinished,
		}
		/// <summary>
		/// Picks which generic completion line is used for locations whose name has no region code;
		/// set once per Start so the line stays fixed while the popup is open.
		/// </summary>
		private int m_randomLineNumber = 1;
		private InternalState m_internalState = InternalState.Unknown;
		/// <summary>
		/// False until a popup has actually been created; Update and the back button ignore input
		/// while it is false, so nothing touches a popup that does not exist yet.
		/// </summary>
		private bool m_isReady = false;
		
		/// <summary>
		/// One-shot guard shared by the track-building comment and the completion message, so each
		/// audio event fires at most once per phase rather than every frame.
		/// </summary>
		private bool m_hasSentGameEvent = false;

		public MapLockedLocationPopupState() : base() { }
		
		/// <summary>
		/// Every flag is reset here because the same instance can be entered again; the random line
		/// is drawn from Unity's int Range, which excludes its upper bound, giving 1 to 8.
		/// </summary>
		public override void Start( MapMediator mediator )
		{
			m_isReady = false;
			m_hasSentGameEvent = false;

			m_randomLineNumber = UnityEngine.Random.Range(1, 9);

			m_internalState = InternalState.Unknown;

			UpdateInternalState( mediator );
			
			// For the three locked classifications the mediator runs its own sequence first and
			// the popup is not created here; m_isReady stays false until ActuallyStartState is
			// called.
			switch( m_internalState )
			{
				case InternalState.PreviousLocationIsLocked :
				case InternalState.NotEnoughCluesToUnlock :
				case InternalState.EnoughCluesToUnlock :
					mediator.StartLockedLocationPopupSequence();
					break;
				
				default :
					ActuallyStartState(mediator);
					break;
			}
		}
		
		
		/// <summary>
		/// Creates the popup that matches the classification; this popup-per-state mapping must
		/// stay the same as the one in Finish, or the wrong popup is destroyed.
		/// </summary>
		public void ActuallyStartState( MapMediator mediator )
		{
			m_isReady = true;
			
			mediator.SendGameEvent( MapGameEvent.GenericMapInfoBoxOpens );
			
			if( m_internalState == InternalState.TrackBuildingInProgress
			 || m_internalState == InternalState.TrackBuildingIsFinished )
			{
				mediator.InstantiateTrackBuildingPopup();
			}
			else
			if( m_internalState == InternalState.NotEnoughCluesToUnlock
			 || m_internalState == InternalState.EnoughCluesToUnlock )
			{
				mediator.InstantiateNeedsMoreCluesPopup();
			}
			else
			{
				mediator.InstantiateLockedLocationPopup();
			}
			
			// Fills in the popup text right away, so the first frame does not show an empty popup
			// before Update runs.
			InitialisePopupState( mediator );

			
			// During these two tutorial steps the player must press the main button, so the close
			// button is hidden on the popup the tutorial points at: the clues popup for the unlock
			// step, and the track-building popup for the travel step.
			SaveGame.TutorialState tutorialState = TutorialHelper.GetTutorialState();
			if( tutorialState == SaveGame.TutorialState.UnlockTheBankArrowOnDialog 
			 || tutorialState == SaveGame.TutorialState.LetsGoToTheBank )
			{
				MapLockedLocationPopup popup = null;
				if( tutorialState == SaveGame.TutorialState.UnlockTheBankArrowOnDialog )
				{
					popup = mediator.GetNeedsMoreCluesPopup();
				}
				else
				{
					popup = mediator.GetTrackBuildingPopup();
				}
				popup.HideCloseButton();
			}
		}

		
		private void InitialisePopupState( MapMediator mediator )
		{
			UpdateInternalState( mediator );
			SetPopupText( mediator );
		}
		
		
		/// <summary>
		/// If the previous location is locked, that wins over everything else. Otherwise the saved
		/// state of the current location decides; any location state not handled below leaves
		/// m_internalState as it was.
		/// </summary>
		private void UpdateInternalState( MapMediator mediator )
		{
			if( LocationHelper.IsPreviousLocationLocked() )
			{
				m_internalState = InternalState.PreviousLocationIsLocked;
				return;
			}
			
			SaveGame.LocationState currentLocationState = LocationHelper.GetCurrentLocationState();
			
			switch( currentLocationState )
			{
				case SaveGame.LocationState.Locked :
					if( InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockCurrentLocation()  )
					{
						m_internalState = InternalState.EnoughCluesToUnlock;
					}
					else
					{
						m_internalState = InternalState.NotEnoughCluesToUnlock;
					}
					break;
					
				// Not expected here; it recovers by asking the mediator to start building and
				// treating the location as under construction.
				case SaveGame.LocationState.UnlockedWithClues :
					DebugUtils.Assert( false, "Somehow got into the locked location popup in UnlockedWithClues state" );
					mediator.StartTrackBuildingIfAppropriate();
					m_internalState = InternalState.TrackBuildingInProgress;
					break;
					
				case SaveGame.LocationState.BuildingTracks :
					m_internalState = InternalState.TrackBuildingInProgress;
					break;
					
				// Detects the build finishing while the popup is open. The in-progress popup is
				// torn down and rebuilt for the finished layout, and the event guard is cleared so
				// the completion message can play after the building comment already used it. On
				// the first evaluation the state is Unknown, so no rebuild happens.
				case SaveGame.LocationState.TracksAreBuilt :
					if( m_internalState == InternalState.TrackBuildingInProgress )
					{
						m_hasSentGameEvent = false;
						mediator.SendGameEvent( RustyGameEvent.StopAnyRustyAudio );
						mediator.DestroyTrackBuildingPopup();
						mediator.InstantiateTrackBuildingPopup();
					}
					m_internalState = InternalState.TrackBuildingIsFinished;
					break;
			}
		} //end UpdateInternalState()
	
		
		/// <summary>
		/// Maps a completion message key to its matching audio event. The guard is set before the
		/// switch, so a key with no case still uses up the one-shot and sends nothing.
		/// </summary>
		private void SendRustyGameEvent( MapMediator mediator, string messageKey )
		{
			if( m_hasSentGameEvent == true )
				return;
							
				
			m_hasSentGameEvent = true;
			
			switch( messageKey )
			{
				case "MAP_TrackCompleteMessage_ENG_bankVault" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_ENG_bankVault );
					break;
					
				case "MAP_TrackCompleteMessage_ENG_border" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_ENG_border );
					break;
	
				case "MAP_TrackCompleteMessage_ENG_towerLondon" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_ENG_towerLondon );
					break;
					
				case "MAP_TrackCompleteMessage_FRA_border" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_FRA_border );
					break;
					
				case "MAP_TrackCompleteMessage_FRA_chateau" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_FRA_chateau );
					break;

				
				case "MAP_TrackCompleteMessage_FRA_cookerySchool" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_FRA_cookerySchool );
					break;

				case "MAP_TrackCompleteMessage_FRA_vineyard" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_FRA_vineyard );
					break;

				
				
				case "MAP_TrackCompleteMessage_MOR_border" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_MOR_border );
					break;
				
				case "MAP_TrackCompleteMessage_MOR_hotel" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_MOR_hotel );
					break;
				
				case "MAP_TrackCompleteMessage_MOR_market" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_MOR_market );
					break;
					
				case "MAP_TrackCompleteMessage_MOR_oasis" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_MOR_oasis );
					break;

				
				
				case "MAP_TrackCompleteMessage_SPA_beach" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_SPA_beach );
					break;
					
				case "MAP_TrackCompleteMessage_SPA_border" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_SPA_border );
					break;
				
				case "MAP_TrackCompleteMessage_SPA_butterflyHouse" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_SPA_butterflyHouse );
					break;

				case "MAP_TrackCompleteMessage_SPA_garden" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_SPA_garden );
					break;
					
					
				case "MAP_TrackCompleteMessage_Generic_Line01" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line01 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line02" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line02 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line03" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line03 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line04" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line04 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line05" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line05 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line06" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line06 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line07" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line07 );
					break;
					
				case "MAP_TrackCompleteMessage_Generic_Line08" :
					mediator.SendGameEvent( RustyGameEvent.MAP_TrackCompleteMessage_Generic_Line08 );
					break;
			}
		}
		
		
		/// <summary>
		/// Called every frame from Update, so every setter here rewrites the popup each frame with
		/// current values such as time left and clue counts.
		/// </summary>
		private void SetPopupText( MapMediator mediator )
		{
			int cluesNeededToUnlockCurrentLocation = LocationHelper.GetCluesNeededToUnlockCurrentLocation();
			
            string localisedDialogTitle = "MAP_LockedLocation";

			if( m_internalState == InternalState.TrackBuildingInProgress )
			{
				MapLockedLocationPopup trackBuildingPopup = mediator.GetTrackBuildingPopup();
				trackBuildingPopup.ShowYellowButton();
				trackBuildingPopup.SetTitleLocalised( "MAP_TrackBuildingTitle" );
				UpdateTrackBuildingInProgressText( mediator );
			}
			else
			if( m_internalState == InternalState.TrackBuildingIsFinished )
			{
				MapLockedLocationPopup trackBuildingPopup = mediator.GetTrackBuildingPopup();
				string currentLocationDisplayName = LocationHelper.GetCurrentLocationDisplayName();
				trackBuildingPopup.ShowGreenButton();
				trackBuildingPopup.SetTitleLocalised(currentLocationDisplayName);
				
				// Locations with a region code in their name get a dedicated key, e.g.
				// "FRA_chateau" gives "MAP_TrackCompleteMessage_FRA_chateau". Any other name gets
				// a generic line, formatted to two digits, so 3 gives
				// "MAP_TrackCompleteMessage_Generic_Line03".
				string messageKey = string.Empty;
				string locationName = LocationHelper.GetCurrentLocationName();
				if( locationName.Contains( "ENG" ) == true
				 || locationName.Contains( "FRA" ) == true
				 || locationName.Contains( "SPA" ) == true
				 || locationName.Contains( "MOR" ) == true )
					messageKey = "MAP_TrackCompleteMessage_" + locationName;
				else
					messageKey = string.Format( "MAP_TrackCompleteMessage_Generic_Line{0:00}", m_randomLineNumber );
				
				trackBuildingPopup.SetMessageLocalised( messageKey );
				// Safe to call each frame; the one-shot guard means the audio plays only on the
				// first pass.
				SendRustyGameEvent( mediator, messageKey );
				
				trackBuildingPopup.SetButtonTextLocalised( "MAP_LetsGoButton" );
			}
			else
			if( m_internalState == InternalState.NotEnoughCluesToUnlock )
			{
				MapLockedLocationPopup needMoreCluesPopup = mediator.GetNeedsMoreCluesPopup();
				
				// The count shown is capped at the requirement, so a player holding 12 clues for a
				// 10-clue location sees "10/10" rather than "12/10".
				int numberOfCluesPlayerCurrentlyHas = InGameCurrencyHelper.GetCurrentNumberOfClues();
				if( numberOfCluesPlayerCurrentlyHas > cluesNeededToUnlockCurrentLocation )
	            {
	                numberOfCluesPlayerCurrentlyHas = cluesNeededToUnlockCurrentLocation;
	            }
				
				needMoreCluesPopup.SetTitleLocalised( localisedDialogTitle );
				needMoreCluesPopup.SetMessageLocalised( "MAP_NeedMoreCluesMessage" );
				needMoreCluesPopup.SetButtonTextLocalised( "MAP_GetMoreButton" );
				needMoreCluesPopup.SetClueNumberText( string.Format( "{0}/{1}", numberOfCluesPlayerCurrentlyHas, cluesNeededToUnlockCurrentLocation ) );
			}
			else
			if( m_internalState == InternalState.EnoughCluesToUnlock )
			{
				MapLockedLocationPopup needMoreCluesPopup = mediator.GetNeedsMoreCluesPopup();

				int numberOfCluesPlayerCurrentlyHas = InGameCurrencyHelper.GetCurrentNumberOfClues();
				if( numberOfCluesPlayerCurrentlyHas > cluesNeededToUnlockCurrentLocation )
	            {
	                numberOfCluesPlayerCurrentlyHas = cluesNeededToUnlockCurrentLocation;
	            }
	
				needMoreCluesPopup.SetTitleLocalised( localisedDialogTitle );
				needMoreCluesPopup.SetMessageLocalised( "MAP_HasEnoughCluesMessage" );
				needMoreCluesPopup.SetButtonTextLocalised( "MAP_UnlockButton" );
				needMoreCluesPopup.SetClueNumberText( string.Format( "{0}/{1}", numberOfCluesPlayerCurrentlyHas, cluesNeededToUnlockCurrentLocation ) );
			}
			else
			{
				MapLockedLocationPopup lockedPopup = mediator.GetLockedLocationPopup();
			
				// PreviousLocationIsLocked is the only case that sets text; Unknown falls through
				// and leaves the popup as created.
				switch( m_internalState )
				{
					case InternalState.PreviousLocationIsLocked :
						lockedPopup.SetTitleLocalised( localisedDialogTitle );
						lockedPopup.SetMessageLocalised( "MAP_PreviousLocationLockedMessage" );
						lockedPopup.SetButtonTextLocalised( "MAP_OKButton" );
						break;
						
					case InternalState.TrackNeedsBuilding :
						DebugUtils.Assert( false, "Shouldn't be able to build tracks from the Locked Location Popup anymore!" );
						break;
				}
			}
		}
		
		
		/// <summary>
		/// The time string and the premium cost both shrink as building goes on, so they are
		/// fetched again on each call rather than cached.
		/// </summary>
		private void UpdateTrackBuildingInProgressText( MapMediator mediator )
		{
			MapLockedLocationPopup trackBuildingPopup = mediator.GetTrackBuildingPopup();
			
			string localisedTimeLeft = TrackBuildingHelper.GetTrackBuildingTimeString();
	        int pgcNeededToCompleteTrackBuilding = InGameCurrencyHelper.GetPGCNeededToCompleteTrackBuilding();

			trackBuildingPopup.SetMessageLocalisedWithSubstitution( "MAP_TrackBuildingInProgressMessage", localisedTimeLeft );
			trackBuildingPopup.SetButtonTextLocalised( "MAP_TrackCompleteButton" );
			trackBuildingPopup.SetPGCText( pgcNeededToCompleteTrackBuilding.ToString() );
			
			// Plays one random comment per track-building phase; the TracksAreBuilt transition
			// clears the flag afterwards so the completion line can still fire.
			if( m_hasSentGameEvent == false )
			{
				mediator.SendGameEvent( RustyGameEvent.TracksBeingBuildRandomComment );
				m_hasSentGameEvent = true;
			}
		}
		
		
		/// <summary>
		/// Audio is stopped first so no comment keeps playing after the popup is gone, then the
		/// popup matching the final classification is destroyed.
		/// </summary>
		public override void Finish( MapMediator mediator )
		{
			mediator.SendGameEvent( RustyGameEvent.StopAnyRustyAudio );
			
			mediator.SendGameEvent( MapGameEvent.GenericMapInfoBoxCloses );
			
			if( m_internalState == InternalState.TrackBuildingInProgress
			 || m_internalState == InternalState.TrackBuildingIsFinished )
			{
				mediator.DestroyTrackBuildingPopup();
			}
			else
			if( m_internalState == InternalState.NotEnoughCluesToUnlock
			 || m_internalState == InternalState.EnoughCluesToUnlock )
			{
				mediator.DestroyNeedsMoreCluesPopup();
			}
			else
			{
				mediator.DestroyLockedLocationPopup();
			}
		}
		
		
		/// <summary>
		/// Skipped until a popup exists; after that the state is re-checked before the text so a
		/// finished build swaps popups before any text is written.
		/// </summary>
		public override void Update( MapMediator mediator )
		{
			if( m_isReady == false )
				return;
				
			UpdateInternalState( mediator );
			SetPopupText( mediator );
		}
		
		
		public override void OnLocationClicked( string locationName, MapMediator mediator )
		{
			//do nothing
		}

		
		/// <summary>
		/// Ignored while the tutorial is running, which matches the hidden close button during its
		/// popup steps.
		/// </summary>
		public override void OnPopupCloseButtonClicked( MapMediator mediator )
		{
			if( TutorialHelper.IsTutorialFinished() == false )
				return; // no action until tutorial is complete
			
			mediator.SendGameEvent( MapGameEvent.DialogCloseButtonPressed );
			mediator.StartNavigation();
		}

		
		/// <summary>
		/// Each classification maps to one action: back to navigation, go find clues, spend clues,
		/// pay to finish the build, or complete the unlock.
		/// </summary>
		public override void OnPopupMainButtonClicked( MapMediator mediator )
		{
			mediator.SendGameEvent( MapGameEvent.DialogGenericButtonPressed );
			
			switch( m_internalState )
			{
				case InternalState.PreviousLocationIsLocked :
					mediator.StartNavigation();
					break;
				
				case InternalState.NotEnoughCluesToUnlock :
					mediator.MoveToBestLocationToGetMoreClues();
					break;

				case InternalState.EnoughCluesToUnlock :
					UnlockLocationWithClues( mediator );
					break;
					
				case InternalState.TrackNeedsBuilding :
					DebugUtils.Assert( false, "Shouldn't be able to build tracks from the Locked Location Popup anymore!" );
					break;
					
				case InternalState.TrackBuildingInProgress :
					CompleteTrackBuildingWithPremiumCurrency( mediator );
					break;
					
				case InternalState.TrackBuildingIsFinished :
					CompleteLocationUnlocking( mediator );
					break;
			}
		}
		
		
		/// <summary>
		/// Re-checks the clue balance, since the classification may be a frame old; if clues are
		/// short it asserts and returns to navigation instead of unlocking.
		/// </summary>
		private void UnlockLocationWithClues( MapMediator mediator )
		{
			if( InGameCurrencyHelper.PlayerHasEnoughCluesToUnlockCurrentLocation() == false )
			{
				DebugUtils.Assert( false, "Somehow ended up trying to UnlockLocationWithClues without enough Clues to unlock the location!" );
				mediator.StartNavigation();
				return;
			}
			
			mediator.StartUnlockingLocationWithCluesState();
		} //end UnlockLocationWithClues()
		
		
		/// <summary>
		/// Without enough premium currency the shop opens on its premium section and nothing is
		/// spent.
		/// </summary>
		private void CompleteTrackBuildingWithPremiumCurrency( MapMediator mediator )
		{
			if( InGameCurrencyHelper.PlayerHasEnoughPremiumCurrencyToCompleteTrackBuilding() == false )
			{
				mediator.StartShopPopup( ShopSection.PremiumGameCurrency );
				return;
			}
			
			// Telemetry is logged before the deduction, so PGCBalanceBefore records the balance
			// before paying; invariant culture keeps the numbers in one format whatever the device
			// locale.
			int pgcNeededToCompleteTrackBuilding = InGameCurrencyHelper.GetPGCNeededToCompleteTrackBuilding();
            SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
            TelemetryParams parameters = new TelemetryParams( "CurrentLocation", LocationHelper.GetCurrentLocationName() );
            parameters.Add( "PGCNeeded", pgcNeededToCompleteTrackBuilding.ToString( CultureInfo.InvariantCulture ) );
            parameters.Add( "PGCBalanceBefore", saveGame.PremiumCurrency.ToString( CultureInfo.InvariantCulture ) );
            SingletonManager.Get<TelemetryManager>().LogEvent( "BuyCompleteTrackBuilding", parameters );
                                            
			// Deducts the cost and then asks the mediator to finish the build; the next Update
			// should then see TracksAreBuilt and switch to the finished popup.
			InGameCurrencyHelper.DecreasePremiumCurrency( pgcNeededToCompleteTrackBuilding );
			mediator.FinishBuildingTrackToCurrentLocation();
		} //end CompleteTrackBuildingWithPremiumCurrency()
		
		
		private void CompleteLocationUnlocking( MapMediator mediator )
		{
			mediator.FullyUnlockCurrentLocation();
		}
		
		
		public override void OnPopupButton01Clicked( MapMediator mediator )
		{
			//do nothing
		}

		public override void OnPopupButton02Clicked( MapMediator mediator )
		{
			//do nothing
		}

		public override void OnPopupButton03Clicked( MapMediator mediator )
		{
			//do nothing
		}

		public override void OnPopupButton04Clicked( MapMediator mediator )
		{
			//do nothing
		}

		public override void OnPremiumCurrencyDisplayClicked( MapMediator mediator )
		{
			//do nothing
		}
		
		public override void OnEnergyDisplayClicked( MapMediator mediator )
		{
			//do nothing
		}
		
		/// <summary>
		/// With the tutorial finished, the back button acts like the close button, but only once a
		/// popup exists; during the tutorial it asks for confirmation instead of leaving.
		/// </summary>
		public override void OnBackButtonClicked( MapMediator mediator )
		{
			if( TutorialHelper.IsTutorialFinished() )
			{
				if( m_isReady == true )
				{
					OnPopupCloseButtonClicked( mediator );
				}
			}
			else
			{
				mediator.ShowBackButtonConfirmationPopup( this );
			}
		}
	}
}
