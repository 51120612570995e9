/*
 * A read-only Json.NET converter for bool targets that accepts 1 and 0 as well as ordinary boolean
 * tokens.
 */
using Newtonsoft.Json;
using System;

namespace NorviRio.Core.Utils
{
	/// <summary>
	/// Used to convert 0/1 number booleans into true/false boolean values.
	/// </summary>
	class NumericBoolConverter : JsonConverter
	{
		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(bool);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// The token is compared as lowercased, trimmed text; anything other than 1 or 0 is
			// handed to a fresh default serializer.
			switch (reader.Value.ToString().ToLower().Trim())
			{
				case "1":
					return true;
				case "0":
					return false;
				default:
					return new JsonSerializer().Deserialize(reader, objectType);
			}
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// NOOP
		}
	}
}
