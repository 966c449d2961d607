// The start: does the engine's part. It registers the scene builders, loads "Splash" as the engine does, runs the
// first frame, then reads the device's input from standard input, one command a line (see Commands).
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Play
{
    public static class Program
    {
        public static void Main()
        {
            Scenes.RegisterAll();
            SceneManager.LoadScene("Splash");
            Engine.Step();
            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
                Console.Write(Commands.Execute(line));
            if (!Engine.QuitRequested) Engine.Quit();
        }
    }
}
