using Newtonsoft.Json;
using System;

namespace NorviRio.Core.Utils
{
	/// <summary>
	/// Used to convert CSV arrays in localization data to C# arrays.
	/// </summary>
	class CSVConverter : JsonConverter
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
			return objectType.IsArray ? true : false;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// Transform CSV into array
			string arrayString = string.Format("[{0}]", reader.Value.ToString());
			// The raw token is wrapped in brackets, so a CSV value such as 1,2,3 is parsed as the
			// JSON array [1,2,3].
			return JsonConvert.DeserializeObject(arrayString, objectType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			// NOOP: never used
		}
	}
}
