namespace Source.Core.WebServices.Payloads
{
    /// <summary>
    /// The base of every request body sent to the web backend.
    /// </summary>
    public abstract class Payload
    {
    }
}
