/*
 * Request kinds implicitly numbered 0 to 8 in declaration order, so inserting a member renumbers
 * every later one.
 */
namespace Belviro.Social.Data
{
    /// <summary>
    /// Request types
    /// </summary>
    public enum SocialRequestType
    {
        FacebookInvite,
        CountryCrossingHelpRequest,
        CountryCrossingHelpResponse,
        PremiumCurrencyGift,
        AskForEnergyRequest,
        AskForEnergyResponse,
        CharacterChallengeRequest,
        FriendChallengeRequest,
        FriendChallengeResponse
    }
}
