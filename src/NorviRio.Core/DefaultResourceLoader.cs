/*
 * Reads text resources by joining each requested path onto a base path fixed at construction,
 * empty by default.
 */
using System.IO;

namespace NorviRio.Core
{
	public class DefaultResourceLoader : IResourceLoader
	{
		private string _basePath = string.Empty;

		public DefaultResourceLoader()
			: this(string.Empty)
		{
		}

		public DefaultResourceLoader(string basePath)
		{
			_basePath = basePath;
		}

		public string ReadAllText(string path)
		{
			return File.ReadAllText(Path.Combine(_basePath, path));
		}
	}
}
