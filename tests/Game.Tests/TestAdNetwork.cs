using System;
using System.Collections.Generic;
using System.Reflection;
using PrinoLix.Ads;

namespace Game.Tests
{
    /// <summary>An ad network for the tests: it always has a reward video ready, shows nothing, and ends the video when the test says so.</summary>
    public sealed class TestAdNetwork : IAdSystem
    {
        Action _onContinue, _onComplete;

        public int VideosShown { get; private set; }

        /// <summary>Puts a network with a ready reward video in front of the facade's own (none of which has one here).</summary>
        public static TestAdNetwork Ready()
        {
            var network = new TestAdNetwork();
            var systems = (List<IAdSystem>)typeof(AdFacade).GetField("_activeSystems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AdFacade._pInstance);
            systems.Insert(0, network);
            return network;
        }

        /// <summary>The player closes the video, watched to its end or not.</summary>
        public void End(bool watchedToTheEnd)
        {
            Action onContinue = _onContinue, onComplete = _onComplete;
            _onContinue = _onComplete = null;
            if (watchedToTheEnd) onComplete?.Invoke();
            onContinue?.Invoke();
        }

        public bool ShowRewardVideo(Action onShown, Action onClick, Action onContinue, Action onComplete)
        {
            VideosShown++;
            _onContinue = onContinue;
            _onComplete = onComplete;
            onShown?.Invoke();
            return true;
        }

        public string _pAdSystemId => "Test";
        public bool _pWantActive => true;
        public bool Initialise(Action onComplete) => false;
        public void SetUserAge(int age) { }
        public void SetPersonalizedAdConsent(bool consent) { }
        public bool SupportsAdType(EAdType adType) => adType == EAdType.REWARD_VIDEO;
        public EAdState GetAdState(EAdType adType) => _onContinue == null ? EAdState.READY : EAdState.SHOWING;
        public string GetAdNetwork(EAdType adType) => "Test";
        public bool PrepareInterstitial() => false;
        public bool PrepareBanner() => false;
        public bool PrepareRewardVideo() => true;
        public bool ShowInterstitial(Action onShown, Action onClick, Action onContinue) => false;
        public bool ShowBanner(Action onShown, Action onClick) => false;
        public bool HideBanner() => false;
        public void OnInterstitialError() { }
        public void OnRewardVideoError() { }
        public MirevexDebugMenu CreateDebugMenu() => null;
    }
}
