namespace Source.Core.StorageServices
{
    /// <summary>
    /// Reads and writes the game's files: objects as JSON, or raw bytes.
    /// </summary>
    public interface IStorageService
    {
        StorageResponse Read<T>(out T data, LocationDirectory location, string fileName);

        StorageResponse Write<T>(T data, LocationDirectory location, string fileName);

        StorageResponse ReadBytes(out byte[] data, LocationDirectory location, string fileName);

        StorageResponse WriteBytes(byte[] data, LocationDirectory location, string fileName);
    }
}
