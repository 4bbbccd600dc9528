/*
 * Internal, implicitly numbered endpoint identifiers; the semicolon after the enum body is allowed
 * by the language and has no effect.
 */
namespace Belviro.Social.GooglePlay
{
    #region Graph API IDs
    internal enum GoogleAPI
    {
        webpicasa,
        plus_v1_people_me,
        plus_v1_people_me_people_connected,
        plus_v1_people_me_people_visible,
        m8_feeds_photos,
        s2_photos_profile_me,
        m8_feeds_contacts
    };
    #endregion
}
