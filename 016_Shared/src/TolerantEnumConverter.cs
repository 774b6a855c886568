/*
 * A Newtonsoft.Json converter for enum and nullable enum types that is lenient about unrecognised
 * input. For a string token, reading tries a case-insensitive name match; for an integer token, it
 * looks for a defined integer value. Anything else, including null tokens and unknown names or
 * numbers, falls back to a value named Unknown, then to the first name, or to null for nullable
 * types. Writing always emits the value's name.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace Shared
{
	public class TolerantEnumConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			var type = IsNullableType( objectType ) ? Nullable.GetUnderlyingType( objectType ) : objectType;
			return type.IsEnum;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			bool isNullable = IsNullableType(objectType);
			Type underlyingType = isNullable ? Nullable.GetUnderlyingType(objectType) : objectType;

			string[] names = Enum.GetNames(underlyingType);

			if (reader.TokenType == JsonToken.String)
			{
				// case insensitive string values
				string enumText = reader.Value?.ToString();

				if (!string.IsNullOrEmpty(enumText))
				{
					string match = names.Where(n => string.Equals(n, enumText, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
					if (match != null)
					{
						return Enum.Parse(underlyingType, match);
					}
				}
			}
			else if (reader.TokenType == JsonToken.Integer)
			{
				// integer enum values
				int enumVal = Convert.ToInt32(reader.Value);
				// Values are compared as int. For PluginState, 4 matches NotInstalled, while 3
				// matches nothing and falls through to Unknown.
				int[] values = (int[])Enum.GetValues(underlyingType);
				if (values.Contains(enumVal))
				{
					return Enum.Parse(underlyingType, enumVal.ToString());
				}
			}

			// For KeyboardLayout, which has no Unknown value, an unrecognised string becomes
			// International, the first name that Enum.GetNames returns.
			if (!isNullable)
			{
				// if an Unknown value: use it
				string unknownValue = names.Where(n => string.Equals(n, "Unknown", StringComparison.OrdinalIgnoreCase)).FirstOrDefault();

				// if no Unknown value exists: use first value (or default)
				unknownValue ??= names.First();
				return Enum.Parse(underlyingType, unknownValue);
			}

			return null;
		}

		/// <summary>
		/// For aliased values, this writes whichever name ToString picks; that name still reads
		/// back as the same value.
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => writer.WriteValue(value.ToString());

		private bool IsNullableType(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>);
	}
}
