using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Shared
{
    /// <summary>
    /// Converts an enum to and from the string of its EnumMember attribute.
    /// Where names share one value, the name with an EnumMember attribute is written.
    /// </summary>
    public class EnumMemberConverter : StringEnumConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var member = value?.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(field => field.IsDefined(typeof(EnumMemberAttribute), false) && Equals(field.GetValue(null), value));

            if (member == null)
            {
                base.WriteJson(writer, value, serializer);
                return;
            }

            writer.WriteValue(member.GetCustomAttribute<EnumMemberAttribute>().Value);
        }
    }
}
