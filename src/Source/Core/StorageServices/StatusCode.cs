namespace Source.Core.StorageServices
{
    /// <summary>
    /// The outcome of a storage operation.
    /// </summary>
    public enum StatusCode
    {
        /// <summary>
        /// The operation succeeded. The callers come from different versions and spell it OK, Success
        /// or Responded; the three names are one code.
        /// </summary>
        OK,
        Success = OK,
        Responded = OK,

        /// <summary>
        /// The file doesn't exist.
        /// </summary>
        NotFound,

        /// <summary>
        /// The file couldn't be read, written or converted.
        /// </summary>
        Failed
    }
}
