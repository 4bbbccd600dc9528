/*
 * Serializable profile data: Person holds one user's id, name, first name, gender and locale, and
 * the profile response adds that person's friends as a Person list.
 */
using System;
using System.Collections.Generic;

namespace Belviro.Social.Facebook.FacebookSDKData
{
    [Serializable]
    public class ProfileRequestResponse : Person
    {
        public FriendsData friends;
    }

    // For people
    [Serializable]
    public class Person
    {
        public string id;
        public string name;
        public string first_name;
        public string gender;
        public string locale;
    }

    [Serializable]
    public class FriendsData
    {
        public List<Person> data;
    }
}
