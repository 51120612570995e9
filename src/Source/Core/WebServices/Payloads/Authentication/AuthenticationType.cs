namespace Source.Core.WebServices.Payloads.Authentication
{
    /// <summary>
    /// The kind of device a client authenticates with (sent as its name).
    /// </summary>
    public enum AuthenticationType
    {
        Computer,
        Device,
        Guest,
        Steam
    }
}
