/*
 * Defines the JSON payload of a social request and the challenge records that are persisted.
 * ParseRequestData turns a JSON string into SocialRequestData, and SocialRequestPersistedData
 * groups the character and friend challenge lists. Both challenge types store their creation time
 * as an invariant-culture string and expose a DateTime view over it that the JSON serialisers
 * skip.
 */
using System;
using System.Collections.Generic;
using Belviro.Social.Requests;
using Shared.JsonFx.Json;
using HSecrets;

namespace Belviro.Social.Data
{
    [Serializable]
    public class SocialRequestData
    {
        public int      RT;
        public string   C;
    };
    
    public static class SocialRequestFactory
    {
        public static SocialRequestData ParseRequestData(string data)
        {
            // Null or empty input returns null without parsing, so callers must handle a null
            // result.
            if (string.IsNullOrEmpty(data))
                return null;

            SocialRequestData requestData = JSONSerialiserAlternative.Parse<SocialRequestData>(data);
            return requestData;
        }

    }

    [Serializable]
    public class SocialRequestPersistedData
    {
        /// <summary>
        /// Both lists start empty on construction, so a new instance can be appended to without a
        /// null check.
        /// </summary>
        public List<CharacterChallengeData>  CharacterChallenges = new List<CharacterChallengeData>();
        public List<FriendChallengeData>     FriendChallenges = new List<FriendChallengeData>();
    }

    [Serializable]
    public class CharacterChallengeData
    {
        public Guid                      FromNpc;
        public ChallengeRequestData      RequestData;
        public bool                      Accepted;
        public string                    CreatedTimestampString;

        public CharacterChallengeData()
        {
            // The default timestamp is DateTime.MinValue, which the invariant culture writes as
            // 01/01/0001 00:00:00.
            DateTime min            = DateTime.MinValue;
            CreatedTimestampString  = min.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Both serialisers ignore this property, so only the string is saved. The getter parses on
        /// every read and throws FormatException on a malformed string. The setter drops fractions
        /// of a second, because the invariant general format has none; for example, 12:00:00.750
        /// reads back as 12:00:00.
        /// </summary>
        [Shared.JsonFx.Json.JsonIgnore, JsonFx.Json.JsonIgnore]
        public DateTime CreatedTimestampParsedTime
        {
            get { return DateTime.Parse(CreatedTimestampString, System.Globalization.CultureInfo.InvariantCulture); }
            set { CreatedTimestampString = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }
    }

    [Serializable]
    public class FriendChallengeData
    {
        public Guid                      From;
        public Guid                      To;
        public ChallengeRequestData      RequestData;
        public bool                      Accepted;
        public string                    CreatedTimestampString;

        public FriendChallengeData()
        {
            // The default is the same as in CharacterChallengeData: DateTime.MinValue written as
            // an invariant-culture string.
            DateTime min            = DateTime.MinValue;
            CreatedTimestampString  = min.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        [Shared.JsonFx.Json.JsonIgnore, JsonFx.Json.JsonIgnore]
        public DateTime CreatedTimestampParsedTime
        {
            get { return DateTime.Parse(CreatedTimestampString, System.Globalization.CultureInfo.InvariantCulture); }
            set { CreatedTimestampString = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        }

    }
}
