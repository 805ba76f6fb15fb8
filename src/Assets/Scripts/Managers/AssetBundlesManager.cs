using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Assets.Scripts.Managers
{
	/// <summary>
	/// Manages asset bundles for additional scenes and other media.
	/// 
	/// The list of asset bundles to be downloaded is loaded from the server backend.
	/// </summary>
	public class AssetBundlesManager : Manager<AssetBundlesManager>
	{
		/// <summary>
		/// Asset bundles iteration callback.
		/// </summary>
		public delegate void LoadAssetBundleCallback(string sceneName);

		/// <summary>
		/// Store for local saved asset-bundles JSON save.
		/// </summary>
		private SaveSystem<AssetBundlesSave> saveSystem;

		/// <summary>
		/// Loaded asset bundles.
		/// </summary>
		public List<AssetBundle> loadedAssetBundles = new List<AssetBundle>();

		/// <summary>
		/// Gets a value indicating whether this <see cref="T:AssetBundlesManager"/> 
		/// finished initializing its manifest.
		/// </summary>
		/// <value><c>true</c> if is initialized; otherwise, <c>false</c>.</value>
		public bool IsInitialized { get { return managerInitialized; } }

		/// <summary>
		/// The manager is initialized flag.
		/// </summary>
		private bool managerInitialized;

		/// <summary>
		/// The bussy flag.
		/// </summary>
		private bool bussy;

		/// <summary>
		/// The download retries counter.
		/// </summary>
		private int retries;

		/// <summary>
		/// Determines whether this instance is currently downloading an asset bundle.
		/// </summary>
		/// <returns><c>true</c> if this instance is downloading; otherwise, <c>false</c>.</returns>
		public bool IsDownloading()
		{
			return bussy;
		}

		/// <summary>
		/// Initialize the manager. Fetch the current manifest from the
		/// remote server and load the asset bundle store.
		/// </summary>
		protected override void Prepare()
		{
			// The stored list is loaded first so scene lookups work even when the server list
			// never arrives.
			saveSystem = new SaveSystem<AssetBundlesSave>("assets");
			saveSystem.FromStorage();

			Manager<BackendService>.Instance().GetAssetBundlesList((body) => {

				// An empty reply keeps the stored list and leaves the manager uninitialized.
				if (string.IsNullOrWhiteSpace(body))
				{
					return;
				}

				try
				{
					// Parsing into a separate save object means a malformed body throws before the
					// working list is replaced, so the previous list survives.
					var newSaveSystem = new SaveSystem<AssetBundlesSave>("assets");
					newSaveSystem.DataFromJson(body);

					saveSystem = newSaveSystem;
					saveSystem.SaveToStorage();

					// The listed bundles are downloaded at once, with the Downloads screen, so later
					// loads find them in the cache.
					StartCoroutine(DownloadAssetBundleList(saveSystem.Data().AssetBundlesSaveObjects));
				}
				catch (Exception)
				{
				}

				// Reached after a parse failure as well, so initialized does not mean the server
				// list was accepted.
				managerInitialized = true;

			}, () => {

				// On request failure the manager stays uninitialized and keeps the stored list.
				return;
			});
		}

		/// <summary>
		/// Unload all loaded asset bundles.
		/// </summary>
		public void TryToUnloadAssetBundle()
		{
			AssetBundle loaded = loadedAssetBundles.FirstOrDefault();

			while (loaded != null)
			{
				loaded.Unload(true);

				loadedAssetBundles.Remove(loaded);

				// Each pass removes the head, so the loop ends when the list is empty;
				// Unload(true) also destroys objects already loaded from the bundle.
				loaded = loadedAssetBundles?.FirstOrDefault();
			}
		}

		/// <summary>
		/// Check if Scene is in the local asset-bundle list, and therefore needs to be downloaded.
		/// </summary>
		/// <param name="sceneName"></param>
		/// <returns></returns>
		public bool SceneIsInBundle(string sceneName)
		{
			return saveSystem.Data().AssetBundlesSaveObjects
					.Where(assetBundle => assetBundle.sceneName == sceneName)
					.Count() > 0;
		}

		/// <summary>
		/// Initiate loading an asset bundle for an additional scene that is listed in our
		/// asset-bundle list.
		/// 
		/// Pass a callback to return the sceneName which is the defined asset bundle.
		/// The callback gets null if the asset bundle could not be loaded.
		/// </summary>
		/// <param name="sceneName">Scene name used in assets.</param>
		/// <param name="callback">Callback to call when asset bundle is loaded.</param>
		public void LoadAssetBundle(string sceneName, LoadAssetBundleCallback callback)
		{
			// First throws when no entry matches, so callers should check SceneIsInBundle
			// beforehand.
			AssetBundlesSaveObject assetBundle = saveSystem.Data().AssetBundlesSaveObjects
					.Where(assetBundleObject => assetBundleObject.sceneName == sceneName)
					.First<AssetBundlesSaveObject>();

			// A false return means no coroutine was started, so the callback gets null here
			// instead.
			if (!LoadAssetBundle(assetBundle, callback))
			{
				callback(null);
			}
		}

		/// <summary>
		/// Initiate loading an asset bundle.
		/// 
		/// Pass a callback to return the sceneName which is the defined asset bundle.
		/// Returns false if no callback is provided or no URL for an asset bundle is present.
		/// 
		/// An asset bundle may contain an additional scene and other media.
		/// </summary>
		/// <param name="assetBundle">Asset bundle meta data.</param>
		/// <param name="callback">Callback to call when asset bundle is loaded.</param>
		public bool LoadAssetBundle(AssetBundlesSaveObject assetBundle, LoadAssetBundleCallback callback)
		{
			if (callback == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(assetBundle.AssetBundleURL))
			{
				return false;
			}

			StartCoroutine(DownloadAssetBundle(assetBundle, callback));

			return true;
		}

		/// <summary>
		/// Coroutine to download an asset bundle.
		/// 
		/// Calls the defined callback with the sceneName when finished.
		/// 
		/// An asset bundle may contain an additional scene and other media.
		/// </summary>
		/// <param name="assetBundle">Asset bundle meta data.</param>
		/// <param name="callback">Callback to call when asset bundle is loaded.</param>
		IEnumerator DownloadAssetBundle(AssetBundlesSaveObject assetBundle, LoadAssetBundleCallback callback)
		{
			// check if the asset bundle is in the local loaded asset bundle list
			AssetBundle loaded = loadedAssetBundles.Where(bundle => bundle.name == assetBundle.assetBundleName).FirstOrDefault();

			// A bundle that is already loaded cannot be loaded a second time, so its scene is
			// reported straight away.
			if (loaded != null)
			{
				Debug.Log("Bundle "+ assetBundle.assetBundleName + " is loaded at the moment, start scene");
				callback(assetBundle.sceneName);
				yield break;
			}

			// Version and crc let the request reuse a cached copy and reject a bundle whose
			// checksum does not match.
			using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(assetBundle.AssetBundleURL.ToLowerInvariant(), assetBundle.version, assetBundle.crc))
			{
				AddHeaders(uwr).SendWebRequest();

				while (!uwr.isDone) yield return null;

				{
					DownloadHandlerAssetBundle bundle = (DownloadHandlerAssetBundle)uwr.downloadHandler;
					AssetBundle remoteAssetBundle = bundle.assetBundle;

					// When no bundle is produced the callback gets null, as documented.
					if (remoteAssetBundle)
					{
						loadedAssetBundles.Add(remoteAssetBundle);
						Debug.Log("Bundle " + assetBundle.assetBundleName + " downloaded and loaded, start scene");
						callback(assetBundle.sceneName);
						yield break;
					}
				}
				callback(null);
			}
		}

		/// <summary>
		/// Coroutine to download a list of asset bundles.
		/// 
		/// Shows a download screen when downloadding from the server.
		/// 
		/// An asset bundle may contain an additional scene and other media.
		/// </summary>
		/// <param name="assetBundlesList">List of asset bundles.</param>
		/// <param name="unload">Unload after download.</param>
		IEnumerator DownloadAssetBundleList(List<AssetBundlesSaveObject> assetBundlesList, bool unload = true)
		{
			if (!Manager<BackendService>.Instance().Authenticated)
			{
				// A single login attempt; if it fails, the whole download is skipped without
				// notice.
				yield return Manager<BackendService>.Instance().ServerLoginWithRetries(1);
			}

			if (Manager<BackendService>.Instance().Authenticated)
			{
				bussy = true;

				var screen = (DownloadingScreen)ScreenManager.Instance().GetScreenByName("Downloads");

				screen.Open();

				float progress = 0;

				screen.SetProgress(progress);

				foreach (AssetBundlesSaveObject assetBundle in assetBundlesList)
				{
					float assetProgress = 0;

					using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(assetBundle.AssetBundleURL.ToLowerInvariant(), assetBundle.version, assetBundle.crc))
					{
						AddHeaders(uwr).SendWebRequest();

						while (!uwr.isDone)
						{
							// Progress only ever increases, so the bar never moves backward
							// between polls.
							if (uwr.downloadProgress > assetProgress)
							{
								assetProgress = uwr.downloadProgress;
							}

							// Overall fraction: with 4 bundles, 1 finished and the current one at
							// 0.5, the bar shows (1 + 0.5) / 4 = 0.375.
							screen.SetProgress((progress + assetProgress) / assetBundlesList.Count);

							yield return new WaitForSeconds(0.1f);
						}

						// Unloading after download still leaves the bundle in the cache, so later
						// loads can be served locally.
						if (unload)
						{
							DownloadHandlerAssetBundle bundle = (DownloadHandlerAssetBundle)uwr.downloadHandler;

							bundle.assetBundle?.Unload(true);
						}
						else
						{
							loadedAssetBundles.Add(((DownloadHandlerAssetBundle)uwr.downloadHandler).assetBundle);
						}
					}

					progress++;
				}

				screen.SetProgress(1);

				bussy = false;
				// Reset only after a completed list download.
				retries = 0;

				screen.Back();
			}
		}

		/// <summary>
		/// Adds the headers to a web request (user id and access token).
		/// </summary>
		/// <param name="request">Web request.</param>
		UnityWebRequest AddHeaders(UnityWebRequest request)
		{
			request.SetRequestHeader("User-Id", Manager<BackendService>.Instance().UserId);
			request.SetRequestHeader("Access-Token", Manager<BackendService>.Instance().AccessToken);

			return request;
		}
	}
}
