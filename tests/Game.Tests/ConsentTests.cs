/*
 * Drives the first launch's consent screen through the command line and checks what it stores in
 * PlayerPrefs and the ad facades. WalkConsent gives both tests the same path: the terms, then an
 * age set on the scroll picker, then the ads question only when the facade asks it. The first test
 * also checks that a second start on the same save folder goes on to loading on its own. The
 * second test checks that an age under 16 leaves ad consent off and the ads answer unstored.
 */
using PrinoLix.Ads;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ConsentTests : GameTest
    {
        /// <summary>Walks the first launch's consent screen: terms, an age on the picker, the ads question when asked.</summary>
        void WalkConsent(int age, bool acceptAds)
        {
            Start();
            RunUntil(() => ActiveScene == "Main", 5f);
            Engine.Run(1f);
            Assert.Equal("", Run("send Screen_TermsOfService BtnAcceptTerms"));
            Engine.Run(1f);
            // The picker runs top to bottom, so age maps to 1 - age/99: 20 gives about 0.798 and
            // 10 about 0.899. The invariant culture keeps a '.' as the decimal mark whatever the
            // machine's culture.
            Run("send _scrollRectAges set_verticalNormalizedPosition " + (1f - age / 99f).ToString(System.Globalization.CultureInfo.InvariantCulture));
            // After the position is set, the test sends the screen a drag and its end.
            Run("send Screen_TermsOfService OnDrag");
            Run("send Screen_TermsOfService OnEndDrag");
            Engine.Run(1f);
            // The OK button has to be listed before it is pressed.
            Assert.Contains("_buttonAgeGateOk [button]", Run("show Screen_TermsOfService"));
            Run("send Screen_TermsOfService BtnAcceptAge");
            Engine.Run(1f);
            // For an age under 16 this is skipped (see the second test), so acceptAds then has no
            // effect.
            if (ProjectAdFacade._pShouldAskAdPermission) Run("send Screen_TermsOfService " + (acceptAds ? "BtnAcceptAds" : "BtnDenyAds"));
        }

        [Fact]
        public void FirstLaunch_N1_WalksTermsAgeAndAds_StoresTheAnswersAndContinuesLoading_ASecondStartSkipsIt()
        {
            WalkConsent(20, true);
            RunUntil(() => ActiveScene == "Loading" || ActiveScene == "Game", 5f);
            RunUntil(() => ActiveScene == "Game" && ScreenInRoom._pInstance != null && ScreenInRoom._pInstance._pIsShowing, 20f);
            Assert.Equal("screen: ScreenInRoom", Screens); // the merge game's HUD; its tutorial waits for creature level 4

            Assert.Equal(1, PlayerPrefs.GetInt("HATOS"));
            Assert.Equal(20, PlayerPrefs.GetInt("HFAG"));
            Assert.Equal(1, PlayerPrefs.GetInt("HAADS"));
            Assert.True(AdFacade._pHasPersonalizedAdConsent);
            Run("quit");

            // Same reset and scene registration as the GameTest constructor, with the same save
            // folder. The start passes only if it reaches Loading or Game within 5 s without any
            // consent steps being sent.
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            Start();
            RunUntil(() => ActiveScene == "Loading" || ActiveScene == "Game", 5f);
        }

        [Fact]
        public void FirstLaunch_AnAgeUnder16_SkipsTheAdsQuestionAndTurnsConsentOff()
        {
            WalkConsent(10, true);
            RunUntil(() => ActiveScene == "Loading" || ActiveScene == "Game", 5f);

            Assert.False(ProjectAdFacade._pIsPlayerAdultAge);
            Assert.False(AdFacade._pHasPersonalizedAdConsent);
            // acceptAds was true, yet no answer is written under "HAADS".
            Assert.False(PlayerPrefs.HasKey("HAADS"));
        }
    }
}
