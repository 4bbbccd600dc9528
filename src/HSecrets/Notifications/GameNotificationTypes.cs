/*
 * Notification kinds with explicit values 0 to 6, so stored numbers survive reordering.
 */
namespace HSecrets.Notifications
{
    public enum GameNotificationTypes
    {
        EnergyRefilled = 0,
        SceneUpgraded = 1,
        TrackBuilt = 2,
        LeaderboardRival = 3,
        AgencyBonusReady = 4,
        CharacterChallenge = 5,
        BorderPointChallenge = 6
    }
}
