namespace Source.Core.StorageServices
{
    /// <summary>
    /// The outcome of a storage operation, with the reason when it failed.
    /// </summary>
    public struct StorageResponse
    {
        public StorageResponse(StatusCode code, string message)
        {
            Code = code;
            Message = message;
        }

        public StatusCode Code { get; }

        public string Message { get; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Message) ? Code.ToString() : Code + ": " + Message;
        }
    }
}
