namespace NorviRio.Core
{
	/// <summary>
	/// Reads text resources.
	/// </summary>
	public interface IResourceLoader
	{
		string ReadAllText(string path);
	}
}
