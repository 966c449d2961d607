using System;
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

        protected GameTest()
        {
            Engine.Reset(SaveFolder);
            Scenes.RegisterAll();
        }

        /// <summary>Starts from the splash, as the engine does, and runs the first frame.</summary>
        protected void Start()
        {
            SceneManager.LoadScene("Splash");
            Engine.Step();
        }

        protected static string Run(string commandLine) => Commands.Execute(commandLine);

        protected static string ActiveScene => SceneManager.GetActiveScene().name;

        public void Dispose()
        {
            if (Directory.Exists(SaveFolder)) Directory.Delete(SaveFolder, true);
        }
    }
}
