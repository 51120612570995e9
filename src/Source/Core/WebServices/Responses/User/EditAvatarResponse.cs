/*
 * Json.NET shape of an avatar-change reply: EditAvatarResponse reads "data" into AvatarData, which
 * holds the avatar id.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class AvatarData
    {
        [JsonProperty("avatar_id")]
        public int AvatarID { get; set; }
    }

    public sealed class EditAvatarResponse : Response
    {
        [JsonProperty("data")]
        public AvatarData Data { get; set; }
    }
}
