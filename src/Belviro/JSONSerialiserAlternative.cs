using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Belviro
{
    /// <summary>
    /// Turns the game's data objects into JSON text and back. Public fields and public properties
    /// that can be both read and written are kept; members marked with either JsonIgnore attribute
    /// (JsonFx.Json or Shared.JsonFx.Json) are left out, and so are read-only properties, which are
    /// worked out from other data. Enums are written as their numbers.
    /// </summary>
    public static class JSONSerialiserAlternative
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            ContractResolver = new DataMembersContractResolver(),
            // Lists and objects that a constructor fills with defaults are replaced by the stored
            // ones, not added to.
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string AsString(object data)
        {
            return JsonConvert.SerializeObject(data, Settings);
        }

        public static T Parse<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }

        private class DataMembersContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = base.GetSerializableMembers(objectType);
                members.RemoveAll(member => IsIgnored(member));
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);

                // A property with a non-public setter is still restored.
                PropertyInfo propertyInfo = member as PropertyInfo;
                if (propertyInfo != null && propertyInfo.GetSetMethod(true) != null)
                {
                    property.Writable = true;
                }
                return property;
            }

            private static bool IsIgnored(MemberInfo member)
            {
                if (member.IsDefined(typeof(JsonFx.Json.JsonIgnoreAttribute), true) || member.IsDefined(typeof(Shared.JsonFx.Json.JsonIgnoreAttribute), true))
                {
                    return true;
                }

                PropertyInfo propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    return !propertyInfo.CanRead || propertyInfo.GetSetMethod(true) == null;
                }
                return false;
            }
        }
    }
}
