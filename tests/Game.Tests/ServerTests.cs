/*
 * Drives the game against a game server started on a loopback port and checks results through UI
 * labels, button states, Host logs and the save. xUnit makes a new instance for each test, so each
 * test gets its own server from the field initializer, and Dispose stops it afterwards. A test
 * that replaces the server assigns the new one to the same field, so Dispose stops that one.
 * Launch.Fresh and Restart take the server address, a player name and an optional action. The gift
 * and shop checks show that this action runs before the server's gift is added.
 */
using System;
using System.Linq;
using Assets.Scripts.Managers;
using Example;
using StandIn.GameServer;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.StandIn;
using UnityEngine.StandIn.Ads;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.Launch;

namespace Game.Tests
{
    /// <summary>
    /// Cloud save, gifts, ranking, shop, asset bundles, ads and Google Play Games, from the start of the program
    /// against the game server stand-in on a free loopback port.
    /// </summary>
    public class ServerTests : IDisposable
    {
        /// <summary>
        /// Started per test instance. It must be stopped before another is started in its place, as
        /// the bundle test does.
        /// </summary>
        Server server = Launch.StartServer();

        /// <summary>
        /// Runs after each test, so a failing test does not leave its server running.
        /// </summary>
        public void Dispose()
        {
            server.Stop();
        }

        /// <summary>
        /// These helpers read a label's text or a button's interactable state from a UI object
        /// found by name.
        /// </summary>
        static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
        static bool Interactable(string name) => GameObject.Find(name).GetComponent<Button>().interactable;
        static ScreenManager Screens() => ScreenManager.Instance();

        /// <summary>The player's best score on a level, then the save sent to the server as the game does.</summary>
        static void Score(string level, int points)
        {
            // For level "monday" and 900 points, this merges
            // {"monday":{"highscores":{"Easy":{"bestScore":900,"bestStars":2}}}} into the local
            // levels.
            LevelSaveManager.MergeLevelsFromJSON("{\"" + level + "\":{\"highscores\":{\"Easy\":{\"bestScore\":" + points + ",\"bestStars\":2}}}}");
            // The total is recomputed before saving, so the pushed save carries the new sum. The
            // ranking is built from this total.
            Manager<MainManager>.Instance().UpdateLevelPointsTotal();
            Manager<MainManager>.Instance().SaveGameState();
            // Gives the send 0.2 seconds of run time to reach the server before the next step.
            Host.Run(0.2f);
        }

        [Fact]
        public void CloudSaveSignsInLogsInPushesAndPullsANewerSaveOnAnotherDevice()
        {
            // The debug labels show the Google Play sign-in and the server's hello for the player.
            // The server buttons are enabled only once both have happened.
            Launch.Fresh(1, true, server.Address, "ann");
            Assert.Equal("Sign out", Text("debug.btn.sign"));
            Assert.Contains("Signed in as:ANN", Text("debug.btn.auth"));
            Assert.Contains("SERVER: Hello userId:ann", Text("debug.btn.auth"));
            Assert.True(Interactable("Button.BackendSave") && Interactable("Button.BackendLoad") && Interactable("Button.GPSAchievs"));

            // A login with retries stops at the first that succeeds.
            int hellos = Text("debug.btn.auth").Split("SERVER: Hello").Length;
            // Splitting on the hello text gives one more piece than there are hellos. Exactly one
            // more piece after the retries means one login, not three.
            var backend = Manager<BackendService>.Instance();
            backend.StartCoroutine(backend.ServerLoginWithRetries(3));
            Host.Run(1);
            Assert.Equal(hellos + 1, Text("debug.btn.auth").Split("SERVER: Hello").Length);

            // The pushed save carries 777, and a successful send stamps the local save with a sync
            // time above 0.
            Save().SoftCurrency.SetValue(777);
            Press("Button.BackendSave");
            Assert.Contains("SERVER: UserSaveSend: True", Text("debug.btn.auth"));
            Assert.True(Save().syncTimestamp > 0);

            // Another device of the same player: the server's save is newer than its own, so it is pulled and merged.
            Launch.Fresh(1, true, server.Address, "ann");
            Assert.Contains("SERVER: UserSaveLoad: True", Text("debug.btn.auth"));
            Assert.Equal(777, Save().SoftCurrency.GetValue());

            // Signing out turns the server and social buttons off.
            Press("Button.SignIn");
            // Signing out of Google Play also drops the server login, so the save and achievement
            // buttons go back to disabled.
            Assert.Equal("Sign in", Text("debug.btn.sign"));
            Assert.Contains("Signed out", Text("debug.btn.auth"));
            Assert.False(Manager<BackendService>.Instance().Authenticated);
            Assert.False(Interactable("Button.BackendSave") || Interactable("Button.GPSAchievs"));
        }

        [Fact]
        public void ServerSaveIsMergedOnlyWhenNewerThanTheLastSync()
        {
            Launch.Fresh(1, true, server.Address, "ann");
            Save().SoftCurrency.SetValue(500);
            Press("Button.BackendSave");

            // The same device again, its last sync as new as the server's save: nothing is pulled.
            Launch.Restart(1, true, server.Address, "ann", () => Save().SoftCurrency.SetValue(100));
            Assert.DoesNotContain("UserSaveLoad", Text("debug.btn.auth"));
            Assert.Equal(100, Save().SoftCurrency.GetValue());

            // The load button pulls it anyway; the merge keeps the larger numbers.
            Save().HardCurrency.SetValue(50);
            Press("Button.BackendLoad");
            Assert.Equal(500, Save().SoftCurrency.GetValue());
            Assert.Equal(50, Save().HardCurrency.GetValue());
        }

        [Fact]
        public void UnreachableServerOrRefusedLoginLeavesThePlayerSignedOutOfTheServer()
        {
            // With no server answering, only the status line appears and no hello. The player
            // stays signed into Google Play but not into the server.
            Launch.Fresh(1, true, player: "ann"); // no server: a closed port
            Assert.Contains("SERVER: Status:False", Text("debug.btn.auth"));
            Assert.DoesNotContain("Hello", Text("debug.btn.auth"));
            Assert.False(Manager<BackendService>.Instance().Authenticated);
            Assert.False(Interactable("Button.BackendSave"));

            // Signed out of Google Play Games the auth code is missing, and the server refuses the login.
            Launch.Fresh(1, true, server.Address, "ann");
            // Signing out first means the manual login has no auth code to send.
            Press("Button.SignIn");
            Manager<BackendService>.Instance().ServerLogin();
            Host.Run(0.2f);
            Assert.False(Manager<BackendService>.Instance().Authenticated);
            Assert.False(Interactable("Button.BackendSave"));
        }

        [Fact]
        public void GiftsAddTheServersCheckpointStartsUpToTen()
        {
            // The action sets 2 before the gift arrives. The server's gift of 3 gives 2 + 3 = 5,
            // and the log records the fetched amount.
            Launch.Fresh(1, true, server.Address, "ann", () => Save().CheckpointStarts.SetValue(2));
            Assert.Equal(5, Save().CheckpointStarts.GetValue());
            Assert.Contains(Host.Logs, l => l.text == "checkpoint starts fetched: 3");

            // A new player's gift on a device already holding 8: capped at 10.
            Launch.Fresh(1, true, server.Address, "bob", () => Save().CheckpointStarts.SetValue(8));
            // A gift added to 8 would pass 10, so the sum is capped at 10.
            Assert.Equal(10, Save().CheckpointStarts.GetValue());
        }

        [Fact]
        public void RankingListsThePlayersByTheirPushedPointsWithThePlayersPosition()
        {
            // Bob pushes 900. Ann pushes 300, then 200 on another level. Her total sums both
            // levels to 500, so the ranking orders Bob first.
            Launch.Fresh(1, true, server.Address, "bob");
            Score("monday", 900);
            Launch.Fresh(1, true, server.Address, "ann");
            Score("monday", 300);
            Score("when-it-comes", 200);

            Press("OpenRanking");
            var ranking = Screens().GetCurrentPopup();
            Assert.Equal("Ranking", ranking.name);
            // Each slot's active texts are read as name=value pairs. Only the values are kept and
            // joined with spaces, which gives rows such as "1 BOB 900".
            var rows = ranking.transform.Find("RankingViewport/RankingContent").Cast<Transform>()
                .Select(slot => string.Join(" ", Host.ActiveTexts(slot.gameObject).Select(t => t.Split('=')[1]))).ToList();
            Assert.Equal(new[] { "1 BOB 900", "2 ANN 500" }, rows);
            // The current player also gets a dedicated slot outside the list.
            Assert.Equal("ANN", ranking.transform.Find("CurrentUserSpecialSlotContainer/CurrentUserSpecialSlot/UserNick").GetComponent<Text>().text);
        }

        [Fact]
        public void ShopShowsServerProductsWithStorePricesAndGrantsOnlyPaidPurchases()
        {
            // Checkpoint starts are set to 0 before the server's gift, so the 3 seen after the
            // unpaid purchase is the gift alone.
            Launch.Fresh(1, true, server.Address, "ann", () => Save().CheckpointStarts.SetValue(0));
            Press("OpenShop");
            // Program.Show returns the current screen as text. Store prices appear in it next to
            // the products the server listed.
            string shop = Program.Show();
            Assert.Contains("screen Shop", shop);
            Assert.Contains("SCPriceStartsAt=From $0.99", shop);
            Assert.Contains("HCPriceStartsAt=From $1.99", shop);
            Assert.Contains("BundlePrice=$2.99", shop);

            // The store answers unpaid: nothing is granted or recorded.
            Press("BuyBundle");
            Assert.Equal(10, Save().HardCurrency.GetValue());
            Assert.Equal(3, Save().CheckpointStarts.GetValue());

            // Only the next purchase is answered as paid. Each later paid purchase needs its own
            // call, as the coin pack below shows.
            StandInStore.PayNextPurchase();
            Press("BuyBundle");
            // The paid bundle grants 1000 soft currency, 20 hard (10 → 30), 5 checkpoint starts (3
            // → 8), a level and a skin. The server then records the purchase.
            Assert.Equal(1000, Save().SoftCurrency.GetValue());
            Assert.Equal(30, Save().HardCurrency.GetValue());
            Assert.Equal(8, Save().CheckpointStarts.GetValue());
            Assert.Contains("shake-it-off", LevelSaveManager.PrepareLocalUnlockedLevels().Children.Select(n => n.Value));
            Assert.Equal(SkinData.State.Obtained, Manager<InventoryManager>.Instance().GetSkinState("skin_rocker"));
            Assert.Contains(Host.Logs, l => l.text == "Purchase recorded: starter_bundle");

            // A coin pack from its list.
            Press("BuyMoreSC");
            StandInStore.PayNextPurchase();
            Press("ProductSlot(Clone)");
            Assert.Equal(1500, Save().SoftCurrency.GetValue());

            // The server keeps the bundle as bought: on another device it is offered no more.
            Launch.Fresh(1, true, server.Address, "ann");
            Press("OpenShop");
            Press("BuyBundle");
            Assert.Contains("MessageBoxBody=You already own this bundle.", Program.Show());
        }

        [Fact]
        public void PurchaseBeforeTheStoreIsReadyAsksToRetry()
        {
            Launch.Fresh(1, true, server.Address, "ann");
            // The product is built directly and bought right after start, before the store is
            // ready. The shop answers with a message and grants no currency.
            var product = ShopManager.SCProduct.FromJSON(SimpleJSON.JSON.Parse("{\"id\":\"coins_small\",\"quantity\":500}"));
            Manager<ShopManager>.Instance().PurchaseProduct(product);
            Host.Run(0.1f);
            Assert.Contains("MessageBoxBody=The shop is not ready yet.", Program.Show());
            Assert.Equal(0, Save().SoftCurrency.GetValue());
        }

        [Fact]
        public void ListedLevelIsDownloadedWithProgressAndItsSceneLoadedFromTheBundle()
        {
            Launch.Fresh(1, true, server.Address, "ann");
            // By the end of startup, the listed bundles have been downloaded, the bar reads full
            // and the text reads Loaded.
            var downloads = (DownloadingScreen)Screens().GetScreenByName("Downloads");
            Assert.Equal(1f, downloads.progressBar.value);
            Assert.Equal("Loaded", downloads.progressText.text);
            Assert.True(Manager<AssetBundlesManager>.Instance().SceneIsInBundle("shake-it-off"));

            // The level's scene is loaded from its downloaded bundle, as the log line and the
            // current scene name confirm.
            Manager<MainManager>.Instance().LoadLevelScene("shake-it-off", MainManager.DifficultyLevel.Easy);
            Host.Run(0.5f);
            Assert.Contains(Host.Logs, l => l.text == "Bundle tophits-shake-it-off downloaded and loaded, start scene");
            Assert.Equal("shake-it-off", Host.SceneName);

            // A malformed list from the server keeps the stored one.
            server.Stop();
            // The replaced server answers with a string where a list is expected. The stored list
            // survives the restart.
            server = Launch.StartServer(data => data["assetbundles"] = "not a list");
            Launch.Restart(1, true, server.Address, "ann");
            Assert.True(Manager<AssetBundlesManager>.Instance().SceneIsInBundle("shake-it-off"));

            // Without the server, the kept bundle starts the level again.
            server.Stop();
            // The restart is given no server address, so the bundle kept from earlier is all that
            // can start the level.
            Launch.Restart(1, true).LoadLevelScene("shake-it-off", MainManager.DifficultyLevel.Easy);
            Host.Run(0.5f);
            Assert.Equal("shake-it-off", Host.SceneName);

            // A bundle the server does not have is answered with no scene.
            server = Launch.StartServer(data => data["bundleFiles"] = new System.Text.Json.Nodes.JsonObject());
            Launch.Fresh(1, true, server.Address, "ann");
            // Starts as a non-null value, so the Null check proves the callback ran and received
            // null.
            string answer = "none yet";
            Manager<AssetBundlesManager>.Instance().LoadAssetBundle("shake-it-off", sceneName => answer = sceneName);
            Host.Run(0.5f);
            Assert.Null(answer);
        }

        [Fact]
        public void FailPopupsWatchedAdAddsACheckpointStartOnlyWhenAnAdIsReadyAndWatched()
        {
            Launch.Fresh(1, true, server.Address, "ann");
            Save().CheckpointStarts.SetValue(0);
            Screens().OpenGameplayPopup("YouFailedPopup");
            // With no rewarded ad ready, the watch button is disabled.
            Assert.False(Interactable("WatchAd"));

            // An ad that can be shown but is not finished leaves checkpoint starts at 0. Only the
            // watched case below adds one.
            AdService.SetRewardedAdForTest(true, false);
            Screens().OpenGameplayPopup("YouFailedPopup");
            Press("WatchAd");
            Assert.Equal(0, Save().CheckpointStarts.GetValue());

            AdService.SetRewardedAdForTest(true, true);
            Screens().OpenGameplayPopup("YouFailedPopup");
            Press("WatchAd");
            // The popup's label and the repeat button update with the new start, and the button is
            // enabled once a start is held.
            Assert.Equal(1, Save().CheckpointStarts.GetValue());
            Assert.Equal("1", Text("CheckpointStarts"));
            Assert.True(Interactable("RepeatFromCheckpoint"));
        }

        [Fact]
        public void NoScoreIsReportedToPlayGamesWhileSignedOut()
        {
            // After signing out, the post call does not reach Google Play Games, so 99 never
            // appears among the reported scores.
            Launch.Fresh(1, true, server.Address, "ann");
            Press("Button.SignIn");
            Manager<BackendService>.Instance().PostLeaderboardScore("global", 99);
            Assert.DoesNotContain(GooglePlayGames.PlayGamesPlatform.ReportedScores, score => score.Value == 99);
        }
    }
}
