/*
 * Decides after a round whether to show an advert. It returns early while a scene switch is under
 * way, then counts the round. It shows an advert only if networking is ready and the provider
 * manager allows one now.
 */
using Belviro;
using Belviro.Core;
using Belviro.Network.Advertising;
using Belviro.Network.Advertising.AdvertProvider;
using HSecrets;

public static class AdvertHelper
{
  public static void ShowAdvertIfEligible()
  {
    if (SingletonManager.Get<SceneManager>().IsSwitching() == true)
    {
      Logging.Log("HOSShowingResultsState: Ad check requested already");
      return;
    }

    Logging.Log("HOSShowingResultsState: Checking to show advert after round");
    SaveGame saveGame = SingletonManager.Get<SaveGameBehaviour>().Data;
    // The round is counted before the network check, so rounds played offline still count.
    saveGame.IncrementRoundsPlayedForAdverts();

    if (SetupNetworking.IsNetworkReady == false)
    {
      Logging.LogError("No Internet is Available");
      return;
    }

    AdvertProviderManager advertProviderManager = SingletonManager.Get<AdvertProviderManager>();

    if (advertProviderManager.GetCanWeWatchAnAdvertNow(true) == true)
    {
      saveGame.RegisterAdvertWatch();
      advertProviderManager.ShowAdvert("End Round", true);
    }
    else
    {
      Logging.Log("HOSShowingResultsState: CanWeWatchAnAdvertNow == false");
    }
  }
}
