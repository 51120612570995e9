using Source.Core.WebServices.Responses;

namespace Source.Core.WebServices
{
    /// <summary>
    /// Receives the typed answer of a request.
    /// </summary>
    public delegate void ResponseHandler<T>(T response) where T : Response;

    /// <summary>
    /// Receives the raw answer of a request: its body and HTTP status code.
    /// </summary>
    public delegate void GeneralResponseHandler(string responseText, int statusCode);

    /// <summary>
    /// Sends a request in the API service's place: the full URL, the JSON body, where the raw answer goes,
    /// and the timeout in milliseconds.
    /// </summary>
    public delegate void PostRedirectHandler(string fullURL, string payload, GeneralResponseHandler onResponse, int timeoutMS);
}
