/*
 * Tests for the in-room HUD and the popups reached from it: settings, the device back button, ad
 * consent, the notification prompt, and the level strip. Each test starts a game through the
 * shared base class and drives screens with text commands sent to Run. It then checks the screen
 * stack through Screens, which lists the HUD first and each popup over it after a ">". Many checks
 * only hold after Engine.Run has advanced game time, so the order of sends, runs and asserts
 * matters.
 */
using System.Linq;
using PrinoLix.Ads;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HudTests : GameTest
    {
        [Fact]
        public void Settings_OpensOverTheHudAndClosesBackToIt()
        {
            StartToGame();

            // Sending the handler by name presses the button without locating it, and the settings
            // popup is already in the stack right after the send.
            Run("send ScreenInRoom OnBtnSettingsPressed");
            Assert.Equal("screen: ScreenInRoom > Screen_Settings", Screens);

            Run("send Screen_Settings BtnOnClose");
            // Closing is read only after a second of game time, which gives the settings popup
            // time to leave the stack before it is checked.
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);
        }

        [Fact]
        public void Progress_N5_TheLevelStripCentresOnTheLevel_TheBossLevelShowsItsIcon()
        {
            // The saved value 8 gives the worked case: the five labels read 6, 7, 8, 9 and an
            // empty fifth label whose image is shown in its place.
            PlayerPrefs.SetInt("ZN", 8);
            StartToGame();

            var hud = ScreenInRoom._pInstance;
            Assert.Equal(new[] { "6", "7", "8", "9", "" }, new[] { hud._level1Text, hud._level2Text, hud._level3Text, hud._level4Text, hud._level5Text }.Select(t => t.text));
            Assert.True(hud._level5Image.gameObject.activeSelf); // level 10 is the boss's
            // Only the fifth slot shows the image here, so a regular level keeps its number and
            // hides its icon.
            Assert.False(hud._level4Image.gameObject.activeSelf);
        }

        [Fact]
        public void SafeArea_APanelWithTheSafeAreaTester_IsFittedToTheScreensSafeArea()
        {
            StartToGame();
            // The panel is created after the game has started, so the tester is checked on its own
            // rather than as part of a loaded scene.
            var panel = new GameObject("SafePanel").AddComponent<ScreenSafeTester>().GetComponent<RectTransform>();
            // One frame lets the tester fit the panel; with the test screen's safe area covering
            // the whole screen, the anchors come out as 0 and 1.
            Engine.Run(Engine.FrameTime);

            Assert.Equal(Vector2.zero, panel.anchorMin);
            Assert.Equal(Vector2.one, panel.anchorMax);
        }

        [Fact]
        public void BackButton_N8_GoesToTheTopPopup_OnTheHudAsksToQuit_NoClosesIt_YesQuits()
        {
            StartToGame();
            Run("send ScreenInRoom OnBtnSettingsPressed");
            Run("send Screen_Settings BtnPersonalisedAds");
            Run("send UI DeviceBackButton"); // the consent prompt takes no back press, and the settings under it stay
            Engine.Run(1f);
            // The consent prompt is still on top after the back press, with the settings under it.
            Assert.Equal("screen: ScreenInRoom > Screen_Settings > Screen_PersonalisedAds", Screens);
            Run("send Screen_PersonalisedAds BtnDenyAds");
            Engine.Run(1f);
            // Once consent is answered, one back press closes the settings, leaving the HUD alone.
            Run("send UI DeviceBackButton");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);

            // On the bare HUD a back press opens the quit prompt at once, with no wait needed
            // before it is read.
            Run("send UI DeviceBackButton");
            Assert.Equal("screen: ScreenInRoom > Screen_QuitGame", Screens);
            Run("send Screen_QuitGame BtnNo");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);

            Run("send UI DeviceBackButton");
            // No time passes between opening the prompt and pressing Yes, so the quit request is
            // raised by the press itself.
            Run("send Screen_QuitGame BtnYes");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void PersonalisedAds_N2_ConsentChangesFromSettings()
        {
            PlayerPrefs.SetInt("AF_UA", 30); // an adult's age: the ads button shows only for one
            StartToGame();
            Run("send ScreenInRoom OnBtnSettingsPressed");

            // An empty reply from Run means the click found the button and pressed it.
            Assert.Equal("", Run("click _gameObjectAdsButton"));
            Assert.Equal("screen: ScreenInRoom > Screen_Settings > Screen_PersonalisedAds", Screens);
            Run("send Screen_PersonalisedAds BtnDenyAds");
            // Consent is read right after the press, before the prompt has had time to close.
            Assert.False(AdFacade._pHasPersonalizedAdConsent);
            Engine.Run(1f);
            // After a second the prompt has closed back to the settings rather than to the HUD.
            Assert.Equal("screen: ScreenInRoom > Screen_Settings", Screens);

            Run("send Screen_Settings BtnPersonalisedAds");
            Run("send Screen_PersonalisedAds BtnAcceptAds");
            Assert.True(AdFacade._pHasPersonalizedAdConsent);
        }

        [Fact]
        public void NotificationPermission_A42_N3_NoShowsTheSecondPageAndContinueCloses()
        {
            StartToGame();
            var prompt = ScreenBaseProject<Screen_NotificationPermission>._pInstance;
            // Nothing in the normal start opens this prompt here, so the test shows it over the
            // HUD directly.
            ScreenFacade.Instance.ShowPopupOverlay(prompt);

            Run("send Screen_NotificationPermission BtnOnNoPressed");
            // The second page is recognised by its continue button being listed.
            Assert.Contains("_buttonContinue", Run("show Screen_NotificationPermission"));
            Run("send Screen_NotificationPermission BtnOnContinuePressed");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);
        }

        [Fact]
        public void Settings_N46_SlidersClampTheVolumeAndItIsKeptAfterARestart()
        {
            StartToGame();
            Run("send ScreenInRoom OnBtnSettingsPressed");

            // A music value of 5 is above the slider's range, so the stored value is clamped to
            // the handler's maximum music volume.
            Run("send _musicVolumeSlider set_value 5");
            Run("send Screen_Settings OnChangeValueMusicSlider");
            Run("send _sfxVolumeSlider set_value 0.25");
            Run("send Screen_Settings OnChangeValueSFXSlider");
            // Both values are read back from the volume handler, not from the sliders, so the test
            // checks what was stored.
            SoundVolumeHandler._pInstance.GetVolumeSliderValues(out float music, out float sfx);
            Assert.Equal(SoundVolumeHandler._pInstance._pMusicMaxVolume, music);
            Assert.Equal(0.25f, sfx);
            // Quitting and resetting with the same save folder acts as a restart that keeps the
            // saved prefs.
            Run("quit");

            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            // The start stops at the main scene, which is enough for the saved effects volume of
            // 0.25 to be loaded again.
            StartToMain();
            SoundVolumeHandler._pInstance.GetVolumeSliderValues(out music, out sfx);
            Assert.Equal(0.25f, sfx);
        }

        [Fact]
        public void Settings_N47_VibrateLanguageAboutLinksAndMoreGames()
        {
            StartToGame();
            Run("send ScreenInRoom OnBtnSettingsPressed");
            // The starting vibrate state is read first, because the test only checks that a press
            // flips it.
            bool vibrate = HapticManager.IsActive;

            Run("send Screen_Settings BtnOnVibrate");
            Assert.NotEqual(vibrate, HapticManager.IsActive);
            Run("send Screen_Settings BtnLanguage RU");
            Assert.Equal("RU", LocalisationFacade.Instance.language);
            Run("send Screen_Settings BtnAbout");
            Assert.Contains("_panelAbout", Run("show Screen_Settings"));
            Run("send Screen_Settings BtnAboutClose");
            Run("send Screen_Settings BtnTermsOfService");
            // Only the request to open a URL is checked, not the address.
            Assert.Contains("Application.OpenURL: ", Log);
            Run("send Screen_Settings BtnMoreGames_OnClick");
            // No more-games source is ready in the test run, so the press only logs that it is not
            // ready.
            Assert.Contains("ShowMoreGames: Not ready", Log);
        }
    }
}
