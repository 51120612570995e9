/*
 * Json.NET shape of an alias-change reply. EditAliasResponse does not extend Response; it is the
 * "data" payload of UserEditAliasResponse.
 */
namespace Source.Core.WebServices.Responses.User
{
    using Newtonsoft.Json;

    public sealed class EditAliasResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("bad_word")]
        public bool BadWord { get; set; }
    }

    public sealed class UserEditAliasResponse : Response
    {
        [JsonProperty("data")]
        public EditAliasResponse Data { get; set; }
    }
}
