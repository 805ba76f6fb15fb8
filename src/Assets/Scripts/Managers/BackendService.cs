using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GooglePlayGames;
using Assets.Scripts.Utils;

namespace Assets.Scripts.Managers 
{
	/// <summary>
	/// Access to the game server, Google Play Games and analytics.
	/// </summary>
	public class BackendService : Manager<BackendService>
	{
		/// <summary>
		/// The user identifier
		/// </summary>
		private string userId = string.Empty;

		/// <summary>
		/// The access token
		/// </summary>
		private string accessToken = string.Empty;

		/// <summary>
		/// The server reachable flag
		/// </summary>
		private bool serverReachable;

		/// <summary>
		/// The login retries counter
		/// </summary>
		private int loginRetries = 0;

		/// <summary>
		/// Gets the server address.
		/// </summary>
		/// <value>The server address.</value>
		public static string ServerAddress { get { return Environment.GetEnvironmentVariable("GAME_SERVER_ADDRESS") ?? "https://api.example:4360"; } }

		/// <summary>
		/// Gets a value indicating whether network access is available.
		/// </summary>
		/// <value><c>true</c> if network access; otherwise, <c>false</c>.</value>
		public bool NetworkAccess { get { if (!serverReachable) { NetworkStatusCheck(); } return serverReachable; } }

		/// <summary>
		/// Gets a value indicating whether this <see cref="BackendService"/> is authenticated.
		/// </summary>
		/// <value><c>true</c> if authenticated; otherwise, <c>false</c>.</value>
		public bool Authenticated { get { return !accessToken.Equals(string.Empty); } }

		/// <summary>
		/// Gets the access token.
		/// </summary>
		/// <value>The access token.</value>
		public string AccessToken { get { return accessToken; } }

		/// <summary>
		/// Gets the user identifier.
		/// </summary>
		/// <value>The user identifier.</value>
		public string UserId { get { return userId; } }

		/// <summary>
		/// Prepare the manager.
		/// </summary>
		protected override void Prepare()
		{
			// The first check runs at startup because NetworkAccess only rechecks while the server
			// is marked unreachable.
			NetworkStatusCheck();

			PlayGamesPreparePlatform();
			// The true argument requests a silent sign-in with no UI; a successful sign-in goes on
			// to log in to the server.
			PlayGamesActivePlatform.Authenticate(PlayGamesSignInCallback, true);

			DevToDevInit();

			UpdateNetworkButtonReferences();
			UpdateSignInButton("Sign in");
			UpdateSocialButtonStatus();
			UpdateServerButtonStatus();
		}

		/// <summary>
		/// Sign in.
		/// </summary>
		public void SignIn()
		{
			PlayGamesSignIn();
		}

		/// <summary>
		/// Shows the social achievements.
		/// </summary>
		public void ShowAchievements()
		{
			PlayGamesShowAchievements();
		}
		
		/// <summary>
		/// Shows the leaderboard.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		public void ShowLadders(string leaderboardId)
		{
			PlayGamesShowLadders(leaderboardId);
		}

		/// <summary>
		/// Post score to all leaderboards.
		/// </summary>
		/// <param name="leaderboard">Leaderboard.</param>
		/// <param name="score">Score amount.</param>
		public void PostLeaderboardScore(string leaderboard, int score)
		{
			PlayGamesPostLeaderboardScore(leaderboard, score);
		}

		/// <summary>
		/// Initialize DevToDev analytics and module.
		/// </summary>
		private void DevToDevInit()
		{
			//define app api keys
			DevToDev.Analytics.Initialize("YOUR_DEVTODEV_APP_ID", "YOUR_DEVTODEV_SECRET");
			//enable logging
			DevToDev.Analytics.SetActiveLog(true);
		}

		/// <summary>
		/// The active play games platform.
		/// </summary>
		public PlayGamesPlatform PlayGamesActivePlatform { get { return (PlayGamesPlatform)Social.Active; } }

		/// <summary>
		/// Google play games local user structure.
		/// </summary>
		public PlayGamesLocalUser PlayGamesLocalUser { get { return (PlayGamesLocalUser)Social.localUser; } }

		/// <summary>
		/// Play games prepare platform.
		/// </summary>
		private void PlayGamesPreparePlatform()
		{
			var config = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
				.RequestServerAuthCode(false)
				.Build();

			PlayGamesPlatform.InitializeInstance(config);

			// recommended for debugging:
			PlayGamesPlatform.DebugLogEnabled = true;
			// Activate the Google Play Games platform
			PlayGamesPlatform.Activate();
		}

		/// <summary>
		/// Play games sign in.
		/// </summary>
		private void PlayGamesSignIn()
		{
			if (!PlayGamesLocalUser.authenticated)
			{
				// A false argument allows the interactive sign-in UI.
				PlayGamesPlatform.Instance.Authenticate(PlayGamesSignInCallback, false);
			}
			else
			{
				PlayGamesPlatform.Instance.SignOut();
				UpdateSignInButton("Sign in");
				UpdateNetworkConsole("Signed out", true);
				// Clearing the token is what makes Authenticated false.
				accessToken = string.Empty;
			}

			UpdateSocialButtonStatus();
			UpdateServerButtonStatus();
		}

		/// <summary>
		/// Play games sign in callback.
		/// </summary>
		/// <param name="success">If set to <c>true</c> success.</param>
		private void PlayGamesSignInCallback(bool success)
		{
			if (success)
			{
				UpdateSignInButton("Sign out");
				UpdateNetworkConsole("Signed in as:" + PlayGamesLocalUser.userName, true);
				ServerLogin();
			}
			else
			{
				UpdateSignInButton("Sign in");
				UpdateNetworkConsole("Sign in failed", true);
			}

			UpdateSocialButtonStatus();
		}

		/// <summary>
		/// Shows Google play games achievements.
		/// </summary>
		public void PlayGamesShowAchievements()
		{
			if (!PlayGamesLocalUser.authenticated)
			{
				return;
			}

			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}

		/// <summary>
		/// Play games show ladders.
		/// 
		/// Leaderboard-Id must be set in build project.
		/// </summary>
		/// <param name="leaderboardId">Leaderboard identifier.</param>
		public void PlayGamesShowLadders(string leaderboardId)
		{
			if (!PlayGamesLocalUser.authenticated)
			{
				return;
			}

			PlayGamesPlatform.Instance.ShowLeaderboardUI(leaderboardId);
		}

		/// <summary>
		/// Play games post leaderboard score.
		/// </summary>
		/// <param name="leaderboard">Leaderboard.</param>
		/// <param name="score">Score.</param>
		public void PlayGamesPostLeaderboardScore(string leaderboard, int score)
		{
			if (!PlayGamesLocalUser.authenticated)
			{
				return;
			}

			PlayGamesActivePlatform.ReportScore(score, leaderboard, null);
		}

		/// <summary>
		/// Load the remote game state from the server.
		/// </summary>
		public void UserSaveLoad()
		{
			if (!Authenticated)
			{
				return;
			}

			new UserStatsPullRequest().Callback(UserSaveLoadResponse).Send();
		}

		/// <summary>
		/// Pull In-App purchase meta-data from server.
		/// </summary>
		public void GetProducts(Action<bool, string> onSuccess, Action<bool, string> onFailure)
		{
			if (!Authenticated)
			{
				onFailure(false, "Authentication failure, please try again!");

				return;
			}

			new ProductsPullRequest().CallbackSuccess(onSuccess).CallbackFailure(onFailure).Send();
		}

		public void PurchaseProduct(Action<bool, string> onSuccess, Action<bool, string> onFailure, string productId)
		{
			if (!Authenticated)
			{
				onFailure(false, "Authentication failure, please try again!");

				return;
			}

			ServerPostRequest request = new PurchaseProductRequest(productId).CallbackSuccess(onSuccess).CallbackFailure(onFailure).Send();
		}

		public void FetchGifts()
		{
			if (!Authenticated)
			{
				return;
			}

			new FetchGiftsRequest().CallbackSuccess((status, response) =>
			{
				// Gifts are added to the stored count, capped at 10; for example 8 stored plus 5
				// gifted gives 10.
				int starts = SimpleJSON.JSON.Parse(response)["checkpointStarts"].AsInt;

				Debug.Log("checkpoint starts fetched: " + starts);

				if (starts > 0)
				{
					var save = Manager<MainManager>.Instance().GameSaveSystem().Data().GameSaveObject;

					save.CheckpointStarts.SetValue(Math.Min(10, save.CheckpointStarts.GetValue() + starts));

					Manager<MainManager>.Instance().GameSaveSystem().SaveToStorage();
				}
			}).CallbackFailure((status, response) =>
			{
				Debug.Log("Server Error: Could not fetch gifts");
			}).Send();
		}

		/// <summary>
		/// Pull global ranking from server.
		/// </summary>
		public void GetGlobalRanking(Action<bool, string> onSuccess, Action<bool, string> onFailure)
		{
			if (!Authenticated)
			{
				onFailure(false, "Authentication failure, please try again!");

				return;
			}

			new GlobalRankingPullRequest().CallbackSuccess(onSuccess).CallbackFailure(onFailure).Send();
		}

		/// <summary>
		/// Get achievements from the server.
		/// 
		/// Must be called with a callback. The callback get the achievements JSON content from the server response.
		/// </summary>
		public void GetAchievements(Action<string> actionSuccess, Action actionFailure)
		{
			// No Authenticated check here, so the request goes out even without a token.
			new AchievementsPullRequest().CallbackSuccess((status, body) =>
			{
				actionSuccess(body);

			}).CallbackFailure((status, body) => {

				actionFailure();

			}).Send();
		}

		/// <summary>
		/// Get local available asset bundles from the server.
		/// </summary>
		public void GetAssetBundlesList(Action<string> actionSuccess, Action actionFailure)
		{
			new GetAssetBundlesRequest().CallbackSuccess((status, body) =>
			{
				Debug.Log(body);
				actionSuccess(body);

			}).CallbackFailure((status, body) => {

				actionFailure();
				
			}).Send();
		}

		public void GetQuests(Action<string> actionSuccess, Action actionFailure)
		{
			new QuestsPullRequest().CallbackSuccess((status, body) =>
			{
				actionSuccess(body);
			}).CallbackFailure((status, body) => {
				actionFailure();
			}).Send();
		}

		/// <summary>
		/// Sync user saved game to server.
		/// </summary>
		public void UserSaveSend()
		{
			if (!Authenticated)
			{
				return;
			}

			new UserStatsPushRequest(GameSaveSystem().Data().PrepareLocalSave()).Callback(UserSaveSendResponse).Send();
		}

		/// <summary>
		/// Updates the server save timestamp.
		/// </summary>
		public void UserGetSaveTimestamp()
		{
			if (!Authenticated)
			{
				return;
			}

			new UserGetSaveTimestampRequest().Callback(UserTimestampResponse).Send();
		}

		/// <summary>
		/// Checks the network status.
		/// </summary>
		public void NetworkStatusCheck()
		{
			new NetworkStatusRequest().Callback(NetworkStatusResponse).Send();
		}

		/// <summary>
		/// Login to the server with retries.
		/// </summary>
		public System.Collections.IEnumerator ServerLoginWithRetries(int retries)
		{
			// Each failed attempt starts a new coroutine that counts one more try; once the limit
			// is reached loginRetries returns to 0, which releases the wait below. A successful
			// login sets it to 0 at once.
			if (loginRetries < retries)
			{
				loginRetries++;
				Manager<BackendService>.Instance().ServerLogin(() =>
				{
					if (Authenticated) loginRetries = 0;
					else StartCoroutine(ServerLoginWithRetries(retries));
				});

				// The caller stays here until a chained attempt resets the counter to 0.
				yield return new WaitWhile(() => loginRetries != 0);
			}
			else
			{
				loginRetries = 0;
			}
		}

		/// <summary>
		/// Send login request with current Google Play Game user and server auth-code.
		/// </summary>
		public void ServerLogin(Action callback = null)
		{
			new PlayGamesLoginRequest(PlayGamesLocalUser.id, PlayGamesLocalUser.userName, PlayGamesActivePlatform.GetServerAuthCode())
				.CallbackSuccess((status, body) =>
				{
					ServerLoginPlayGamesSuccess(status, body, callback);
				}).CallbackFailure((status, body) =>
				{
					// On failure the callback still runs, so ServerLoginWithRetries can go on to
					// the next attempt.
					callback?.Invoke();
				}).Send();
		}

		/// <summary>
		/// Server login callback. Receives results for login requests.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		/// <param name="response">Response JSON.</param>
		void ServerLoginPlayGamesSuccess(bool status, string response, Action callback = null)
		{
			var loginResponse = SimpleJSON.JSON.Parse(response);

			// A missing key becomes an empty string, which leaves Authenticated false.
			accessToken = loginResponse["accessToken"];
			userId = loginResponse["userId"];

			UpdateNetworkConsole("SERVER: Hello userId:" + userId, true);
			UpdateServerButtonStatus();

			// After login the server save time is checked, and a newer remote save gets pulled.
			UserGetSaveTimestamp();

			callback?.Invoke();
		}

		/// <summary>
		/// Load callback handler.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		/// <param name="response">Response.</param>
		void UserSaveLoadResponse(bool status, string response)
		{
			UpdateNetworkConsole("SERVER: UserSaveLoad: " + status, true);

			if (!status)
			{
				return;
			}

			GameSaveSystem().Data().MergeRemoteSave(response);
		}

		/// <summary>
		/// Save callback handler.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		/// <param name="response">Response.</param>
		void UserSaveSendResponse(bool status, string response)
		{
			UpdateNetworkConsole("SERVER: UserSaveSend: " + status + "\n" + response, true);

			// save last updatedAt timestamp
			long lastSaved = WebUtils.StringToTimestamp(SimpleJSON.JSON.Parse(response)["updatedAt"]);

			// The sync time only advances after a confirmed save, so a failed push leaves the next
			// timestamp check free to pull.
			if (status && lastSaved > 0)
			{
				GameSaveSystem().Data().GameSaveObject.syncTimestamp = lastSaved;
				GameSaveSystem().SaveToStorage();
			}
		}

		/// <summary>
		/// Server timestamp callback handler.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		/// <param name="response">Response.</param>
		void UserTimestampResponse(bool status, string response)
		{
			long serverTimestamp = WebUtils.StringToTimestamp(SimpleJSON.JSON.Parse(response)["updatedAt"]);

			UpdateNetworkConsole(" TIME:" + serverTimestamp, true);

			// does the server have a newer save?
			if (serverTimestamp > GameSaveSystem().Data().GameSaveObject.syncTimestamp)
			{
				UserSaveLoad();
			}
		}

		/// <summary>
		/// Network status check response.
		/// </summary>
		/// <param name="status">If set to <c>true</c> status.</param>
		/// <param name="response">Server response.</param>
		void NetworkStatusResponse(bool status, string response)
		{
			// Each response overwrites the flag, so one failed check marks the server unreachable
			// until the next check succeeds.
			serverReachable = status;

			UpdateNetworkConsole("SERVER: Status:" + status + " " + response, true);
		}

		#region debugButtons
		private Text networkConsoleText;
		private Text signInButtonText;

		private List<Button> socialButtons = new List<Button>();
		private List<Button> serverButtons = new List<Button>();

		/// <summary>
		/// Update all needed references.
		/// </summary>
		private void UpdateNetworkButtonReferences()
		{
			if (signInButtonText == null)
			{
				// These debug objects must exist in the scene, or the GetComponent call throws.
				signInButtonText = GameObject.Find("debug.btn.sign").GetComponent<Text>();
			}

			if (networkConsoleText == null)
			{
				networkConsoleText = GameObject.Find("debug.btn.auth").GetComponent<Text>();
			}

			if (this.socialButtons.Count == 0)
			{
				List<string> socialButtonNames = new List<string>() { "Button.GPSAchievs", "Button.GPSLadders" };

				socialButtonNames.ForEach(e => { this.socialButtons.Add(GameObject.Find(e).GetComponent<Button>()); });
			}

			if (this.serverButtons.Count == 0)
			{
				List<string> serverButtonNames = new List<string>() { "Button.BackendSave", "Button.BackendLoad" };

				serverButtonNames.ForEach(e => { this.serverButtons.Add(GameObject.Find(e).GetComponent<Button>()); });
			}
		}

		/// <summary>
		/// Updates the sign in button.
		/// </summary>
		/// <param name="title">Button label.</param>
		private void UpdateSignInButton(string title)
		{
			if (signInButtonText == null)
			{
				UpdateNetworkButtonReferences();
			}

			signInButtonText.text = title;
		}

		/// <summary>
		/// Update global network debug console.
		/// </summary>
		/// <param name="text">Log text.</param>
		/// <param name="append">If set to <c>true</c> append.</param>
		public void UpdateNetworkConsole(string text, bool append = true)
		{
			if (networkConsoleText == null)
			{
				UpdateNetworkButtonReferences();
			}

			text = DateTime.UtcNow.ToLongTimeString() + " " + text;
			// With append false, the console is cleared and only the new line remains.
			networkConsoleText.text = (append ? networkConsoleText.text + "\n" : string.Empty) + text;
		}

		private void UpdateSocialButtonStatus()
		{
			bool status = PlayGamesLocalUser.authenticated;

			if (this.socialButtons.Count == 0)
			{
				UpdateNetworkButtonReferences();
			}

			socialButtons.ForEach(e => e.interactable = status);
		}

		private void UpdateServerButtonStatus()
		{
			bool status = Authenticated;

			if (this.serverButtons.Count == 0)
			{
				UpdateNetworkButtonReferences();
			}

			serverButtons.ForEach(e => e.interactable = status);
		}
		#endregion
	}
}
