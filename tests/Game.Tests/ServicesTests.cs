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
        public void StartUp_RunsEveryInitialisationTargetToFinished()
        {
            StartToMain();

            var targets = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b is InitialisationProxy.ITarget || b is InitialisationObject).ToList();
            Assert.Contains(targets, t => t is RemoteConfigFacade);
            Assert.All(targets.OfType<InitialisationProxy.ITarget>(), t => Assert.Equal(InitialisationState.FINISHED, t._pInitialisationState));
            Assert.All(targets.OfType<InitialisationObject>(), t => Assert.Equal(InitialisationState.FINISHED, t._pInitialisationState));
            Assert.True(Log.IndexOf("RemoteConfigFacade FINISHED") < Log.IndexOf("AnalyticsFacade started"));
            Assert.True(Log.IndexOf("MelsaliaAnalyticsGlobals FINISHED") < Log.IndexOf("all targets FINISHED"));
        }

        static TestServer ServeRemoteConfig(int apiVersion)
        {
            var server = new TestServer();
            server.Files["streams.json"] = "{\"Streams\":[{\"StreamID\":\"LIVE\"}]}";
            server.Files["versions.json"] = "{\"Versions\":[{\"VersionID\":0,\"VersionName\":\"Zero\",\"AndroidMinVersion\":0}]}";
            server.Files["segments.json"] = "{\"Segments\":[{\"SegmentID\":\"DEFAULT\",\"Chance\":1}]}";
            server.Files["balancing.json"] = "{\"APIVersion\":" + apiVersion + ",\"ConfigMajorVersion\":2,\"ConfigMinorVersion\":5}";
            server.Files["localisation.txt"] = "{\"EN\":{\"ACHI_CLAIM\":\"Claim it now\"}}";
            return server;
        }

        [Fact]
        public void RemoteConfig_DownloadsAndApplies_ThenALaterStartWithoutServerUsesTheCache()
        {
            string root;
            using (var server = ServeRemoteConfig(1))
            {
                root = server.Root;
                System.Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", server.Root);
                try { StartToMain(); }
                finally { System.Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", null); }
                Assert.Equal("2.5", RemoteConfigFacade._pInstance._pConfigVersion);
                Assert.Equal("Claim it now", LocalisationFacade.Instance.GetString("ACHI_CLAIM"));
                Run("quit");
            }

            string output = RunProgram("wait 6\nquit\n", root);
            Assert.Contains("_configVersion: 2.5", output);
            Assert.Contains("[Initialisation] all targets FINISHED", output);
        }

        [Fact]
        public void Analytics_CustomEventsReachTheLogThroughEverySystem()
        {
            StartToMain();

            AnalyticsFacade._pInstance.CustomEvent("Test_Event", new Dictionary<string, object> { { "level", 3 } });

            Assert.Contains("[Amplitude] logEvent Test_Event", Log);
            Assert.Contains("[AppsFlyer] trackRichEvent Test_Event", Log);
            Assert.Contains("[Analytics] Test_Event", Log);
        }

        [Fact]
        public void DebugMenus_RegisterAtStart()
        {
            string output = RunProgram("wait 4\nshow\nquit\n");

            Assert.Matches("debug menus: .*REMOTE CONFIG", output);
            Assert.Matches("debug menus: .*AdFacade", output);
        }
    }
}
