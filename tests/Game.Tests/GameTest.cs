using System;
using System.Diagnostics;
using System.IO;
using Play;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test starts the game as the start does, from a fresh engine and an empty prefs folder.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        readonly StringWriter _log = new StringWriter();
        readonly TextWriter _stderr = Console.Error;

        protected GameTest()
        {
            Engine.Reset(SaveFolder);
            Scenes.RegisterAll();
            Console.SetError(TextWriter.Synchronized(_log));
        }

        /// <summary>What the game logged so far (the engine's log goes to standard error).</summary>
        protected string Log => _log.ToString();

        /// <summary>Starts from the splash, as the engine does, and runs the first frame.</summary>
        protected void Start()
        {
            SceneManager.LoadScene("Splash");
            Engine.Step();
        }

        /// <summary>Starts and runs until the main scene's initialisation has finished.</summary>
        protected void StartToMain()
        {
            Start();
            RunUntil(() => UnityEngine.Object.FindObjectOfType<InitialisationProxy.Initialiser>()?._pIsFinished == true, 20f);
        }

        /// <summary>Starts a player who went through the consent screen before, and runs until the merge game's HUD is on top.</summary>
        protected void StartToGame()
        {
            PlayerPrefs.SetInt("HAADS", 1);
            PlayerPrefs.SetInt("HFAG", 20);
            PlayerPrefs.Save();
            Start();
            RunUntil(() => ActiveScene == "Game" && ScreenFacade.Instance != null && ScreenFacade.Instance.IsScreenOnTop(ScreenInRoom._pInstance), 20f);
        }

        /// <summary>The screen on top and the popups over it, as `show` prints them.</summary>
        protected static string Screens => Run("show").Split('\n')[1];

        /// <summary>Runs frames until the condition holds; fails after that many seconds.</summary>
        protected static void RunUntil(Func<bool> condition, float maxSeconds)
        {
            for (float t = 0; !condition(); t += Engine.FrameTime)
            {
                Assert.True(t < maxSeconds, "condition not met after " + maxSeconds + " s");
                Engine.Run(Engine.FrameTime);
            }
        }

        protected static string Run(string commandLine) => Commands.Execute(commandLine);

        protected static string ActiveScene => SceneManager.GetActiveScene().name;

        /// <summary>Runs the start as its own process (a real restart), with this input, and returns what it printed and logged.</summary>
        protected string RunProgram(string input, string remoteRoot = null)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Play.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = SaveFolder;
            info.Environment["REMOTE_FILES_SERVER_ROOT"] = remoteRoot ?? "";
            using var process = Process.Start(info);
            var stderr = process.StandardError.ReadToEndAsync();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            string stdout = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return stdout + stderr.Result;
        }

        public void Dispose()
        {
            Console.SetError(_stderr);
            Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", null);
            Environment.SetEnvironmentVariable("INTERNET_CHECK_URL", null);
            Engine.Reset(SaveFolder);
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }
    }
}
