using Newtonsoft.Json;

namespace Source.Core.WebServices.Responses
{
    /// <summary>
    /// The base of every answer of the web backend: the body's "success" and "error" fields,
    /// and the HTTP status the answer came with.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// The "success" field of the answer's body.
        /// </summary>
        [JsonProperty("success")]
        public bool APISuccess { get; set; }

        /// <summary>
        /// The "error" field of the answer's body, when the backend sent one.
        /// </summary>
        [JsonProperty("error")]
        public ErrorResponse Error { get; set; }

        /// <summary>
        /// True when the request went through (a 2xx status) and the backend accepted it.
        /// </summary>
        [JsonIgnore]
        public bool Success { get; private set; }

        /// <summary>
        /// The HTTP status code of the answer (or the code the client put in its place).
        /// </summary>
        [JsonIgnore]
        public int StatusCode { get; private set; }

        /// <summary>
        /// False when no answer body could be read.
        /// </summary>
        [JsonIgnore]
        public bool HasData { get; internal set; }

        /// <summary>
        /// Sets the outcome of an answer that was read: success is the backend's verdict, which only counts
        /// with a 2xx status.
        /// </summary>
        public void Initialize(bool success, int statusCode)
        {
            Success = success && statusCode >= 200 && statusCode < 300;
            StatusCode = statusCode;
            HasData = true;
        }
    }

    /// <summary>
    /// The "error" object of an answer.
    /// </summary>
    public class ErrorResponse
    {
        [JsonProperty("code")]
        public int PlatformCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return PlatformCode + ": " + Message;
        }
    }
}
