/*
 * Downloads, caches and tracks Unity asset bundles for one platform. Initialize fetches the bundle
 * named after the platform and reads the AssetBundleManifest inside it. That bundle comes from the
 * CDN, which also saves a copy to persistent storage, or, when there is no CDN URL, from that
 * saved copy. It then fetches every listed bundle and dependency in parallel, using matching
 * copies under StreamingAssets where they exist. Loaded bundles sit in one dictionary keyed by
 * bare bundle name, with manual reference counts. After Initialize, a lookup of a missing bundle
 * starts a background download, which Tick forgets once it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Source.Core.ResourceServices;
using Source.Core.Settings;
using Source.Core.StorageServices;
using SBM;
using SBM.DependencyInjection;
using SBM.Logging;
using SBM.Tickers;
using UnityEngine;
using UnityEngine.Networking;
using ILogger = SBM.Logging.ISBMLog;

namespace Source.Core.AssetBundleServices
{
	public class AssetBundleService : IAssetBundleService, ITickable
	{
		/// <summary>
		/// Separator used both to build CDN URLs and to cut a path down to its last segment in
		/// StripBundleName.
		/// </summary>
		private const char EndSlash = '/';

		[Inject] public BuildSettings BuildSettings
		{
			set { _buildSettings = value; }
		}

		[Inject] public ICoroutine CoroutineService
		{
			set { _coroutineService = value; }
		}

		[Inject] public InternetReachabilityVerifier InternetReachabilityVerifier
		{
			set { _verifier = value; }
		}

		[Inject] public IStorageService StorageService { get; set; }

		public bool Loaded => _loaded;
		public bool HasFailed => _hasFailed;

		/// <summary>
		/// Keyed by the bundle name with any path removed; each entry starts with a reference count
		/// of zero.
		/// </summary>
		private Dictionary<string, LoadedAssetBundle> _loadedAssetBundles;
		/// <summary>
		/// Downloads started on demand by GetLoadedAssetBundle, keyed by the requested name; an
		/// entry blocks a second download of the same bundle until Tick removes it.
		/// </summary>
		private Dictionary<string, SBMCoroutine> _downloadingBundles;
		private ILogger _logger;
		private AssetBundleManifest _manifest;
		private BuildSettings _buildSettings;
		private ICoroutine _coroutineService;

		/// <summary>
		/// Fraction from 0 to 1 shared by both download routines and passed to DownloadProgress
		/// subscribers.
		/// </summary>
		private float _downloadProgress;
		/// <summary>
		/// Scratch list reused by Tick, because entries cannot be removed from the dictionary while
		/// it is being enumerated.
		/// </summary>
		private List<string> _removeDownloads;

		private bool _hasFailed;
		private string _platform;
		/// <summary>
		/// CDN base passed to Initialize; GenerateURL uses it only when BuildSettings has no CDNURL
		/// of its own.
		/// </summary>
		private string _cdnURL;
		private bool _isOffline;

		/// <summary>
		/// Set once Initialize has tried to load the manifest's bundles, even if downloads failed;
		/// CollectAllAsset waits on it.
		/// </summary>
		private bool _loaded;

		private InternetReachabilityVerifier _verifier;

		public event DownloadProgessHandler DownloadProgress;

		/// <summary>
		/// Reset creates the collections here, so the null checks in later methods pass from the
		/// start.
		/// </summary>
		public AssetBundleService(ILogger logger)
		{
			_logger = logger;
			Reset();
		}

		/// <summary>
		/// Swaps in empty collections without unloading anything, so bundles still held elsewhere
		/// stay in memory; DownloadVersionedAssetBundleMulti calls it after a failed download.
		/// </summary>
		public void Reset()
		{
			_loadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
			_downloadingBundles = new Dictionary<string, SBMCoroutine>();
			_removeDownloads = new List<string>();

			_downloadProgress = 0f;
		}

		/// <summary>
		/// Unloads every bundle together with the objects loaded from it, then stops download
		/// coroutines that are still running; _loaded keeps its value.
		/// </summary>
		public void Dispose()
		{
			if (_loadedAssetBundles != null && _loadedAssetBundles.Count > 0)
			{
				foreach (var kpv in _loadedAssetBundles)
				{
					kpv.Value.Bundle.Unload(true);
				}

				_loadedAssetBundles.Clear();
			}
			// Unload all assetbundles and its loaded objects.
			AssetBundle.UnloadAllAssetBundles(true);

			if (_downloadingBundles != null && _downloadingBundles.Count > 0)
			{
				foreach (var kpv in _downloadingBundles)
				{
					SBMCoroutine coroutine = kpv.Value;
					if (coroutine != null && coroutine.IsRunning)
					{
						coroutine.Stop();
					}
				}

				_downloadingBundles.Clear();
			}

			if (_removeDownloads != null && _removeDownloads.Count > 0) { _removeDownloads.Clear(); }
		}

		/// <summary>
		/// Coroutine; run it to the end before using other methods, because on-demand downloads
		/// only start once _manifest is set.
		/// </summary>
		public IEnumerator Initialize(string platform, string cdnURL)
		{
			_hasFailed = false;
			_platform = platform;
			_cdnURL = cdnURL;
			_isOffline = false;

			// An empty CDN URL switches to reading the platform bundle from the persistent storage
			// copy written by an earlier online run.
			if (string.IsNullOrEmpty(cdnURL))
			{
				_isOffline = true;
			}

			#region Check Cache
			var paths = new List<string>();
			Caching.GetAllCachePaths(paths);
			for (int i = 0; i < paths.Count; ++i)
			{
				_logger.Log("Cache path: {0}", paths[i]);
			}
			#endregion

			_logger.Log("StreamingAssets path: {0}", Application.streamingAssetsPath);
			_logger.Log("CDN path: {0}", _cdnURL);


			// Verify if we are already loaded
			if (_loaded)
			{
				// A second Initialize unloads everything from the first run before loading again.
				Dispose();
			}

			DownloadProgessHandler progessHandler = DownloadProgress;
			if (!string.IsNullOrEmpty(_platform))
			{
				// if asset bundles are not stored on device. Download and store
				if (!_isOffline)
				{
					// Adds the platform bundle on success; on a failed request nothing is added,
					// the lookup below returns null and the run is marked failed.
					yield return DownloadAndStoreAssetBundle(_platform);
				}
				else
				{
					// get from storage
					byte[] bytes;
					// Reads the bytes that DownloadAndStoreAssetBundle saved under the platform
					// name.
					StorageResponse response = StorageService.ReadBytes(out bytes, LocationDirectory.Persistent, _platform);
					if (response.Code != StatusCode.OK)
					{
						_logger.LogError("Could not read Manifest from storage. Error: {0}", response);
					}

					// create from memory
					var bundle = AssetBundle.LoadFromMemory(bytes);

					// add to cache
					AddToLoadedBundles(_platform, bundle);
				}

				// load manifest
				LoadedAssetBundle manifestBundle = GetLoadedAssetBundle(platform);
				// On the first run _manifest is still null here, so a missing platform bundle does
				// not start an on-demand download and goes to the else branch.
				if (manifestBundle != null)
				{
					var operation = new AssetBundleManifestAsyncOperation(manifestBundle, AssetBundleUtility.AssetBundleManifestName);
					// setup progress
					if (progessHandler != null && manifestBundle.Bundle != null)
					{
						progessHandler.Invoke(manifestBundle.Bundle.name, 0f);
					}

					yield return operation;

					_manifest = operation.Asset;

					// Holds each bundle name once, followed by its dependencies: manifest bundles
					// [a, b] with a depending on c give [a, c, b].
					var assetBundlesToLoad = new List<string>();

					var totalBundlesLoadTime = Time.time;

					if (_manifest != null && _loadedAssetBundles != null)
					{
						// load all assetbundles
						string[] bundles = _manifest.GetAllAssetBundles();
						// The list is never empty when this branch runs, which keeps the
						// per-bundle fraction in the multi download finite.
						if (bundles != null && bundles.Length > 0)
						{
							for (int i = 0; i < bundles.Length; ++i)
							{
								string bundle = bundles[i];
								if (!assetBundlesToLoad.Contains(bundle))
								{
									assetBundlesToLoad.Add(bundle);
								}

								var dependencies = _manifest.GetAllDependencies(bundle);
								if (dependencies != null && dependencies.Length > 0)
								{
									for (int j = 0; j < dependencies.Length; ++j)
									{
										string dependency = dependencies[j];
										if (!assetBundlesToLoad.Contains(dependency))
										{
											assetBundlesToLoad.Add(dependency);
										}
									}
								}
							}

							yield return _coroutineService.StartCoroutine(DownloadVersionedAssetBundleMulti(assetBundlesToLoad));
						}
					}

					// Set even after failures, so waiting callers resume; HasFailed tells the two
					// outcomes apart.
					_loaded = true;

					if (!_hasFailed)
					{
						_logger.Log("AssetBundles loaded: {0} - Total time: {1}", assetBundlesToLoad.Count, Time.time - totalBundlesLoadTime);
					}
					else
					{
						_logger.Log("Failed downloading all {0} asset bundles", assetBundlesToLoad.Count);
					}
				}
				else
				{
					_hasFailed = true;
					_logger.LogError("unable to get manifest!");
				}
			}
			else
			{
				_logger.LogError("Platform is invalid! Platform: {0}", _platform);
			}
		}

		/// <summary>
		/// Returns null when the bundle is not loaded, and that lookup may start a background
		/// download; a successful lookup adds one reference, which UnloadAssetBundle later
		/// releases.
		/// </summary>
		public AssetBundleLoadAsyncOperation<T> GetAssetAsync<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
		{
			AssetBundleLoadAsyncOperation<T> request = null;

			var bundle = GetLoadedAssetBundle(assetBundleName);
			if (bundle != null)
			{
				request = new AssetBundleLoadAssetAsyncOperation<T>(bundle, assetName);
			}
			else
			{
				_logger.LogError("Unable to get loaded asset bundle: ABName: {0} Asset: {1}", assetBundleName, assetName);
			}
			return request;
		}

		/// <summary>
		/// Same lookup and null result as GetAssetAsync, with the bundle wrapped in a scene load
		/// operation.
		/// </summary>
		public LoadLevelAsyncOperation GetSceneAsync(string assetBundleName, string sceneName, bool additive, bool allowSceneActivation)
		{
			LoadLevelAsyncOperation request = null;

			var bundle = GetLoadedAssetBundle(assetBundleName);
			if (bundle != null)
			{
				request = new AssetBundleLoadLevelAsyncOperation(bundle, sceneName, additive, allowSceneActivation);
			}
			else
			{
				_logger.LogError("Can't find level AssetBundle: {0} Scene: {1}", assetBundleName, sceneName);
			}
			return request;
		}

		/// <summary>
		/// Does nothing without a coroutine service; the callback is never invoked if the bundle is
		/// still missing once Initialize has finished.
		/// </summary>
		public void GetAllAssets<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object
		{
			if (_coroutineService != null)
			{
				_coroutineService.StartCoroutine(CollectAllAsset(assetBundleName, onAssetLoaded));
			}
		}

		private IEnumerator CollectAllAsset<T>(string assetBundleName, AssetsFoundHandler<T> onAssetLoaded) where T : UnityEngine.Object
		{
			// wait for assets to be loaded
			while (!_loaded) { yield return null; }

			var loaded = GetLoadedAssetBundle(assetBundleName);
			if (loaded != null)
			{
				// LoadAllAssetsAsync<T> returns only objects of type T, so each cast below
				// matches.
				var operation = loaded.Bundle.LoadAllAssetsAsync<T>();

				yield return operation;

				var loadedAssets = operation.allAssets;
				var count = loadedAssets.Length;
				T[] assets = new T[count];
				for (int i = 0; i < count; ++i)
				{
					assets[i] = (T)loadedAssets[i];
				}

				onAssetLoaded?.Invoke(assets);
			}
		}

		/// <summary>
		/// Worked count: a bundle is added with 0 references, and one GetAssetAsync call raises it
		/// to 1. The lookup here raises it to 2 and the line below lowers it to 1. The private
		/// overload then drops it to 0 and unloads the bundle.
		/// </summary>
		public void UnloadAssetBundle(string assetbundleName)
		{
			var bundle = GetLoadedAssetBundle(assetbundleName);
			if (bundle != null)
			{
				// the lookup above added a reference of its own
				bundle.ReferenceCount--;
				UnloadAssetBundle(bundle);
			}
			else
			{
				_logger.LogError("Can't find bundle to remove AssetBundle: {0}", assetbundleName);
			}

		}

		/// <summary>
		/// Unload(false) frees the bundle but leaves objects already loaded from it in memory; the
		/// entry is removed under the stripped name, matching how AddToLoadedBundles stored it.
		/// </summary>
		private void UnloadAssetBundle(LoadedAssetBundle bundle)
		{
			if (bundle != null && bundle.Bundle != null)
			{
				var assetBundle = bundle.Bundle;

				if (--bundle.ReferenceCount == 0)
				{
					assetBundle.Unload(false);
					if (_loadedAssetBundles != null)
					{
						_loadedAssetBundles.Remove(StripBundleName(assetBundle.name));
					}
				}
			}
		}

		/// <summary>
		/// Forgets finished on-demand downloads, so a bundle whose download failed can be requested
		/// again by a later lookup.
		/// </summary>
		public void Tick()
		{
			if (_downloadingBundles != null && _downloadingBundles.Count > 0 && _removeDownloads != null)
			{
				_removeDownloads.Clear();

				foreach (var kpv in _downloadingBundles)
				{
					SBMCoroutine coroutine = kpv.Value;
					if (coroutine != null && !coroutine.IsRunning)
					{
						_removeDownloads.Add(kpv.Key);
					}
				}

				for (int i = 0; i < _removeDownloads.Count; ++i)
				{
					_downloadingBundles.Remove(_removeDownloads[i]);
				}
			}
		}

		/// <summary>
		/// Central lookup behind every public accessor. A hit increments the reference count. A
		/// miss starts a download only when the manifest is loaded and no download for that name is
		/// in flight, and this call still returns null.
		/// </summary>
		private LoadedAssetBundle GetLoadedAssetBundle(string assetBundleName)
		{
			LoadedAssetBundle bundle = null;

			if (_loadedAssetBundles != null && !_loadedAssetBundles.TryGetValue(assetBundleName, out bundle) && _manifest != null
				&& (_downloadingBundles == null || !_downloadingBundles.ContainsKey(assetBundleName)))
			{
				_logger.LogWarning("GetLoadedAssetBundle Could not find asset {0}", assetBundleName);

				// use debug hash to override asset
				var hash = _manifest.GetAssetBundleHash(assetBundleName);

				// kickoff download into cache
				// This if for handling downloading individual asset bundles post initialize of asset bundle system
				// i.e. downloading any un-initialized avatar.
				var coroutine = _coroutineService.SBMStartCoroutine(DownloadVersionedAssetBundle(assetBundleName, hash, 0f, 1f));

				// cache coroutine so we can stop it later if needed. We also want to prevent duplicate requests for the same asset bundle
				if (coroutine != null && _downloadingBundles != null)
				{
					_downloadingBundles.Add(assetBundleName, coroutine);
				}
			}

			// ok if found, add refence count
			if (bundle != null)
			{
				bundle.IncreaseReferenceCount();
			}

			return bundle;
		}

		/// <summary>
		/// Prefers the CDN URL from BuildSettings over the one given to Initialize and appends the
		/// platform and a slash; with platform "Android" the result is base + "Android/", to which
		/// bundle names are appended.
		/// </summary>
		private string GenerateURL()
		{
			string url = string.Empty;

			if (_buildSettings != null && !string.IsNullOrEmpty(_buildSettings.APISettings.CDNURL))
			{
				url = _buildSettings.APISettings.CDNURL + _platform + EndSlash;
			}
			else
			{
				url = _cdnURL + _platform + EndSlash;
			}

			return url;
		}

		/// <summary>
		/// A true result also counts as a reference on the bundle, since the check goes through
		/// GetLoadedAssetBundle.
		/// </summary>
		public bool AssetBundleContains(string assetBundleName, string assetName)
		{
			bool contains = false;
			var loaded = GetLoadedAssetBundle(assetBundleName);
			if (loaded != null)
			{
				contains = loaded.Contains(assetName);
			}
			return contains;
		}

		/// <summary>
		/// Fetches a bundle by plain GET with no version hash, loads it from the response bytes and
		/// saves those bytes under the same name for offline runs.
		/// </summary>
		private IEnumerator DownloadAndStoreAssetBundle(string assetBundleName)
		{
			var url = GenerateURL() + assetBundleName;
			// download to cache
			using (UnityWebRequest request = UnityWebRequest.Get(url))
			{
				// Send the request then wait here until it returns
				yield return request.SendWebRequest();
				if (request.isNetworkError || request.isHttpError)
				{
					_logger.LogError("Download failure! Error: {0} Code: {1} URL: {2}", request.error, request.responseCode, url);

					yield break;
				}

				var bundle = AssetBundle.LoadFromMemory(request.downloadHandler.data);
				AddToLoadedBundles(assetBundleName, bundle);

				// write to temp storage
				StorageResponse response = StorageService.WriteBytes(request.downloadHandler.data, LocationDirectory.Persistent, assetBundleName);
				if (response.Code != StatusCode.OK)
				{
					_logger.LogError("Could not write bundle to storage. Error: {0}", response);
				}
			}
		}

		/// <summary>
		/// Passing the manifest hash lets Unity's cache serve a matching cached copy, and a crc of
		/// 0 skips the CRC check; the result is stored under the bundle's own name.
		/// </summary>
		private IEnumerator DownloadVersionedAssetBundle(string assetBundleName, Hash128 versionHash, float startDownloadPercent, float endDownloadPercent)
		{		
			string url = GenerateURL() + assetBundleName;

			// need to wait for internet verifier to be ready
			if (_verifier.status != InternetReachabilityVerifier.Status.NetVerified)
			{
				yield return null;
			}

			// Skips the request when the bundle is already in the dictionary.
			if ( _loadedAssetBundles != null && !_loadedAssetBundles.ContainsKey(assetBundleName))
			{
				// download and cache bundle only if needed
				using (UnityWebRequest request = UnityWebRequestAssetBundle.GetAssetBundle(url, versionHash, 0))
				{
					// Send the request then wait here until it returns
					var requestOperation = request.SendWebRequest();

					while (requestOperation.progress < 1.0f)
					{
						// The networking module's progress is increased in 50% increments for some reason
						// so instead of setting the progress directly we interpolate between the start and end percents.
						if (startDownloadPercent != -1f || endDownloadPercent != -1f)
						{
							_downloadProgress = Mathf.Lerp(startDownloadPercent, endDownloadPercent, requestOperation.progress);
						}


						var progessHandler = DownloadProgress;
						if (progessHandler != null)
						{
							progessHandler.Invoke(assetBundleName, _downloadProgress);
						}

						yield return null;
					}

					// just to be safe
					_downloadProgress = endDownloadPercent;
					// On error nothing is added, and Tick later clears the entry so the bundle can
					// be requested again.
					if (request.isNetworkError || request.isHttpError)
					{
						_logger.LogError("Download failure! Error: {0}", request.error);
						yield break;
					}
					var bundle = DownloadHandlerAssetBundle.GetContent(request);
					AddToLoadedBundles(bundle.name, bundle);
				}
			}
		}

		/// <summary>
		/// Sends one request per bundle at once and waits for all of them; a single error aborts
		/// and disposes every request, clears the service state with Reset and sets _hasFailed.
		/// </summary>
		private IEnumerator DownloadVersionedAssetBundleMulti(List<string> assetBundles)
		{
			string streamingAssetBundlePath = Application.streamingAssetsPath;
			List<string> streamingAssetBundles = new List<string>();

			if (Directory.Exists(streamingAssetBundlePath))
			{
				var files = Directory.GetFiles(
					streamingAssetBundlePath, "*", SearchOption.AllDirectories);

				// The prefix length includes the separator, so a file under the StreamingAssets
				// folder such as .../weapons is cut down to "weapons".
				int prefixLength = streamingAssetBundlePath.Length; //(directory path length)
				if (streamingAssetBundlePath.Substring(prefixLength - 1) != "/")
				{
					prefixLength++;
					streamingAssetBundlePath += '/'; //For opening later
				}

				for (int index = 0; index < files.Length; ++index)
				{
					string shortPath = files[index].Substring(prefixLength);
					// Only names without a dot count as bundles, which leaves out the .manifest
					// files and anything else with an extension.
					if (!shortPath.Contains(".")) streamingAssetBundles.Add(shortPath);
				}
			}

			int bundleCount = assetBundles.Count;
			int validLocalBundles = 0;
			// percentPerBundle is the share of each bundle: with 4 bundles, each one adds 0.25.
			float lastTimeCheck = Time.time, lastDownloadedCheck = 0, percentPerBundle = 1f / bundleCount, downloadDelta = 0f, percentLoaded = 0f, downloadedMbs = 0, downloadSpeed = 0;
			UnityWebRequest[] requests = new UnityWebRequest[bundleCount];
			AsyncOperation[] operations = new AsyncOperation[bundleCount];

			// Generate requests and send them so that they can complete in parallel

			if (_isOffline || _verifier.status == InternetReachabilityVerifier.Status.NetVerified)
			{
				for (int i = 0; i < bundleCount; ++i)
				{
					// Generate the URL for this request from the bundleURL and version information from _assetBundleManifest.GetAssetBundleHash()
					string assetBundleName = assetBundles[i];
					string url = string.Empty;

					// Get Version of asset bundle
					var versionHash = _manifest.GetAssetBundleHash(assetBundleName);

					// A StreamingAssets copy is used only when the sixth line of its .manifest
					// file carries the same hash as the loaded manifest; otherwise the bundle
					// comes from the CDN.
					if (streamingAssetBundles.Count > 0 && streamingAssetBundles.Contains(assetBundleName))
					{
						string path = streamingAssetBundlePath + assetBundleName + ".manifest";

						string path2 = streamingAssetBundlePath + assetBundleName;
						if (File.Exists(path))
						{
							string[] data = File.ReadAllLines(path);
							if (data.Length >= 6)
							{
								string hashCode = data[5];
								//data[5] is the Hash128 but cannot cast it directly (unity enum), so we take only the hash code and compare it

								string realHashCode = hashCode.Substring(hashCode.IndexOf("Hash") + 6);

								if (realHashCode == versionHash.ToString())
								{
									url = "file://" + path2;
									++validLocalBundles;
								}
							}
						}

					}
					if (url == string.Empty)
					{
						url = GenerateURL() + assetBundleName;
					}

					var request = UnityWebRequestAssetBundle.GetAssetBundle(url, versionHash, 0);
					requests[i] = request;
					operations[i] = request.SendWebRequest();
				}


				// Wait for each request to complete
				while (true)
				{
					int completeCount = 0;
					Int64 downloadedBytes = 0;
					for (int i = 0; i < bundleCount; ++i)
					{
						// ignore local, bytes are always 0
						if (requests[i].url.IndexOf("file://") < 0)
						{
							downloadedBytes += (Int64)requests[i].downloadedBytes;
						}

						if (requests[i].isNetworkError || requests[i].isHttpError)
						{
							_logger.LogError("Download failure! Error: {0}", requests[i].error);
							_hasFailed = true;

							// Make sure to cleanup partially complete requests before invoking `break`
							for (int j = 0; j < requests.Length; ++j)
							{
								requests[j].Abort();
								requests[j].Dispose();
							}

							// Reset drops every bundle loaded so far from the dictionary, the
							// platform bundle included.
							Reset();

							yield break;
						}

						if (operations[i].progress == 1f) { ++completeCount; }
					}

					if (completeCount < bundleCount)
					{
						// Reports one bundle ahead of those completed: with 4 bundles and 1
						// complete, the progress is 0.5.
						_downloadProgress = (completeCount + 1) * percentPerBundle;
						yield return null;
					}
					else
					{
						break; // Done - exit the loop.
					}

					// Calculate download speed 
					downloadedMbs = Mathf.Round(downloadedBytes / 1048576.0f * 100f) / 100f;
					percentLoaded = Mathf.Round(_downloadProgress * 100f);
					float timeDelta = Time.time - lastTimeCheck;
					// Speed is measured over windows of at least one second: 2,097,152 new bytes
					// over 2 seconds give 1024 Kb/s.
					if (timeDelta >= 1)
					{
						downloadDelta = downloadedBytes - lastDownloadedCheck;
						downloadSpeed = Mathf.Round((downloadDelta / 1024.0f) / timeDelta);
						lastTimeCheck = Time.time;
						lastDownloadedCheck = downloadedBytes;
					}

					// keep track of download progress vs download speed
					string downloadSpeedText = string.Empty;
					if (downloadSpeed > 0)
					{
						// Above 1024 Kb/s the text switches to Mb/s with two decimals, so 3072
						// Kb/s shows as (3Mb/s).
						if (downloadSpeed > 1024)
						{
							downloadSpeedText = "(" + (Mathf.Round((downloadSpeed * 100f) / 1024.0f) / 100f) + "Mb/s)";
						}
						else
						{
							downloadSpeedText = "(" + downloadSpeed + "Kb/s)";
						}
					}

					var progessHandler = DownloadProgress;
					if (progessHandler != null)
					{
						// No text is sent until some remote bytes arrive, so a load made entirely
						// from local files reports nothing here.
						if (downloadedMbs > 0)
						{
							progessHandler.Invoke(((float)percentLoaded).ToString() + "% - " + downloadedMbs + "Mb downloaded " + downloadSpeedText, _downloadProgress);
						}
					}
				}

				for (int i = 0; i < requests.Length; ++i)
				{
					// Bundles are stored under their own names; a null content marks the run
					// failed, but the other bundles are still added.
					var content = DownloadHandlerAssetBundle.GetContent(requests[i]);

					if (content != null)
					{
						AddToLoadedBundles(content.name, content);
					}
					else
					{
						_hasFailed = true;
						_logger.LogError("Bundle content could not be retrieved: {0}, progress: {1}, isDone: {2}, error: {3}", requests[i].url, operations[i].progress, operations[i].isDone, requests[i].error);
					}
				}

				// Cleanup the web requests, no need to set new items to null
				for (int i = 0; i < requests.Length; ++i)
				{
					requests[i].Dispose();
				}
			}
			else
			{
				_hasFailed = true;
				_logger.LogError("Internet reachability not verified, asset bundles were not downloaded");
			}
		}

		/// <summary>
		/// The key is the name with any path removed, and Dictionary.Add throws if that key is
		/// already present. When a manifest is loaded, other cached versions under that name are
		/// cleared, keeping only the manifest's hash.
		/// </summary>
		private void AddToLoadedBundles(string assetBundleName, AssetBundle bundle)
		{
			if (bundle != null)
			{
				// Set up the LoadedAssetBundle instance
				var loadedBundle = new LoadedAssetBundle(bundle);

				// Store the bundle in _loadedAssetBundles
				if (_loadedAssetBundles != null && !string.IsNullOrEmpty(assetBundleName))
				{
					_loadedAssetBundles.Add(StripBundleName(assetBundleName), loadedBundle);

					// clear out old versions if manifest exists
					if (_manifest != null)
					{
						Caching.ClearOtherCachedVersions(StripBundleName(assetBundleName), _manifest.GetAssetBundleHash(assetBundleName));
					}
				}
			}
		}

		/// <summary>
		/// Keeps the text after the last slash, so "Android/weapons" becomes "weapons"; a name
		/// without slashes comes back unchanged.
		/// </summary>
		private string StripBundleName(string assetBundleName)
		{
			var splits = assetBundleName.Split(EndSlash);
			if (splits.Length > 0)
			{
				assetBundleName = splits[splits.Length - 1]; // drop url
			}
			return assetBundleName;
		}
	}
}
