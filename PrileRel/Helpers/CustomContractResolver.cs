/*
 * Switches the names Json.NET uses for model properties between their attribute names and their C#
 * names; the choice is fixed per resolver instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace PrileRel.Helpers
{
    public class CustomContractResolver : DefaultContractResolver
    {
        private readonly bool _serialize;

        // serialize: true keeps the [JsonProperty] names, false uses the properties' own names
        public CustomContractResolver(bool serialize)
        {
            _serialize = serialize;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (!_serialize)
            {
                // UnderlyingName is the C# member name, so a property Foo marked
                // [JsonProperty("foo_id")] is then read and written as "Foo".
                property.PropertyName = property.UnderlyingName;
            }
            return property;
        }
    }
}
