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

            Engine.Run(1.9f);
            Assert.Equal("Splash", ActiveScene);

            Engine.Run(0.2f);
            Assert.Equal("Main", ActiveScene);
        }
    }
}
