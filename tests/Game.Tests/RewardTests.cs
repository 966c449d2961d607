/*
 * Tests for rewards that depend on time, ads or gems: offline earnings, the daily wheel, the timed
 * chest, nature's gift, the golden fruit boost, timed gifts, shop creature offers, upgrades,
 * player level, achievements, the tournament and the rating prompt. StartGame starts a player past
 * the consent screen and waits until the board is set up. RestartAfter quits, moves every saved
 * date back by the time away and starts again, which is how time away is simulated. Ad tests ready
 * TestAdNetwork before pressing a video button and end each video by hand, first without a reward
 * and then with one. Coin checks leave a small margin because the field keeps earning while the
 * engine runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RewardTests : GameTest
    {
        /// <summary>Quits, moves every saved date back by that time (the phone's clock going on while the game is closed) and starts again.</summary>
        void RestartAfter(TimeSpan away)
        {
            // Quitting first saves the prefs, so the file read below holds the current state.
            Run("quit");
            Engine.Reset(SaveFolder);
            // The saved prefs are read from the save folder's JSON file, keyed by pref name with
            // the value under "string" for string prefs.
            var prefs = JsonNode.Parse(File.ReadAllText(Path.Combine(SaveFolder, "playerprefs.json"))).AsObject();
            foreach (var p in prefs)
                if (p.Value["string"]?.ToString() is string s && s.Contains(":") && DateTime.TryParse(s, out var date) && date.Year > 2000)
                    PlayerPrefs.SetString(p.Key, (date - away).ToString());
            // The moved dates are saved before the scenes are registered and the game starts, so
            // the start reads them.
            PlayerPrefs.Save();
            Play.Scenes.RegisterAll();
            StartGame();
        }

        /// <summary>Starts a player who went through the consent screen before and runs until the merge game's HUD shows (popups may stand over it); the game clock runs fast unless the start waits on a download.</summary>
        void StartGame(bool realTime = false)
        {
            // These two prefs are the ones the start reads to skip the consent screen.
            PlayerPrefs.SetInt("HAADS", 1);
            PlayerPrefs.SetInt("HFAG", 20);
            PlayerPrefs.Save();
            // Real time is only needed while the start waits on a download; it is switched off
            // again as soon as the HUD shows.
            Engine.RealTime = realTime;
            Start();
            // Waits up to 20 seconds for the game scene, a showing HUD and a board that has
            // finished setting up.
            RunUntil(() => ActiveScene == "Game" && ScreenInRoom._pInstance != null && ScreenInRoom._pInstance._pIsShowing && MergeManager._pInstance._pSetUp, 20f);
            Engine.RealTime = false;
            // One more second lets popups that open at the start appear before the tests read the
            // stack.
            Engine.Run(1f);
        }

        static void Preset(int slot, MergeSlot.eMergeSlotState state, int level) =>
            PlayerPrefs.SetString("MS" + slot, (int)state + "~" + level + "~0~-1");

        /// <summary>A player back after half an hour away, with a Bumble (57.5 coins a second while away) in play and the offline video hint seen before.</summary>
        double BackAfterHalfAnHour()
        {
            // A level-5 creature in play is the Bumble the doc comment names, and the saved hint
            // flag keeps the offline video hint from showing again.
            Preset(0, MergeSlot.eMergeSlotState.INPLAY, 5);
            PlayerPrefs.SetInt("FWA_OFFLINE_EARNINGS", 1);
            StartGame();
            RestartAfter(TimeSpan.FromMinutes(30));
            Assert.Equal("screen: ScreenInRoom > ScreenOfflineEarnings", Screens);
            // Worked example: 57.5 coins a second for 1800 seconds is 103,500, which the screen
            // shows as 103k.
            return 57.5 * 1800;
        }

        [Fact]
        public void OfflineEarnings_N24_AfterTimeAway_AreShownAndTheX1ClaimIsPaidInCoins()
        {
            double earned = BackAfterHalfAnHour();
            Assert.Contains(">103k<", Run("show ScreenOfflineEarnings"));
            double coins = ControllerCurrency._pCoins;

            Run("send ScreenOfflineEarnings BtnAcceptOfflineEarnings");
            Engine.Run(1f);

            Assert.Equal("screen: ScreenInRoom", Screens);
            // Up to 600 coins more are allowed for what the field earns while the claim runs.
            Assert.InRange(ControllerCurrency._pCoins - coins, earned, earned + 600);
        }

        [Fact]
        public void OfflineEarnings_N24_ForGems_PaysTheGemsMultiple()
        {
            double earned = BackAfterHalfAnHour();
            // Twelve gems are added, more than the 10 the gem claim costs.
            ControllerCurrency.GemsAdd(12, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            double coins = ControllerCurrency._pCoins;
            ulong gems = ControllerCurrency._pGems;

            Run("send ScreenOfflineEarnings BtnUseGemsPressed");
            // Worked example: three times 103,500 is 310,500, shown as 310k.
            Assert.Contains("_rewardAmountText \"<color=#FFD21F>310k<", Run("show ScreenOfflineEarnings"));
            Run("send ScreenOfflineEarnings BtnCollect");
            Engine.Run(2f);

            Assert.Equal("screen: ScreenInRoom", Screens);
            Assert.Equal(gems - 10, ControllerCurrency._pGems);
            Assert.InRange(ControllerCurrency._pCoins - coins, 3 * earned, 3 * earned + 1000);
        }

        [Fact]
        public void OfflineEarnings_N24_TheVideoChoice_RunsToNoAdAndPaysNothing()
        {
            BackAfterHalfAnHour();
            double coins = ControllerCurrency._pCoins;

            Run("send ScreenOfflineEarnings BtnAdvertOfflineEarnings");
            Engine.Run(1f);

            // No ad is ready here, so the video choice opens the no-advert popup and pays nothing.
            Assert.Equal("screen: ScreenInRoom > ScreenOfflineEarnings > Screen_NoAdvert", Screens);
            Assert.InRange(ControllerCurrency._pCoins - coins, 0, 600);
        }

        [Fact]
        public void OfflineEarnings_N24_TheVideoChoice_PaysOnlyOnceTheVideoIsWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            BackAfterHalfAnHour();
            var ads = TestAdNetwork.Ready();

            Run("send ScreenOfflineEarnings BtnAdvertOfflineEarnings");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            // While the video plays the reward text stays empty.
            Assert.Contains("_rewardAmountText \"\"", Run("show ScreenOfflineEarnings"));
            ads.End(false);
            Engine.Run(1f);
            Assert.Contains("_rewardAmountText \"\"", Run("show ScreenOfflineEarnings"));

            Run("send ScreenOfflineEarnings BtnAdvertOfflineEarnings");
            ads.End(true);
            Engine.Run(1f);
            Assert.Equal(2, ads.VideosShown);
            // Worked example: twice 103,500 is 207,000, which the pattern 20\dk accepts.
            Assert.Matches("_rewardAmountText \".*20\\dk<", Run("show ScreenOfflineEarnings")); // twice the 103k
        }

        [Fact]
        public void OfflineEarnings_IdleUpgrades_GatheringAddsItsShare_StorageCapsTheHoursPaid()
        {
            Preset(0, MergeSlot.eMergeSlotState.INPLAY, 5);
            PlayerPrefs.SetInt("FWA_OFFLINE_EARNINGS", 1);
            // Both idle upgrades are saved at level 1: gathering adds its share and storage limits
            // the hours that are paid.
            PlayerPrefs.SetInt("IDLEGATHERINGLEVEL", 1);
            PlayerPrefs.SetInt("IDLESTORAGELEVEL", 1);
            StartGame();

            RestartAfter(TimeSpan.FromHours(5));

            // 57.5 coins a second and 10% more, for the 2 hours the storage keeps.
            Assert.Contains(">455k<", Run("show ScreenOfflineEarnings"));
        }

        [Fact]
        public void OfflineEarnings_ForGems_WithTooFewGems_OpensThePremiumShopAndPaysNothing()
        {
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            BackAfterHalfAnHour();
            double coins = ControllerCurrency._pCoins;
            ulong gems = ControllerCurrency._pGems;

            Run("send ScreenOfflineEarnings BtnUseGemsPressed");
            Engine.Run(1f);

            // With too few gems the premium shop opens over the offline screen and neither
            // currency changes beyond the field's earnings.
            Assert.Equal("screen: ScreenInRoom > ScreenOfflineEarnings > Screen_PremiumShop", Screens);
            Assert.Equal(gems, ControllerCurrency._pGems);
            Assert.InRange(ControllerCurrency._pCoins - coins, 0, 600);
        }

        /// <summary>Remote config: the wheel lands only on this reward.</summary>
        static void WheelGivesOnly(DailyRewardManager.eRewardType reward)
        {
            // The names are in the order of the reward type values, since index i is compared with
            // the reward's number.
            string[] names = { "Coins Small", "Coins Large", "Gems", "Crates Regular", "Crates Premium", "Speed Boost" };
            GameData._pInstance.Configure(LitJson.JsonMapper.ToObject("{\"Daily Reward\":[" + string.Join(",", names.Select((n, i) =>
                "{\"Name of Element\":\"" + n + " Probability\",\"Current Value\":" + (i == (int)reward ? 100 : 0) + "}")) + "]}"));
        }

        /// <summary>Spins with that button of the wheel (the wheel turns, lands and shows its prize) and claims the prize.</summary>
        static void SpinAndClaim(string button)
        {
            // An empty reply shows the spin button was found; the wheel then turns for up to ten
            // seconds until the claim button shows.
            Assert.Equal("", Run("click " + button));
            RunUntil(() => Run("show ClaimReward").Contains("_claimButton"), 10f);
            Run("click _claimButton");
            Engine.Run(0.5f);
        }

        [Fact]
        public void DailyWheel_A23_N20_AFreeSpinThenOneForGems_BothPaid_TheFreeSpinRefillsAfterTimeAway()
        {
            // The best creature is set to 6, the seventh creature, which the wheel needs to open
            // from the HUD.
            PlayerPrefs.SetInt("HM", 6);
            StartGame();
            WheelGivesOnly(DailyRewardManager.eRewardType.GEMS);
            Run("click DailyRewardButton");
            Engine.Run(2f);
            ulong gems = ControllerCurrency._pGems;

            // The first spin is the tutorial's free one.
            SpinAndClaim("_watchVideoButton");
            // The free spin pays the wheel's gem prize, 5 here.
            Assert.Equal(gems + 5, ControllerCurrency._pGems);
            // After the free spin the label reads 2/3 free spins.
            Assert.Contains("\"2/3\"", Run("show Screen_DailyReward"));

            SpinAndClaim("_gemsButton");
            // Worked example: the gem spin costs 4 and pays 5 again, so the total rises by 5 - 4 +
            // 5 = 6.
            Assert.Equal(gems + 5 - 4 + 5, ControllerCurrency._pGems);
            Run("send Screen_DailyReward OnBtnClose");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);

            RestartAfter(TimeSpan.FromHours(8));
            // Eight hours away refills the free spins to 3.
            Assert.Equal(3, DailyRewardManager._pInstance._pFreeSpinAmount);
        }

        [Fact]
        public void DailyWheel_A23_N20_EachRewardIsPaid()
        {
            StartGame();
            // Thirty gems pay for the six gem spins at 4 gems each.
            ControllerCurrency.GemsAdd(30, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            PlayerPrefs.SetInt("FWA_DAILY_REWARDS", 1);
            Run("send UI ShowPopupOverlay Screen_DailyReward"); // a new player, whose field earns nothing while the wheel turns
            Engine.Run(1f);
            var wheel = DailyRewardManager._pInstance;

            WheelGivesOnly(DailyRewardManager.eRewardType.COINS_SMALL);
            double coins = ControllerCurrency._pCoins;
            SpinAndClaim("_gemsButton");
            // Up to 50 coins more are allowed for field earnings during the spin.
            Assert.InRange(ControllerCurrency._pCoins - coins, wheel._pCoinsSmallSpinnerAmount, wheel._pCoinsSmallSpinnerAmount + 50);

            WheelGivesOnly(DailyRewardManager.eRewardType.COINS_LARGE);
            coins = ControllerCurrency._pCoins;
            SpinAndClaim("_gemsButton");
            Assert.InRange(ControllerCurrency._pCoins - coins, wheel._pCoinsLargeSpinnerAmount, wheel._pCoinsLargeSpinnerAmount + 50);

            WheelGivesOnly(DailyRewardManager.eRewardType.GEMS);
            ulong gems = ControllerCurrency._pGems;
            SpinAndClaim("_gemsButton");
            // The gem spin costs 4 gems and pays the wheel's gem amount.
            Assert.Equal(gems - 4 + wheel._pGemsSpinnerAmount, ControllerCurrency._pGems);

            WheelGivesOnly(DailyRewardManager.eRewardType.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD);
            SpinAndClaim("_gemsButton");
            // This reward turns on the BEZERKER_MODE spell.
            Assert.True(ControllerSpells.IsSpellActive(ControllerSpells.eSpells.BEZERKER_MODE));

            WheelGivesOnly(DailyRewardManager.eRewardType.CRATES_REGULAR);
            SpinAndClaim("_gemsButton");
            WheelGivesOnly(DailyRewardManager.eRewardType.CRATES_PREMIUM);
            SpinAndClaim("_gemsButton");
            Run("send Screen_DailyReward OnBtnClose");
            // The crates land only after the wheel closes and two seconds pass.
            Engine.Run(2f);
            Assert.Equal((int)wheel._pCratesPremiumSpinnerAmount, Gifts(MergeSlot.eGiftType.PREMIUM));
            // Free gifts are counted with at least, since timed free gifts may also drop during
            // the test.
            Assert.True(Gifts(MergeSlot.eGiftType.FREE) >= (int)wheel._pCratesRegularSpinnerAmount);
        }

        [Fact]
        public void DailyWheel_A23_OpensFromTheHudOnly_OnceTheSeventhCreatureIsSeen()
        {
            StartGame();
            Run("click DailyRewardButton");
            Engine.Run(1f);
            // Before the seventh creature is seen, the button leaves the HUD alone.
            Assert.Equal("screen: ScreenInRoom", Screens);

            // The highest creature seen is set directly, so the wheel can open without a restart.
            ControllerLevel._pHighestMonsterIndexSeen = 6;
            Run("click SettingsButton");
            Run("click DailyRewardButton");
            Engine.Run(1f);
            // With settings on top, the button does not open the wheel.
            Assert.Equal("screen: ScreenInRoom > Screen_Settings", Screens);

            Run("send Screen_Settings BtnOnClose");
            Engine.Run(1f);
            Run("click DailyRewardButton");
            Engine.Run(1f);
            // Only the start of the stack is checked, as a popup may open over the wheel.
            Assert.StartsWith("screen: ScreenInRoom > Screen_DailyReward", Screens);
        }

        [Fact]
        public void DailyWheel_A23_TheVideoSpin_SpinsOnlyOnceTheVideoIsWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            StartGame();
            PlayerPrefs.SetInt("FWA_DAILY_REWARDS", 1);
            Run("send UI ShowPopupOverlay Screen_DailyReward");
            Engine.Run(1f);
            var ads = TestAdNetwork.Ready();
            WheelGivesOnly(DailyRewardManager.eRewardType.GEMS);
            ulong gems = ControllerCurrency._pGems;

            Run("send Screen_DailyReward OnBtnWatchVideo");
            Engine.Run(1f);
            ads.End(false);
            Engine.Run(1f);
            Run("send Screen_DailyReward OnBtnWatchVideo"); // the screen took the press again
            Engine.Run(4f);
            Assert.Equal(2, ads.VideosShown);
            // After a closed video and a second press, no prize can be claimed until the second
            // video ends with a reward.
            Assert.DoesNotContain("_claimButton", Run("show ClaimReward"));

            ads.End(true);
            RunUntil(() => Run("show ClaimReward").Contains("_claimButton"), 10f);
            Run("click _claimButton");
            Engine.Run(0.5f);
            // The prize is the wheel's gem amount, with no spin cost, since the video paid for the
            // spin.
            Assert.Equal(gems + DailyRewardManager._pInstance._pGemsSpinnerAmount, ControllerCurrency._pGems);
        }

        /// <summary>
        /// Lists live slots in the given state, read from the running board.
        /// </summary>
        static MergeSlot[] Slots(MergeSlot.eMergeSlotState state) => MergeManager._pInstance._pMergeSlots.Where(x => x._state == state).ToArray();

        /// <summary>Closes what pops up over the HUD on its own (a new creature, the tournament's results, a bundle offer) as the player would.</summary>
        static void CloseNews()
        {
            // A second first lets these popups open; each is then closed by its own button.
            Engine.Run(1f);
            Run("send ScreenNommieDiscovered BtnTapToContinue");
            Run("send Screen_TournamentResults OnBtnCollect");
            Run("send Screen_BundleOffer BtnClose");
            // One more second lets the closes finish before the caller reads the stack.
            Engine.Run(1f);
        }

        /// <summary>The chest unlocked (the tutorial's daily present step), its first show accepted, then a day away: the board comes back full of the day's free gifts.</summary>
        void ChestReadyAfterADay()
        {
            GameFeaturePermissions.SetPermission(eFeature.DAILY_PRESENT, true);
            StartGame();
            // The chest's first show opens over the HUD right after the start.
            Assert.Equal("screen: ScreenInRoom > ScreenTimedChest", Screens);
            Run("send ScreenTimedChest OnBtnOk");
            Engine.Run(2f);
            // Accepting the first show starts the countdown.
            Assert.True(ControllerTimedChest._pCountingDown);
            RestartAfter(TimeSpan.FromHours(24));
            CloseNews();
            Assert.True(ControllerTimedChest._pCanClaimChest);
            // After a day away the board has no empty slot left.
            Assert.Empty(Slots(MergeSlot.eMergeSlotState.EMPTY));
        }

        [Fact]
        public void TimedChest_A24_N27_ShownOnceThenReadyADayLater_TheClaimGivesAMegaCrateAndTheNextCountdown()
        {
            ChestReadyAfterADay();
            // Tapping opens every gift into a creature, and merging two of them frees a slot for
            // the chest's crate.
            foreach (var gift in Slots(MergeSlot.eMergeSlotState.GIFT)) Run("tap \"" + gift.name + "\"");
            var creatures = Slots(MergeSlot.eMergeSlotState.FULL);
            Run("drag \"" + creatures[0].name + "\" \"" + creatures[1].name + "\"");
            CloseNews();

            Run("click _btnOk");
            Engine.Run(1f);

            // The claim drops a mega crate into the freed slot.
            Assert.Contains(MergeManager._pInstance._pMergeSlots, s => s._state == MergeSlot.eMergeSlotState.GIFT && s._pGiftType == MergeSlot.eGiftType.MEGA);
            Assert.False(ControllerTimedChest._pCanClaimChest);
            Engine.Run(5f);
            // Five seconds after the claim the next countdown is running.
            Assert.True(ControllerTimedChest._pCountingDown);
        }

        [Fact]
        public void TimedChest_WithAFullBoard_CannotBeClaimed()
        {
            ChestReadyAfterADay();
            // With no empty slot the chest shows its can't-claim panel.
            Assert.Contains("_objCantClaim", Run("show TimedChestHandler"));

            Run("click _btnOk");
            Engine.Run(1f);

            // The press leaves the chest claimable and drops nothing.
            Assert.True(ControllerTimedChest._pCanClaimChest);
            Assert.Empty(Slots(MergeSlot.eMergeSlotState.EMPTY));
            Assert.DoesNotContain(MergeManager._pInstance._pMergeSlots, s => s._pGiftType == MergeSlot.eGiftType.MEGA && s._state == MergeSlot.eMergeSlotState.GIFT);
        }

        [Fact]
        public void TimedChest_TheFirstShowsOk_SavesTheCountdownAtOnce()
        {
            GameFeaturePermissions.SetPermission(eFeature.DAILY_PRESENT, true);
            StartGame();

            Run("send ScreenTimedChest OnBtnOk");
            // The engine is reset without quitting, so the countdown state and its start time must
            // already have been saved by the press.
            Engine.Reset(SaveFolder);

            Assert.Equal((int)ControllerTimedChest.eState.COUNTING_DOWN, PlayerPrefs.GetInt("TC_S", -1));
            Assert.True(PlayerPrefs.HasKey("TC_TS"));
        }

        /// <summary>A player past the tutorial: every step done, the features its steps open granted.</summary>
        static void TutorialDone()
        {
            foreach (var (key, done) in new[] { ("FMSH2", 7), ("FMSHP2", 5), ("FMDP2", 2), ("FMFC2", 6), ("FMC", 2), ("FMDAN", 2), ("FMN", 5), ("FMNG2", 7) })
                PlayerPrefs.SetInt(key, done);
            // These are the features the tutorial's steps would grant.
            foreach (var feature in new[] { eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_PURCHASE, eFeature.SHOP_CLOSE, eFeature.SHOP_PREMIUM,
                eFeature.FLOATING_CHEST, eFeature.CUSTOMISATION, eFeature.NURSERY, eFeature.NATURE_GIFT_OPEN })
                GameFeaturePermissions.SetPermission(feature, true);
        }

        /// <summary>
        /// Counts gifts of one type on the live board.
        /// </summary>
        static int Gifts(MergeSlot.eGiftType type) => MergeManager._pInstance._pMergeSlots.Count(s => s._state == MergeSlot.eMergeSlotState.GIFT && s._pGiftType == type);

        [Fact]
        public void NaturesGift_N22_TheFifthClaimIsFree_ThePickedMushroomPaysAndTheNextCountdownStarts()
        {
            TutorialDone();
            PlayerPrefs.SetInt("HM", 6);
            // Four claims are saved as made, so this claim is the fifth, and the claim count is
            // back to 0 after it.
            PlayerPrefs.SetInt("NG_NC", 4);
            // The saved reward is the large golden gift, which pays four premium gifts.
            PlayerPrefs.SetInt("NG_RR", (int)NaturesGiftManager.eRewardType.GOLDEN_GIFT_LARGE);
            PlayerPrefs.SetInt("NG_RE", 1);
            PlayerPrefs.SetInt("FWA_NATURES_GIFT", 1);
            PlayerPrefs.SetString("NG_CT", "28.11.2026 09:15:00"); // saved before the phone's region changed
            StartGame();
            CloseNews();

            Run("click NaturesGiftButton");
            Engine.Run(3f);
            Assert.Equal("screen: ScreenInRoom > Screen_NaturesGift", Screens);
            Run("send Screen_NaturesGift OnBtnSelect 1");
            Run("send Screen_NaturesGift OnBtnClaim");
            Engine.Run(3f);
            Run("send Screen_NaturesGift OnBtnCollect");
            Engine.Run(2f);

            Assert.Equal("screen: ScreenInRoom", Screens);
            Assert.Equal(4, Gifts(MergeSlot.eGiftType.PREMIUM));
            Assert.Equal(0, NaturesGiftManager._pInstance._pNumClaims);
            // The next countdown is within ten seconds of its full length, set from the countdown
            // minutes in the game data.
            Assert.InRange(NaturesGiftManager._pSecondsUntilFreeSpin, 60 * GameData._pInstance._dailyRewardManagerParams._countDownMinutes - 10, 60 * GameData._pInstance._dailyRewardManagerParams._countDownMinutes);
        }

        [Fact]
        public void NaturesGift_N22_TheVideoClaim_PaysOnlyOnceTheVideoIsWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            TutorialDone();
            PlayerPrefs.SetInt("HM", 6);
            // One claim is saved as made; after the video claim the count is 2.
            PlayerPrefs.SetInt("NG_NC", 1);
            PlayerPrefs.SetInt("NG_RR", (int)NaturesGiftManager.eRewardType.GOLDEN_GIFT_LARGE);
            PlayerPrefs.SetInt("NG_RE", 1);
            PlayerPrefs.SetInt("FWA_NATURES_GIFT", 1);
            StartGame();
            CloseNews();
            var ads = TestAdNetwork.Ready();

            Run("click NaturesGiftButton");
            Engine.Run(3f);
            Run("send Screen_NaturesGift OnBtnSelect 1");
            Run("send Screen_NaturesGift OnBtnClaim");
            Engine.Run(1f);
            ads.End(false);
            Engine.Run(1f);
            Run("send Screen_NaturesGift OnBtnClaim"); // the screen took the press again
            Engine.Run(3f);
            Assert.Equal(2, ads.VideosShown);
            // No collect button is shown until the second video ends with a reward.
            Assert.DoesNotContain("ButtonCollect [button]", Run("show Screen_NaturesGift"));

            ads.End(true);
            Engine.Run(3f);
            Run("send Screen_NaturesGift OnBtnCollect");
            Engine.Run(2f);
            Assert.Equal("screen: ScreenInRoom", Screens);
            Assert.Equal(4, Gifts(MergeSlot.eGiftType.PREMIUM));
            Assert.Equal(2, NaturesGiftManager._pInstance._pNumClaims);
        }

        [Fact]
        public void GoldenFruit_N23_PipsForGems_PayTheirPrizesAtOneThreeAndFivePips_ThenTheBoostRunsDownWhileAway()
        {
            Preset(0, MergeSlot.eMergeSlotState.INPLAY, 5);
            PlayerPrefs.SetInt("FWA_SPEED_BOOST", 1);
            StartGame();
            // Thirty gems cover six pips at 5 gems each.
            ControllerCurrency.GemsAdd(30, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            double coins = ControllerCurrency._pCoins;
            Run("click SpeedButton");
            Engine.Run(1f);

            for (int pip = 1; pip <= 6; pip++)
            {
                // Each pip's gem button must still be pressable before it is bought.
                Assert.DoesNotContain("_gemButton [button, not interactable]", Run("show Screen_SpeedMultiplierBuff"));
                Run("send Screen_SpeedMultiplierBuff OnGemsPressed");
                Engine.Run(2.5f);
                Run("click _claimButton");
                Engine.Run(0.5f);
            }
            // After six pips the gem button is no longer pressable.
            Assert.Contains("_gemButton [button, not interactable]", Run("show Screen_SpeedMultiplierBuff"));
            Run("send Screen_SpeedMultiplierBuff OnClosePressed");
            Engine.Run(2f);

            // Worked example: six pips at 5 gems cost 30.
            Assert.Equal(gems - 6 * 5, ControllerCurrency._pGems);
            // More than an hour's coins at 115 a second, twice the Bumble's 57.5, must have been
            // paid as prizes.
            Assert.True(ControllerCurrency._pCoins - coins > 60 * 60 * 115);
            Assert.Equal(4, Gifts(MergeSlot.eGiftType.PREMIUM));
            Assert.Equal(1, Gifts(MergeSlot.eGiftType.MEGA));
            // Worked example: six pips of 300 seconds each give 1800 seconds, allowing up to 30
            // seconds to run down during the test.
            Assert.InRange(SpeedBoostController._pSpeedBoostDuration, 1770, 1800);
            Assert.True(SpeedBoostController.IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType.LARGE));

            RestartAfter(TimeSpan.FromMinutes(20));
            // Twenty minutes away leave about 600 seconds of the boost; twenty more run it out and
            // reset the claimed prize.
            Assert.InRange(SpeedBoostController._pSpeedBoostDuration, 560, 600);
            RestartAfter(TimeSpan.FromMinutes(20));
            Assert.Equal(0, SpeedBoostController._pSpeedBoostDuration);
            Assert.False(SpeedBoostController.IsPrizeClaimed(Screen_SpeedMultiplierBuff.eRewardType.LARGE));
        }

        [Fact]
        public void GoldenFruit_N23_TheVideoPaysAPipOnlyOnceWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            Preset(0, MergeSlot.eMergeSlotState.INPLAY, 5);
            PlayerPrefs.SetInt("FWA_SPEED_BOOST", 1);
            StartGame();
            var ads = TestAdNetwork.Ready();
            Run("click SpeedButton");
            Engine.Run(1f);

            Run("send Screen_SpeedMultiplierBuff OnVideoAdPressed");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            Assert.Equal(0, SpeedBoostController._pSpeedBoostDuration);
            ads.End(false);
            Engine.Run(1f);
            Assert.Equal(0, SpeedBoostController._pSpeedBoostDuration);

            Run("send Screen_SpeedMultiplierBuff OnVideoAdPressed");
            ads.End(true);
            Engine.Run(1f);
            Assert.Equal(2, ads.VideosShown);
            // One watched video adds one pip of about 300 seconds.
            Assert.InRange(SpeedBoostController._pSpeedBoostDuration, 290, 300);
        }

        /// <summary>
        /// Lists the live gifts of one type.
        /// </summary>
        static MergeSlot[] GiftsOf(MergeSlot.eGiftType type) => MergeManager._pInstance._pMergeSlots.Where(s => s._state == MergeSlot.eMergeSlotState.GIFT && s._pGiftType == type).ToArray();

        [Fact]
        public void TimedGift_N25_TheSmallCreatureIsFree_TheLargeOneCostsGems()
        {
            PlayerPrefs.SetInt("HM", 5);
            PlayerPrefs.SetInt("FWA_AD_PRESENT", 1);
            StartGame();
            ControllerCurrency.GemsAdd(10, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;

            foreach (string choice in new[] { "OnSmallRewardPressed", "OnGemsPressed" })
            {
                // The red gift the ad timer drops is the present.
                MergeManager._pInstance._pGiftAdCounter = 0f;
                Engine.Step();
                // Exactly one red gift must be on the board before it is tapped.
                Run("tap \"" + Assert.Single(GiftsOf(MergeSlot.eGiftType.AD)).name + "\"");
                Engine.Run(1f);
                Run("send Screen_NommieChoice " + choice);
                Engine.Run(1f);
            }

            Assert.Equal("screen: ScreenInRoom", Screens);
            // The free choice gives level 2 and the gem choice level 4.
            Assert.Equal(new[] { 2, 4 }, GiftsOf(MergeSlot.eGiftType.PURCHASED).Select(s => s._monsterIndex).OrderBy(l => l));
            // Only the gem choice costs gems, 5.
            Assert.Equal(gems - 5, ControllerCurrency._pGems);
        }

        [Fact]
        public void TimedGift_N25_TheVideoGivesTheLargeCreatureOnlyOnceWatched_AClosedVideoLetsThePlayerChooseAgain()
        {
            PlayerPrefs.SetInt("HM", 5);
            PlayerPrefs.SetInt("FWA_AD_PRESENT", 1);
            StartGame();
            var ads = TestAdNetwork.Ready();
            MergeManager._pInstance._pGiftAdCounter = 0f;
            Engine.Step();
            Run("tap \"" + Assert.Single(GiftsOf(MergeSlot.eGiftType.AD)).name + "\"");
            Engine.Run(1f);

            Run("send Screen_NommieChoice OnVideoAdPressed");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            ads.End(false);
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > Screen_NommieChoice", Screens);
            Assert.Contains("ButtonChoice0 [button]", Run("show Screen_NommieChoice")); // the free creature's choice unlocked again

            Run("send Screen_NommieChoice OnVideoAdPressed");
            // The choice screen stays open until the second video ends with a reward.
            Assert.Equal("screen: ScreenInRoom > Screen_NommieChoice", Screens);
            ads.End(true);
            Engine.Run(1f);
            Assert.Equal(2, ads.VideosShown);
            Run("send Screen_NommieCollect OnCollectPressed");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);
            // Only the large creature, level 4, is given.
            Assert.Equal(new[] { 4 }, GiftsOf(MergeSlot.eGiftType.PURCHASED).Select(s => s._monsterIndex));
        }

        [Fact]
        public void CreatureOffer_N26_TheShopsVideoRowOffersItsCreature_PaidWithGems_TheCollectGivesItOnce()
        {
            foreach (var feature in new[] { eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_PURCHASE, eFeature.SHOP_CLOSE })
                GameFeaturePermissions.SetPermission(feature, true);
            PlayerPrefs.SetInt("HM", 6);
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            StartGame();
            ControllerCurrency.GemsAdd(10, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            Run("click ShopButton");
            Engine.Run(1f);

            Run("send ShopSlot_4 BtnOnPurchase"); // the best level seen less two: the video row
            Engine.Run(1f);
            Run("send Screen_NommieOffer OnPayWithGemsPressed");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > ScreenShop > Screen_NommieCollect", Screens);
            Run("send Screen_NommieCollect OnCollectPressed");
            Engine.Run(1f);
            // The shop's video time is set after the collect.
            Assert.NotEmpty(GameBoard._pInstance.GetShopVideoTime()); // the row waits before it offers a video again
            Assert.Equal(GameBoard._pInstance.GetShopVideoTime(), PlayerPrefs.GetString("SVT")); // also after a restart
            Run("click ShopCloseButton");
            Engine.Run(1f);

            // The offer costs 5 gems.
            Assert.Equal(gems - 5, ControllerCurrency._pGems);
            // Exactly one level-4 gift drops, and it is a mega crate.
            var given = MergeManager._pInstance._pMergeSlots.Where(s => s._state == MergeSlot.eMergeSlotState.GIFT && s._monsterIndex == 4).ToArray();
            Assert.Single(given);
            Assert.Equal(MergeSlot.eGiftType.MEGA, given[0]._pGiftType);
        }

        [Fact]
        public void CreatureOffer_N26_TheVideo_GivesTheCreatureOnlyOnceTheVideoIsWatched()
        {
            foreach (var feature in new[] { eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_PURCHASE, eFeature.SHOP_CLOSE })
                GameFeaturePermissions.SetPermission(feature, true);
            PlayerPrefs.SetInt("HM", 6);
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            StartGame();
            var ads = TestAdNetwork.Ready();
            ulong gems = ControllerCurrency._pGems;
            Run("click ShopButton");
            Engine.Run(1f);

            Run("send ShopSlot_4 BtnOnPurchase");
            Engine.Run(1f);
            Run("send Screen_NommieOffer AdGiftClicked");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            // The offer stays open while the video plays.
            Assert.Equal("screen: ScreenInRoom > ScreenShop > Screen_NommieOffer", Screens);

            ads.End(true);
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > ScreenShop > Screen_NommieCollect", Screens);
            Run("send Screen_NommieCollect OnCollectPressed");
            Engine.Run(1f);
            Run("click ShopCloseButton");
            Engine.Run(1f);
            // The video claim costs no gems.
            Assert.Equal(gems, ControllerCurrency._pGems);
            Assert.Single(MergeManager._pInstance._pMergeSlots, s => s._state == MergeSlot.eMergeSlotState.GIFT && s._monsterIndex == 4);
        }

        /// <summary>A player with that many coins, in the creature shop's upgrades tab.</summary>
        void StartInTheUpgradesTab(double coins)
        {
            foreach (var feature in new[] { eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_CLOSE })
                GameFeaturePermissions.SetPermission(feature, true);
            PlayerPrefs.SetInt("CC_INFTU", 1); // past the first-time gold
            // The coins are saved as a string under CN, which the start reads back.
            PlayerPrefs.SetString("CN", coins.ToString());
            StartGame();
            Run("click ShopButton");
            Engine.Run(1f);
            // Passing false switches the shop to its upgrades tab.
            Run("send ScreenShop SwitchTab_OnClick false");
            Engine.Run(0.5f);
        }

        /// <summary>Presses buy on the tab's row that shows that upgrade level.</summary>
        static void BuyUpgrade(Upgrade.eUpgradeType type, int level) =>
            Run("send UpgradeSlot_" + ControllerUpgrades._pSortedUpgradeList.FindIndex(u => u._pUpgradeType == type && u._pUpgradeLevel == level) + " BtnOnPurchase");

        [Fact]
        public void Upgrades_A20_N11_BoughtInTheShopsUpgradesTab_OwnedOnce_DoubleGoldRunsItsHoursAlsoWhileAway()
        {
            StartInTheUpgradesTab(700000);
            // The first row shows the first tasty upgrade's price, 250k.
            Assert.Contains("_priceText \"<color=#FFD21F>250k</color>\"", Run("show UpgradeSlot_0"));

            double coins = ControllerCurrency._pCoins;
            BuyUpgrade(Upgrade.eUpgradeType.TASTY, 0);
            // Worked example: 700,000 less 250,000 leaves 450,000, enough for the 350,000 double
            // gold.
            Assert.Equal(coins - 250000, ControllerCurrency._pCoins);
            Engine.Run(0.5f);
            Assert.Equal("screen: ScreenInRoom > ScreenShop > Screen_UpgradeCollect", Screens);
            Assert.Contains("_upgradeText \"Nommies earn 10% more gold\"", Run("show Screen_UpgradeCollect"));
            Run("send Screen_UpgradeCollect OnCollectPressed");
            Engine.Run(1f);

            coins = ControllerCurrency._pCoins;
            BuyUpgrade(Upgrade.eUpgradeType.DOUBLE_GOLD, 1);
            Assert.Equal(coins - 350000, ControllerCurrency._pCoins);
            Engine.Run(0.5f);
            Run("send Screen_UpgradeCollect OnCollectPressed");
            Engine.Run(1f);

            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens);
            Assert.Equal(1, PlayerPrefs.GetInt("TASTYLVL"));
            var tasty = ControllerUpgrades._pSortedUpgradeList.Where(u => u._pUpgradeType == Upgrade.eUpgradeType.TASTY).ToList();
            Assert.Equal(Upgrade.eUpgradeStatus.OWNED, tasty.Single(u => u._pUpgradeLevel == 0)._pUpgradeStatus);
            Assert.Equal(Upgrade.eUpgradeStatus.AVAILABLE, tasty.Single(u => u._pUpgradeLevel == 1)._pUpgradeStatus);
            // Double gold runs four hours, allowing five seconds to pass during the test.
            Assert.InRange(ControllerUpgrades._pDoubleGoldDuration, 4 * 3600 - 5, 4 * 3600);

            RestartAfter(TimeSpan.FromHours(1));
            // An hour away leaves three hours.
            Assert.InRange(ControllerUpgrades._pDoubleGoldDuration, 3 * 3600 - 10, 3 * 3600);
            Assert.Equal(1, ControllerUpgrades._pTastyLevel);
        }

        [Fact]
        public void Upgrades_WithTooFewCoins_NothingIsBought()
        {
            StartInTheUpgradesTab(300000);

            double coins = ControllerCurrency._pCoins;
            BuyUpgrade(Upgrade.eUpgradeType.DISCOUNT, 0); // 400k
            // With 300,000 coins the 400,000 upgrade is refused and nothing is taken.
            Assert.Equal(coins, ControllerCurrency._pCoins);
            Engine.Run(0.5f);

            // The lack of coins is logged with the price and the source.
            Assert.Contains("[AnalyticsManager] OnCoinsLacking: 400000, UPGRADES", Log);
            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens);
            Assert.False(PlayerPrefs.HasKey("DISCOUNTLVL"));
        }

        [Fact]
        public void Upgrades_ALockedLevel_IsNotBoughtThoughTheCoinsWouldDo()
        {
            StartInTheUpgradesTab(1200000);
            string row = "UpgradeSlot_" + ControllerUpgrades._pSortedUpgradeList.FindIndex(u => u._pUpgradeType == Upgrade.eUpgradeType.TASTY && u._pUpgradeLevel == 1);
            // The next level is locked while level 0 is not owned, even with enough coins.
            Assert.Contains("_statusText \"Reach level 10 to unlock upgrades!\"", Run("show " + row));

            double coins = ControllerCurrency._pCoins;
            BuyUpgrade(Upgrade.eUpgradeType.TASTY, 1); // 1M, while level 0 is not owned
            Assert.Equal(coins, ControllerCurrency._pCoins);
            Engine.Run(0.5f);

            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens);
            // No upgrade level is saved.
            Assert.False(PlayerPrefs.HasKey("TASTYLVL"));
        }

        /// <summary>Serves remote config whose balancing sets these game params (name, JSON value).</summary>
        static TestServer RemoteParams(params (string, string)[] values)
        {
            // Serves the same config files as the player level test, with the given params placed
            // in the balancing file's game params list.
            var server = new TestServer();
            server.Files["streams.json"] = "{\"Streams\":[{\"StreamID\":\"LIVE\"}]}";
            server.Files["versions.json"] = "{\"Versions\":[{\"VersionID\":0,\"VersionName\":\"Zero\",\"AndroidMinVersion\":0}]}";
            server.Files["segments.json"] = "{\"Segments\":[{\"SegmentID\":\"DEFAULT\",\"Chance\":1}]}";
            server.Files["balancing.json"] = "{\"APIVersion\":1,\"ConfigMajorVersion\":2,\"ConfigMinorVersion\":6,\"Game Params\":["
                + string.Join(",", values.Select(v => "{\"Name of Element\":\"" + v.Item1 + "\",\"Current Value\":" + v.Item2 + "}")) + "]}";
            server.Files["localisation.txt"] = "{}";
            Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", server.Root);
            // The caller owns the server and disposes it, as the using in the test does.
            return server;
        }

        [Fact]
        public void PlayerLevel_A18_XpLevelsUpWithOverflow_TheLevelUpPopupAddsItsSlotsAndGems()
        {
            using var server = RemoteParams(("Use Player Level Feature", "true"));
            PlayerPrefs.SetInt("PLALVL", 0);
            PlayerPrefs.SetFloat("PLAXP", 0f);
            // Real time is needed because the start waits on the remote config download.
            StartGame(realTime: true);
            Assert.True(GameData._pInstance._pUsePlayerLevelFeature);
            int slots = MergeManager._pInstance._pMergeSlots.Count;
            ulong gems = ControllerCurrency._pGems;

            // Thirty XP takes the player up to level 2, with 5 XP carried into the new level.
            Run("send ControllerPlayerLevel AddXP 30");
            Engine.Run(2f);

            Assert.Equal(2, ControllerPlayerLevel._pInstance._pPlayerLevelNumber);
            Assert.Equal(5, ControllerPlayerLevel._pInstance._pXPProgressForLevel);
            // The level-up pays 10 gems and adds one board slot.
            Assert.Equal(gems + 10, ControllerCurrency._pGems);
            Assert.Equal("screen: ScreenInRoom > Screen_LevelUp", Screens);
            Assert.Equal(slots + 1, MergeManager._pInstance._pMergeSlots.Count);
            Assert.True(ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_FloatingChest);
            Run("send Screen_LevelUp BtnContinue");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);
        }

        /// <summary>Presses a row's claim, then the reward popup's collect, and lets the popup pay.</summary>
        static void Claim(string row)
        {
            // The claim opens the reward popup, whose collect then pays.
            Run("send " + row + " OnBtnClaim");
            Engine.Run(1f);
            Run("send ScreenAchievements BtnCollect");
            // A second and a half lets the popup pay before the next claim.
            Engine.Run(1.5f);
        }

        [Fact]
        public void Achievements_A19_N29_ACompletedAchievementAndDailyMissionAreClaimedForTheirCoins()
        {
            PlayerPrefs.SetString("MMG", "0!10~");
            // The mission day is saved as today's date in a fixed format, so the saved mission
            // counts as today's.
            PlayerPrefs.SetString("DM_DAY", DateTime.Now.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
            PlayerPrefs.SetString("DM_ID_0", "MERGE_10");
            PlayerPrefs.SetInt("DM_BS_0", 0);
            StartGame();
            double coins = ControllerCurrency._pCoins;

            Run("click AchievementsButton");
            Engine.Run(1f);
            Assert.Contains("\"Merge 10 times\"", Run("show DailySlot0"));
            Claim("AchievementSlot0");
            Claim("DailySlot0");

            // Each claim pays 500 coins, with 50 more allowed for field earnings.
            Assert.InRange(ControllerCurrency._pCoins - coins, 500 + 500, 500 + 500 + 50);
            Assert.Equal(3, PlayerPrefs.GetInt("AST_MERGE_10"));
            // The easy daily mission is marked claimed.
            Assert.True(ControllerDailyMissions._pInstance.GetMissionClaimed(ControllerDailyMissions.eDmType.EASY));
        }

        /// <summary>A tournament starts with two Sprouts on the board (4 coins a second); merging them into a Pebble (4.5) lifts the player's best above the 6th rival.</summary>
        void TournamentWithAMerge()
        {
            Preset(0, MergeSlot.eMergeSlotState.FULL, 0);
            Preset(1, MergeSlot.eMergeSlotState.FULL, 0);
            StartGame();
            Assert.True(TournamentManager._pInstance._pTournamentActive);
            // Two Sprouts give a base of 4 gold a second before the merge.
            Assert.Equal(4, TournamentManager._pInstance._pBaseGoldPerSecond);
            Run("drag \"MergeSlot 1\" \"MergeSlot 2\"");
            CloseNews();
        }

        [Fact]
        public void Leaderboard_N30_ShowsTheRivalsAndThePlayerAtItsRank()
        {
            TournamentWithAMerge();

            Run("click AchievementsButton");
            Engine.Run(1f);
            Run("send ScreenAchievements BtnLeaderboards");
            Engine.Run(1f);

            // After the merge the player is fifth.
            Assert.Equal(5, TournamentManager._pInstance.GetPlayerPosition());
            string board = Run("show ScreenAchievements");
            Assert.Contains("_textNamePlayer \"Player\"\n    _textEarningsPlayer \"<color=#FFD21F>4.5</color>/sec\"", board);
            // The first rival earns 12 a second.
            Assert.Contains("_textNameRegular \"" + TournamentManager._pInstance.GetName(0) + "\"\n    _textEarningsRegular \"<color=#FFD21F>12</color>/sec\"", board);
            Assert.Contains("PrizeValue1 \"<color=#FFD21F>50</color>\"", board);
        }

        [Fact]
        public void Tournament_N31_ADayLaterTheResultPaysTheRanksPrize_AndANewTournamentStarts()
        {
            TournamentWithAMerge();

            // Twenty-five hours away end the tournament, which shows its results.
            RestartAfter(TimeSpan.FromHours(25));
            Engine.Run(2f);
            var tournament = TournamentManager._pInstance;
            Assert.Equal("screen: ScreenInRoom > Screen_TournamentResults", Screens);
            Assert.Equal(TournamentManager.eRewardType.COINS_LARGE, tournament.GetRewardType(tournament.GetPlayerPosition()));
            // The prize is 45 times the largest gold reward per minute, above 10,000.
            double prize = 45 * tournament._pMaxGoldRewardPerMinute;
            Assert.True(prize > 10000);
            double coins = ControllerCurrency._pCoins;
            Run("send Screen_TournamentResults OnBtnCollect");
            Engine.Run(2f);

            Assert.Equal("screen: ScreenInRoom", Screens);
            // Up to 50 coins more are allowed for field earnings.
            Assert.InRange(ControllerCurrency._pCoins - coins, prize, prize + 50);
            // A new tournament runs about 24 hours.
            Assert.InRange(TournamentManager._pSecondsUntilTournamentEnd, 24 * 3600 - 10, 24 * 3600);
        }

        [Fact]
        public void RateApp_N28_AskedOnceAtCreatureTen_HavingFunThenRate_OpensTheStorePageAndTheThanksPayGems()
        {
            PlayerPrefs.SetInt("HM", 8);
            // Two level-8 creatures merge into creature ten.
            PlayerPrefs.SetString("MS0", (int)MergeSlot.eMergeSlotState.FULL + "~8~0~-1");
            PlayerPrefs.SetString("MS1", (int)MergeSlot.eMergeSlotState.FULL + "~8~0~-1");
            StartGame();
            Run("drag \"MergeSlot 1\" \"MergeSlot 2\""); // creature ten
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > ScreenNommieDiscovered", Screens);
            RestartAfter(TimeSpan.FromMinutes(1)); // a quit before the prompt could show keeps it for the next start
            CloseNews();
            Assert.Equal("screen: ScreenInRoom > ScreenRateApp", Screens);
            // The prompt first asks whether the player is having fun.
            Assert.Contains("_transPrePopUp", Run("show ScreenRateApp"));
            ulong gems = ControllerCurrency._pGems;

            Run("send ScreenRateApp OnBtnEnjoyYes");
            Engine.Run(1f);
            Assert.Contains("_transRatePopUp", Run("show ScreenRateApp"));
            Run("send ScreenRateApp OnBtnRateYes");
            Engine.Run(1f);
            // Rating opens the store page and then shows the thanks.
            Assert.Contains("Application.OpenURL: https://play.google.com/store/apps/details?id=com.example.mergegame", Log);
            Assert.Contains("_transThankPopUp", Run("show ScreenRateApp"));
            Run("send ScreenRateApp OnBtnThankOk");
            Engine.Run(1f);

            Assert.Equal("screen: ScreenInRoom", Screens);
            // The thanks pay 5 gems.
            Assert.Equal(gems + 5, ControllerCurrency._pGems);
            RestartAfter(TimeSpan.FromMinutes(1));
            CloseNews();
            // A restart no longer shows the prompt, as it is asked only once.
            Assert.Equal("screen: ScreenInRoom", Screens);
        }
    }
}
