/*
 * Drives the map popup that lists the items a player must find to unlock a location through a
 * border point. Start raises the open event, creates the popup and then fills it, and Finish
 * raises the close event and destroys it, so the popup exists only between those two calls. Each
 * of the three item slots shows a clamped found/target count and an image, plus a Find button
 * while that item is incomplete. The Lets Go button appears only once the find-items task is
 * complete. Popup buttons 1 to 3 send the camera to that slot's item location, while close and
 * back return to the previous state.
 */
namespace HSecrets
{
    /// <summary>
    /// Map find items popup state.
    /// </summary>
    public class MapBorderPointFindItemsPopupState : I_MapMediatorState
    {
        public MapBorderPointFindItemsPopupState ()
        {

        }

        public override void Start (MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxOpens);
            // The popup must be created before InitialisePopupState, which fetches it back from
            // the mediator.
            mediator.InstantiateBorderPointFindItemsPopup();
            InitialisePopupState(mediator);
        }

        private void InitialisePopupState(MapMediator mediator)
        {
            SetPopupText(mediator);
        }

        private void SetPopupText(MapMediator mediator)
        {
            MapBorderPointFindItemsPopup popup = mediator.GetBorderPointFindItemsPopup();
            SetupItemUI(mediator, popup, 1);
            SetupItemUI(mediator, popup, 2);
            SetupItemUI(mediator, popup, 3);
            
            // The message key is the prefix plus this name; for example, a name of France gives
            // MAP_BorderFindMessage_France, or MAP_BorderFindCompleteMessage_France once the task
            // is done.
            string countryIdentifierName = mediator.GetCurrentCountryIdentifierName();
            
            if (!mediator.HasFindItemsTaskBeenCompleted(null))
            {
                popup.SetMessageTextLocalised(string.Format("MAP_BorderFindMessage_{0}", countryIdentifierName));
                popup.HideLetsGoButton();
            }
            else
            {
                popup.SetMessageTextLocalised(string.Format("MAP_BorderFindCompleteMessage_{0}", countryIdentifierName));
                // Lets Go is shown only in the completed case, matching the check made again in
                // OnPopupMainButtonClicked.
                popup.ShowLetsGoButton();
            }
        }

        private void SetupItemUI(MapMediator mediator, MapBorderPointFindItemsPopup popup, int index)
        {
            // The slot index is 1-based for the popup, but the item lookup is 0-based, so slot 1
            // reads item 0.
            SaveGame.BorderUnlockItem item = mediator.GetBorderUnlockItem(index - 1);
            
            int count  = item.FoundCount;
            int target = item.NumberToFind;
            
            // Can not use count in UI if it is larger than target
            if (count > target)
                count = target;
            
            // For example, found 5 with target 3 displays 3/3, and found 1 with target 3 displays
            // 1/3.
            popup.SetItemCountText(index, string.Format("{0}/{1}", count, target));
            popup.SetItemImage(index, "GUI_borderItem_" + item.Name);
            
            // After clamping, the Find button stays only while items are still missing; 3/3 hides
            // it.
            if (count < target)
            {
                popup.ShowFindButton(index, "MAP_FindButton");
            }
            else
            {
                popup.HideFindButton(index);
            }
        }

        public override void Finish (MapMediator mediator)
        {
            // Mirrors Start: the close event is sent, then the popup is destroyed.
            mediator.SendGameEvent(MapGameEvent.GenericMapInfoBoxCloses);
            mediator.DestroyBorderPointFindItemsPopup();
        }

        public override void Update (MapMediator mediator)
        {

        }

        public override void OnLocationClicked (string locationName, MapMediator mediator)
        {
            // nothing to do
            
        }

        public override void OnPopupCloseButtonClicked (MapMediator mediator)
        {
            // Sends the close event, then returns to whichever state was active before this one.
            mediator.SendGameEvent(MapGameEvent.DialogCloseButtonPressed);
            mediator.GoBackToPreviousState();
        }
        
        public override void OnPopupMainButtonClicked (MapMediator mediator)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            
            bool findItemsTaskSuccess = mediator.HasFindItemsTaskBeenCompleted(null);
            
            // Lets Go has bee pressed, however the task has not been completed by the player
            // This should not be possible since the player should not have access to this
            // UI. Usually because UI elements LetsGo buton is currently disabled.
            DebugUtils.Assert(findItemsTaskSuccess,"Find items task not complete but lets go button was clicked!");
            
            // The unlock runs only when the task is complete, even if execution continues past the
            // assertion.
            if(findItemsTaskSuccess) 
                mediator.FullyUnlockLocationViaBorderPoint();
        }

        
        /// <summary>
        /// Takes the same 1-based slot number as the popup buttons and shifts it for the item
        /// lookup.
        /// </summary>
        private void OnFindButtonClicked(MapMediator mediator, int index)
        {
            mediator.SendGameEvent(MapGameEvent.DialogGenericButtonPressed);
            
            SaveGame.BorderUnlockItem item = mediator.GetBorderUnlockItem(index - 1);
            
            // Show navigation box so that the player can not interact with the map
            mediator.StartNavigation();
            // Moves the camera to the item's location before the unlocked-location popup opens.
            mediator.SetCameraToLocation(item.LocationName, false);
            
            // Unlock location
            mediator.StartUnlockedLocationPopup(item.LocationName);
        }
        
        public override void OnPopupButton01Clicked (MapMediator mediator)
        {
            OnFindButtonClicked(mediator, 1);
        }

        public override void OnPopupButton02Clicked (MapMediator mediator)
        {
            OnFindButtonClicked(mediator, 2);
        }

        public override void OnPopupButton03Clicked (MapMediator mediator)
        {
            OnFindButtonClicked(mediator, 3);
        }

        /// <summary>
        /// There is no fourth item slot, so button 4 does nothing; the currency and energy displays
        /// are likewise ignored in this state.
        /// </summary>
        public override void OnPopupButton04Clicked (MapMediator mediator)
        {
            
        }

        public override void OnPremiumCurrencyDisplayClicked (MapMediator mediator)
        {
            
        }
        
        public override void OnEnergyDisplayClicked (MapMediator mediator)
        {
            
        }

        /// <summary>
        /// The back button behaves exactly like the popup's close button.
        /// </summary>
        public override void OnBackButtonClicked (MapMediator mediator)
        {
            OnPopupCloseButtonClicked(mediator);
        }
    }
}
