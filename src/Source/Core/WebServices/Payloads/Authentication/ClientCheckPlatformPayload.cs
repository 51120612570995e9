using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Source.Core.WebServices.Payloads.Authentication {
	#region Payload
	/// <summary>
	///  Represents check platforms payload.
	/// </summary>
    public sealed class AccountCheckPlatformPayload : Payload {
		/// <summary>
		/// Initializes a new instance of the <see cref="AccountCheckPlatformPayload"/> class.
		/// </summary>
		public AccountCheckPlatformPayload() { }

		/// <summary>
		/// The payload's data.
		/// </summary>
		[JsonProperty("data")]
		public AccountCheckPlatformPayloadData Data { get; set; }
	}
	#endregion

	#region AccountCheckPlatformPayloadData
	/// <summary>
	///  Represents check platforms payload data.
	/// </summary>
	public sealed class AccountCheckPlatformPayloadData {
		/// <summary>
		/// Initializes a new instance of the <see cref="AccountCheckPlatformPayloadData"/> class.
		/// </summary>
		public AccountCheckPlatformPayloadData() { }

		/// <summary>
		/// The device ID.
		/// </summary>
		[JsonProperty("device_id")]
		public string DeviceID { get; set; }

		/// <summary>
		/// The device type.
		/// </summary>
		[JsonProperty("device_type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public AuthenticationType DeviceType { get; set; }

		/// <summary>
		/// The platform ID.
		/// </summary>
		[JsonProperty("platform_id")]
		public string PlatformID { get; set; }

		/// <summary>
		/// The platform type.
		/// </summary>
		[JsonProperty("platform_type")]
		public string PlatformType { get; set; }
	}
	#endregion
}
