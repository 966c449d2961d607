/*
 * Checks the game's start: the splash scene shows its image first and gives way to the main scene
 * about two seconds in, and under a Russian LANG the Russian splash image shows instead.
 */
using System;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void StartingTheGame_ShowsTheSplashThenLoadsMainAfterTwoSeconds()
        {
            Start();
            Assert.Equal("Splash", ActiveScene);
            Assert.Contains("[image SplashScreen_Image]", Run("show"));

            // At 1.9 s the switch has not happened yet, and the next 0.2 s crosses two seconds.
            Engine.Run(1.9f);
            Assert.Equal("Splash", ActiveScene);

            Engine.Run(0.2f);
            Assert.Equal("Main", ActiveScene);
        }

        [Fact]
        public void StartingTheGame_InRussian_ShowsTheRussianSplash()
        {
            // This value is kept so the finally block can restore LANG for the other tests.
            string lang = Environment.GetEnvironmentVariable("LANG");
            Environment.SetEnvironmentVariable("LANG", "ru_RU.UTF-8");
            try
            {
                Start();
                Assert.Contains("[image SplashScreen_Image_RU]", Run("show"));
            }
            finally { Environment.SetEnvironmentVariable("LANG", lang); }
        }
    }
}
