/*
 * Drives the game through start-up and its service facades (remote config, analytics, ads, forced
 * update and debug menus) and checks the results through scene objects, PlayerPrefs and the
 * collected log text. Each test starts the game with its base class's helpers and steps the clock
 * with Engine.Run or RunUntil. It then asserts on log lines, singleton state or the output of a
 * separate program run. Some tests restart inside one test: they quit, reset the engine on the
 * same save folder and register the scenes again, so the second start sees what the first one
 * saved.
 */
using System.Collections.Generic;
using System.Linq;
using PrinoLix.Analytics;
using PrinoLix.BaaS;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ServicesTests : GameTest
    {
        [Fact]
        public void StartUp_A44_RunsEveryInitialisationTargetToFinished_TheBackendStartsItsSignIn()
        {
            StartToMain();

            // Gathers every live MonoBehaviour that takes part in initialisation, whether through
            // the proxy's ITarget interface or as an InitialisationObject, so both kinds can be
            // checked for FINISHED below.
            var targets = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is InitialisationProxy.ITarget || b is InitialisationObject).ToList();
            Assert.Contains(targets, t => t is RemoteConfigFacade);
            Assert.All(targets.OfType<InitialisationProxy.ITarget>(), t => Assert.Equal(InitialisationState.FINISHED, t._pInitialisationState));
            Assert.All(targets.OfType<InitialisationObject>(), t => Assert.Equal(InitialisationState.FINISHED, t._pInitialisationState));
            // Log order stands in for call order here: remote config must report FINISHED before
            // analytics starts, and the globals before the initialiser reports all targets done.
            Assert.True(Log.IndexOf("RemoteConfigFacade FINISHED") < Log.IndexOf("AnalyticsFacade started"));
            Assert.True(Log.IndexOf("MelsaliaAnalyticsGlobals FINISHED") < Log.IndexOf("all targets FINISHED"));
            Assert.Contains("[BackendFacade] GameSparks not available yet; waiting", Log); // the backend starts its sign-in and reports finished without waiting for it
        }

        [Fact]
        public void LaunchBanner_A41_IsAskedForFromTheThirdLaunch_WithNoBannerTheGameGoesOn()
        {
            // Seeds the value under PBM_LC at 1. This start raises it to 2 with no banner request,
            // and after a restart it reaches 3 and the request is logged.
            PlayerPrefs.SetInt("PBM_LC", 1);
            StartToMain();
            Engine.Run(1f);
            Assert.Equal(2, PlayerPrefs.GetInt("PBM_LC"));
            Assert.DoesNotContain("CheckShowInterstitialRoulette: Not ready", Log);

            // Quitting and resetting on the same save folder keeps the PlayerPrefs written so far.
            // RegisterAll follows each Reset, as in every restart in these tests.
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartToGame();
            Assert.Equal(3, PlayerPrefs.GetInt("PBM_LC"));
            Assert.Contains("CheckShowInterstitialRoulette: Not ready", Log); // the banner SDK has none to show
        }

        /// <summary>
        /// Builds a TestServer holding the remote files read at start-up. They are one stream, one
        /// version, one segment with chance 1, balancing data at config version 2 and 5 with 'Adds
        /// Forced Timer' set to 42, and one English string. Only the APIVersion varies, taken from
        /// the argument.
        /// </summary>
        static TestServer ServeRemoteConfig(int apiVersion)
        {
            var server = new TestServer();
            server.Files["streams.json"] = "{\"Streams\":[{\"StreamID\":\"LIVE\"}]}";
            server.Files["versions.json"] = "{\"Versions\":[{\"VersionID\":0,\"VersionName\":\"Zero\",\"AndroidMinVersion\":0}]}";
            server.Files["segments.json"] = "{\"Segments\":[{\"SegmentID\":\"DEFAULT\",\"Chance\":1}]}";
            // The forced-update test serves 2 here to be newer than the game, and the cache test
            // serves 1.
            server.Files["balancing.json"] = "{\"APIVersion\":" + apiVersion + ",\"ConfigMajorVersion\":2,\"ConfigMinorVersion\":5," +
                "\"Game Params\":[{\"Name of Element\":\"Adds Forced Timer\",\"Current Value\":42}]}";
            server.Files["localisation.txt"] = "{\"EN\":{\"ACHI_CLAIM\":\"Claim it now\"}}";
            return server;
        }

        [Fact]
        public void RemoteConfig_N51_DownloadsAndApplies_ThenALaterStartWithoutServerUsesTheCache()
        {
            string root;
            using (var server = ServeRemoteConfig(1))
            {
                root = server.Root;
                // Points the game's remote file download at this server through the process
                // environment.
                System.Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", server.Root);
                StartToMain();
                Assert.Equal("2.5", RemoteConfigFacade._pInstance._pConfigVersion);
                Assert.Equal(42f, GameData._pInstance._pAddsForcedTimer);
                Assert.Equal("Claim it now", LocalisationFacade.Instance.GetString("ACHI_CLAIM"));
                Run("quit");
            }

            // Runs a separate program on the same root after the using block has disposed the
            // server. The 2.5 version and the 180 to 42 change in its output must therefore come
            // from the first run's saved data.
            string output = RunProgram("wait 6\nquit\n", root);
            Assert.Contains("_configVersion: 2.5", output);
            Assert.Contains("Change 'Adds Forced Timer': 180 --> 42", output);
            Assert.Contains("[Initialisation] all targets FINISHED", output);
        }

        [Fact]
        public void Analytics_A43_N50_SessionAggregatesReachTheLogThroughEverySystemWhenThePhonePauses()
        {
            StartToMain();

            // One nommie move is recorded before the pause. The pause is when the session
            // aggregates and the move event should reach Amplitude, AppsFlyer and the analytics
            // log.
            AnalyticsManager.OnNomMoved(eEventDirectionNomMove.FIELD);
            Run("pause");

            Assert.Contains("[Amplitude] logEvent GAME_NOMMIE_MOVED", Log);
            Assert.Contains("[AppsFlyer] trackRichEvent GAME_NOMMIE_MOVED", Log);
            Assert.Contains("[Analytics] LAUNCH_SESSION_COMPLETED", Log);
        }

        [Fact]
        public void Interstitial_N48_IsPacedByItsTimersAndRunsToTheNoAdAnswer()
        {
            StartToMain();
            // With real time off, Engine.Run steps game time without waiting, which the timer sums
            // below rely on.
            Engine.RealTime = false;
            bool continued = false;

            // Straight after start the interstitial is blocked by its logic. ShowInterstitial
            // returns false and still calls the continue callback at once.
            Assert.False(ProjectAdFacade._pInstance.ShowInterstitial(null, () => continued = true));
            Assert.True(continued);
            Assert.Contains("Interstitial ads blocked by LOGIC", Log);

            // Runs past the start-up delay plus the forced timer plus one second. Pacing no longer
            // blocks, so the request reaches the ad layer, which logs the type as unsupported.
            Engine.Run(GameData._pInstance._pAddsStartupForcedDelay + GameData._pInstance._pAddsForcedTimer + 1f);
            continued = false;
            Assert.False(ProjectAdFacade._pInstance.ShowInterstitial(null, () => continued = true));
            Assert.Contains("Ad type 'INTERSTITIAL' is not supported", Log);

            // A second request right after still answers false and continues, so the earlier
            // refusal leaves nothing pending.
            Assert.False(ProjectAdFacade._pInstance.ShowInterstitial(null, () => continued = true));
            Assert.True(continued);
        }

        [Fact]
        public void RewardVideo_N49_WithNoAdIsRefusedAndDoesNotBlockTheNextRequest()
        {
            StartToMain();

            var answers = new List<bool>();
            // Two reward requests back to back both answer false. The missing 'still being
            // processed' line shows the first did not hold up the second.
            ProjectAdFacade._pInstance.ShowRewardVideo(answers.Add, "test", "test");
            ProjectAdFacade._pInstance.ShowRewardVideo(answers.Add, "test", "test");
            Engine.Run(0.5f);

            Assert.Equal(new[] { false, false }, answers);

            Assert.Contains("Ad type 'REWARD_VIDEO' is not supported", Log);
            Assert.DoesNotContain("still being processed", Log);
        }

        [Fact]
        public void ForcedUpdate_N4_WhenTheServedApiVersionIsNewer_HoldsAReturningPlayersStartUpBehindThePopup()
        {
            using var server = ServeRemoteConfig(2);
            System.Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", server.Root);
            PlayerPrefs.SetInt("HAADS", 1); // past the consent screen: start-up goes on in the Loading scene
            PlayerPrefs.SetInt("HFAG", 20);
            Start();
            // Waits up to 15 seconds for the forced update screen to top the stack. ScreenFacade
            // is checked for null first because it does not exist early in start-up.
            RunUntil(() => ScreenFacade.Instance != null && ScreenFacade.Instance.IsScreenOnTop(Object.FindObjectOfType<Screen_ForcedUpdate>()), 15f);
            Engine.Run(1f);

            // With the popup up, the initialiser is still unfinished, so start-up is held behind
            // it. Pressing update then requests quit.
            Assert.False(Object.FindObjectOfType<InitialisationProxy.Initialiser>()._pIsFinished);
            Object.FindObjectOfType<Screen_ForcedUpdate>().OnUpdateBtnPressed();
            Engine.Run(1f);
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void DebugMenus_N52_RegisterAtStart()
        {
            // A separate program waits, prints state with show and quits. The regexes allow other
            // menu names to come between the prefix and each expected one.
            string output = RunProgram("wait 4\nshow\nquit\n");

            Assert.Matches("debug menus: .*REMOTE CONFIG", output);
            Assert.Matches("debug menus: .*AdFacade", output);
        }
    }
}
