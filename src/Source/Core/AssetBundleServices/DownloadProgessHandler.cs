namespace Source.Core.AssetBundleServices
{
	/// <summary>
	/// Reports the download of asset bundles: what is being downloaded and the progress from 0 to 1
	/// </summary>
	public delegate void DownloadProgessHandler(string message, float progress);
}
