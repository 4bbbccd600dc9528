/*
 * Explicit values 0 to 3; Display, being 0, is the default value.
 */
namespace HSecrets.Shop
{
    public enum ShopPopupCause
    {
      Display = 0,
      BorderPointUnlockNow = 1,
      EnergyPopup = 2,
      CompleteTrackBuilding = 3
    }
}
