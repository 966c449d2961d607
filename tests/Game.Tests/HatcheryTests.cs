/*
 * Drives the game through text commands (click, press, release, wait, send, show, quit) to check
 * the hatchery's nests and eggs, the egg maker, hatching for gems, ads or time, the nursery's
 * walk-in, evolution and idle pay, Om Nom's hats and the presents bubble. Every test starts
 * through StartInGame, and most then move with GoTo, which waits for the target screen and a
 * second more. State outlives a run only through the prefs in SaveFolder. Restart quits, backdates
 * the hatchery's last open time, resets the engine, re-registers the scenes and starts again.
 */
using System;
using System.Linq;
using System.Reflection;
using Hatchery;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class HatcheryTests : GameTest
    {
        /// <summary>
        /// Null while there is no screen facade or no current screen, so a RunUntil comparing it to
        /// a name keeps running frames instead of throwing.
        /// </summary>
        static string OnTop => ScreenFacade.Instance?._pCurrentScreen?.name;

        /// <summary>
        /// Anything the show command prints other than that prefix counts as shown, so an
        /// unexpected error message would also count as shown.
        /// </summary>
        static bool Shown(string name) => !Run("show " + name).StartsWith("no active object");

        /// <summary>
        /// Nests are counted from 0, so Nest(0) is the hatchery's first nest and Nest(1) the
        /// second.
        /// </summary>
        static Nest Nest(int i) => ControllerHatchery._pInstance.GetNest(i);

        /// <summary>Starts a player past the tutorial, in game time, once the way to the merge game has finished.</summary>
        void StartInGame()
        {
            StartToGame();
            // Set only after the HUD is on top, so the start itself runs as the base class runs
            // it, and the waits that follow pass in game time.
            Engine.RealTime = false;
            // Gives the game half a second before any test step acts on the HUD.
            Run("wait 0.5");
        }

        /// <summary>Starts in the game and goes to the location until its screen is on top and faded in.</summary>
        void StartAt(string location, string screen)
        {
            StartInGame();
            GoTo(location, screen);
        }

        static void GoTo(string location, string screen)
        {
            // The location name goes to ControllerLocation as the argument of
            // RequestChangeToLocation; the screen name passed to GoTo must match what that
            // location puts on top, or RunUntil fails after 10 s.
            Run("send ControllerLocation RequestChangeToLocation " + location);
            RunUntil(() => OnTop == screen, 10f);
            // The extra second is for the fade-in.
            Run("wait 1");
        }

        /// <summary>An egg bought with dust in the hatchery's first nest, brooding.</summary>
        static Egg CreateEggFromDust()
        {
            // 250 is exactly what BtnCreateEgg charges (see the test of a second press), so dust d
            // becomes d + 250 and then d again, and a caller sees its balance unchanged.
            ControllerCurrency.DustsAdd(250, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            // Lets a frame run with the new dust before the button is clicked.
            Run("wait 0.1");
            Run("click BtnCreateEgg");
            Run("wait 1");
            return Nest(0)._pEgg;
        }

        /// <summary>
        /// Keeps SaveFolder, so the saved prefs carry over. For example, away = 60 s writes a last
        /// open time 60 s before now, and the restarted game sees that much time away.
        /// </summary>
        void Restart(TimeSpan away)
        {
            Run("quit");
            // Written after the quit and before the reset. The DateTime.ToString default format
            // follows the current culture.
            PlayerPrefs.SetString("Hatchery_LastOpenTime", (DateTime.Now - away).ToString());
            PlayerPrefs.Save();
            Engine.Reset(SaveFolder);
            // Each Engine.Reset needs its scenes registered again before a start, as in the base
            // constructor.
            Play.Scenes.RegisterAll();
            StartInGame();
        }

        [Fact]
        public void Locations_A37_N45_HudToNurseryToHatcheryToEggMakerAndBackToTheForest()
        {
            StartInGame();
            // The nursery button is used only after this permission is granted on the running
            // game.
            GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);
            Run("wait 0.1");

            Run("click NurseryButton");
            RunUntil(() => OnTop == "ScreenNursery", 10f);
            Assert.Equal("Nursery", ActiveScene);
            Run("wait 1");
            Run("click BtnHatchery");
            RunUntil(() => OnTop == "ScreenHatchery", 10f);
            Assert.Equal("EggHatchery", ActiveScene);
            Run("wait 1");
            Run("click BtnEggMaker");
            RunUntil(() => OnTop == "ScreenEggMaker", 10f);
            Assert.Equal("EggMaker", ActiveScene);
            Run("wait 1");
            // The path selects the egg maker's own BtnForest; the nursery screen also has a button
            // of that name.
            Run("click ScreenEggMaker/BtnForest");
            RunUntil(() => ActiveScene == "Game" && ScreenHelper._pHudOnTop, 10f);
            Assert.Equal(ControllerLocation.eLocation.MERGE_GAME, ControllerLocation._pLocationCurrent);
        }

        [Fact]
        public void BuyNest_N40_TheSecondNestCostsGemsAndStaysBoughtAfterARestart()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            // The test expects 20 gems for the second nest. With g gems beforehand, the balance
            // becomes g + 25 and then g + 5 after buying.
            ControllerCurrency.GemsAdd(25, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;

            // Moves to the second nest, which offers PanelBuyNest while locked.
            Run("click BtnRight");
            Run("wait 1");
            Assert.True(Shown("PanelBuyNest"));
            Run("click BtnBuyNest");
            Run("wait 1");

            Assert.Equal(gems - 20, ControllerCurrency._pGems);
            Assert.True(Nest(1)._pIsUnlocked);
            Assert.True(Shown("PanelCreateEgg"));
            // A restart with no time away shows that the unlock was saved. The third nest staying
            // locked shows that the purchase unlocked only one nest.
            Restart(TimeSpan.Zero);
            Assert.True(Nest(1)._pIsUnlocked);
            Assert.False(Nest(2)._pIsUnlocked);
        }

        [Fact]
        public void EggMaker_A33_N42_HeldIngredientsSpendDustUntilTheEggIsCraftedAndBroods()
        {
            StartInGame();
            // Added before going to the egg maker, which already holds an egg in CRAFTING in the
            // first nest when its screen shows.
            ControllerCurrency.DustsAdd(300, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            ulong dust = ControllerCurrency._pDusts;
            GoTo("EGG_MAKER", "ScreenEggMaker");
            Egg egg = Nest(0)._pEgg;
            Assert.Equal(Egg.eState.CRAFTING, egg._pState);

            // Holding a button clicks that ingredient again and again; each hold adds clicks.
            Run("press BtnLove");
            Run("wait 1.5");
            Run("release BtnLove");
            Run("press BtnHappiness");
            Run("wait 1.5");
            Run("release BtnHappiness");
            Run("press BtnSilliness");
            Run("wait 5");
            Run("release BtnSilliness");

            Assert.True(egg._pClicksLove > 0 && egg._pClicksHappiness > 0 && egg._pClicksSilliness > 0);
            // Only 250 of the 300 added are expected to be spent, so the five-second silliness
            // hold must stop charging once that total is reached.
            Assert.Equal(dust - 250, ControllerCurrency._pDusts);
            // The egg on screen must count the same silliness clicks as the saved egg.
            Assert.Equal(egg._pClicksSilliness, UnityEngine.Object.FindObjectOfType<DustEggBehaviour>()._pClicksS);
            Run("click BtnCraft");
            RunUntil(() => OnTop == "ScreenHatchery", 5f);
            Assert.Equal(Egg.eState.BROODING, egg._pState);
            Assert.True(egg._pNomballID >= 0 && egg._pHatchTimerSeconds > 0f);
        }

        [Fact]
        public void EggMaker_A33_TwoIngredientsHeldTogether_EachClickCostsItsDust()
        {
            StartInGame();
            ControllerCurrency.DustsAdd(300, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            ulong dust = ControllerCurrency._pDusts;
            GoTo("EGG_MAKER", "ScreenEggMaker");
            Egg egg = Nest(0)._pEgg;

            // Both buttons are held during the same second, so the clicks of both ingredients add
            // up in one stretch.
            Run("press BtnLove");
            Run("press BtnHappiness");
            Run("wait 1");
            Run("release BtnLove");
            Run("release BtnHappiness");

            Assert.True(egg._pClicksLove > 0 && egg._pClicksHappiness > 0);
            // The charge is the per-click price times all clicks. For example, with a price of 5
            // and 3 love plus 4 happiness clicks, dust falls by 5 × 7 = 35. The int sum is cast to
            // ulong before multiplying.
            Assert.Equal(dust - GameData._pInstance._pEggMakerDustPerClick * (ulong)(egg._pClicksLove + egg._pClicksHappiness), ControllerCurrency._pDusts);
        }

        [Fact]
        public void EggMaker_A33_AHalfMadeEggLeftThereIsFinishedByCreatingTheEggInTheHatchery()
        {
            StartInGame();
            ControllerCurrency.DustsAdd(500, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            GoTo("EGG_MAKER", "ScreenEggMaker");
            Egg egg = Nest(0)._pEgg;
            Run("press BtnLove");
            Run("wait 1.5");
            Run("release BtnLove");

            // Leaves while the egg has only love clicks.
            Run("click ScreenEggMaker/BtnHatchery");
            RunUntil(() => OnTop == "ScreenHatchery", 10f);
            Run("wait 1");
            Assert.True(Shown("PanelCreateEgg")); // not a "Ready!" egg on the growing panel
            Run("click BtnCreateEgg");
            Run("wait 1");

            // Creating an egg in the hatchery finishes the half-made egg in place rather than
            // replacing it.
            Assert.Same(egg, Nest(0)._pEgg);
            Assert.Equal(Egg.eState.BROODING, egg._pState);
            Assert.True(Shown("BtnHatch"));
        }

        [Fact]
        public void Hatch_A34_N41_N43_AnEggCraftedFromDust_NurtureThenHatchForGems_TheNewNomballGoesToTheNursery()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            ControllerCurrency.GemsAdd(100, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong dust = ControllerCurrency._pDusts;
            Egg egg = CreateEggFromDust();
            Assert.Equal(Egg.eState.BROODING, egg._pState);
            // Unchanged because CreateEggFromDust adds the 250 it spends.
            Assert.Equal(dust, ControllerCurrency._pDusts);

            Run("click BtnNurture");
            // With precision 0, both values are rounded to whole numbers before comparing, so the
            // nurture timer must be 30 s to the nearest second.
            Assert.Equal(30f, egg._pNurtureTimerSeconds, 0);
            // The cost is read before the click, because it is what the hatch should charge.
            ulong gems = ControllerCurrency._pGems, cost = egg.GetHatchCost();
            Run("click BtnHatch");

            Assert.Equal(Egg.eState.HATCHED, egg._pState);
            Assert.Equal(gems - cost, ControllerCurrency._pGems);
            Assert.True(ControllerNomballs._pInstance.HasNomball(egg._pNomballID));
            // Six seconds pass before the hatched panel's button is checked.
            Run("wait 6");
            Assert.True(Shown("BtnSendToNursery"));
            Run("click BtnSendToNursery");
            Run("wait 1");
            // Sending the nomball to the nursery empties the nest, so it offers egg creation
            // again.
            Assert.Null(Nest(0)._pEgg);
            Assert.True(Shown("PanelCreateEgg"));
        }

        [Fact]
        public void CreateEgg_A34_ASecondPressWhileTheEggIsMadeCostsNoMoreDust()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            ControllerCurrency.DustsAdd(500, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            ulong dust = ControllerCurrency._pDusts;
            Run("wait 0.1");
            // Two clicks with no wait between them: the second comes while the first egg is still
            // being made and must not charge again, so dust falls by 250 only.
            Run("click BtnCreateEgg");
            Run("click BtnCreateEgg");
            Run("wait 1");
            Assert.Equal(Egg.eState.BROODING, Nest(0)._pEgg._pState);
            Assert.Equal(dust - 250, ControllerCurrency._pDusts);
        }

        [Fact]
        public void Hatch_A34_WithTooFewGems_OffersGemsAndTheEggKeepsBrooding()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            // Removes the whole balance, so the hatch cost cannot be met.
            ControllerCurrency.GemsRemove(ControllerCurrency._pGems, eEventReasonCurrencyHardSpend.UPGRADES);
            Egg egg = CreateEggFromDust();

            Run("click BtnHatch");

            Assert.Equal(Egg.eState.BROODING, egg._pState);
            Assert.Equal(0ul, ControllerCurrency._pGems);
            // Screens prints the screen on top, then a '>' before each popup.
            Assert.Equal("screen: ScreenHatchery > Screen_GemPurchasePopup", Screens);
        }

        [Fact]
        public void HatchFromAd_A34_NoAdToShow_ShowsNoAdvertAndTheEggKeepsBrooding()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            // No test ad network is made ready here, unlike the next test.
            Egg egg = CreateEggFromDust();

            Run("send ScreenHatchery OnBtnHatchFromAd");

            Assert.Equal(Egg.eState.BROODING, egg._pState);
            Assert.Equal("screen: ScreenHatchery > Screen_NoAdvert", Screens);
        }

        [Fact]
        public void HatchFromAd_A34_TheVideoHatchesTheEggOnlyOnceWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            Egg egg = CreateEggFromDust();
            // With the ad network ready, each send shows a video. End(false) closes it unwatched
            // and End(true) closes it watched, and VideosShown counts both.
            var ads = TestAdNetwork.Ready();

            Run("send ScreenHatchery OnBtnHatchFromAd");
            Run("wait 1");
            Assert.Equal(1, ads.VideosShown);
            ads.End(false);
            Run("wait 1");
            Assert.Equal(Egg.eState.BROODING, egg._pState);

            Run("send ScreenHatchery OnBtnHatchFromAd");
            // Ended straight after the send, with no frame in between, unlike the first round.
            ads.End(true);
            Run("wait 1");
            Assert.Equal(2, ads.VideosShown);
            Assert.Equal(Egg.eState.HATCHED, egg._pState);
            Assert.True(Shown("PanelHatched"));
        }

        [Fact]
        public void TimeAway_A34_TheHatchTimerRunsOnWithNurturedSecondsCountingTwice()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            Egg egg = CreateEggFromDust();
            Run("click BtnNurture");
            float hatch = egg._pHatchTimerSeconds;

            // Worked example: with 1000 s left before the restart, the timer must end up between
            // 905 and 910 s.
            Restart(TimeSpan.FromSeconds(60));

            // Read again from the nest, since the restarted game holds its own egg.
            egg = Nest(0)._pEgg;
            Assert.Equal(Egg.eState.BROODING, egg._pState);
            // 30 s nurtured count twice, the other 30 s once; the restart's own frames run a few seconds more.
            Assert.InRange(egg._pHatchTimerSeconds, hatch - (30f * 2f + 30f) - 5f, hatch - (30f * 2f + 30f));
            Assert.Equal(0f, egg._pNurtureTimerSeconds);
        }

        [Fact]
        public void HatchFinal_A34_AnEggReadyAfterTimeAwayHatchesForFree()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            Egg egg = CreateEggFromDust();
            ulong gems = ControllerCurrency._pGems;

            // Nine hours away must be more than the egg's hatch time, since the egg is expected to
            // be ready to hatch.
            Restart(TimeSpan.FromHours(9));
            // StartInGame ends on the merge game, so the hatchery has to be entered again.
            GoTo("HATCHERY", "ScreenHatchery");
            egg = Nest(0)._pEgg;
            Assert.Equal(Egg.eState.READY_TO_HATCH, egg._pState);
            Run("click BtnHatchFinal");

            Assert.Equal(Egg.eState.HATCHED, egg._pState);
            // Hatching a ready egg costs nothing, so gems stay as they were before the time away.
            Assert.Equal(gems, ControllerCurrency._pGems);
        }

        [Fact]
        public void Duplicate_A35_N44_AnOwnedNomballHatchesIntoAShard()
        {
            StartAt("HATCHERY", "ScreenHatchery");
            ControllerCurrency.GemsAdd(100, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            Egg egg = CreateEggFromDust();
            // Owning the egg's nomball before hatching makes the hatch a duplicate.
            ControllerNomballs._pInstance.AddNomball(egg._pNomballID);

            Run("click BtnHatch");
            Run("wait 6");

            // The duplicate adds one shard instead of a second nomball, and the panel offers
            // shards instead of a trip to the nursery.
            Assert.Equal(1, ControllerNomballs._pInstance.GetNomballInventroyInstance(egg._pNomballID)._shards);
            Assert.True(Shown("BtnCollectShards"));
            Assert.False(Shown("BtnSendToNursery"));
            Run("click BtnCollectShards");
            Run("wait 1");
            Assert.Null(Nest(0)._pEgg);
        }

        [Fact]
        public void NurseryTime_A14_BackInTheForestTheMinutesSpentInTheNurseryArePaidAtTheIdleRate()
        {
            // Seeds a merge-slot prefs entry before the game starts, so the start reads it.
            PlayerPrefs.SetString("MS0", (int)MergeSlot.eMergeSlotState.INPLAY + "~5~0~-1");
            GameFeaturePermissions.SetPermission(eFeature.NURSERY, true);
            StartInGame();
            Run("click NurseryButton");
            RunUntil(() => OnTop == "ScreenNursery", 10f);
            Run("wait 1");
            // Ten minutes in the nursery.
            var entered = typeof(ControllerEarningsPerSecond).GetField("_dateTimeEnterNursery", BindingFlags.Static | BindingFlags.NonPublic);
            entered.SetValue(null, ((DateTime)entered.GetValue(null)).AddMinutes(-10));
            double coins = ControllerCurrency._pCoins;

            Run("click BtnForest");
            RunUntil(() => OnTop == "ScreenInRoom", 10f);
            Run("wait 1");
            // The pay for ten minutes, computed by the same controller the game uses. The gain may
            // exceed it by 1% for the frames that run on the way back; for example, pay 1000
            // allows a gain of 1000 to 1010 coins.
            double pay = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(10, true);
            Assert.True(pay > 0);
            Assert.InRange(ControllerCurrency._pCoins - coins, pay, pay * 1.01);
        }

        [Fact]
        public void Nursery_A36_AHatchedNomballWalksInToItsSpotThenWanders()
        {
            StartInGame();
            // A new nomball not yet seen in the nursery, so entering the nursery walks it in.
            ControllerNomballs._pInstance.AddNomball(0);
            NomballInventory nomball = ControllerNomballs._pInstance.GetNomballInventroyInstance(0);

            GoTo("NURSERY", "ScreenNursery");
            // Checked straight after arrival, while the walk-in camera is on.
            Assert.Equal(eCameraMods.NURSERY_ARRIVE, ControllerCamera._pCurrentModType);
            RunUntil(() => nomball._seenInNursery, 20f);

            Assert.Equal(eCameraMods.NURSERY_AVERAGE_POS, ControllerCamera._pCurrentModType);
            Vector3 spot = Play.Commands.Find("Destination0").transform.position, arrived = nomball._actorNomball._pPosition;
            // On arrival the nomball stands within 0.5 units of the Destination0 spot.
            Assert.True((arrived - spot).magnitude < 0.5f);
            RunUntil(() => (nomball._actorNomball._pPosition - arrived).magnitude > 0.5f, 20f); // it may rest a while first
            // Quits before reading the prefs that hold the nomballs' saved data.
            Run("quit");
            Assert.Contains("\"se\":true", PlayerPrefs.GetString("cnb_d"));
        }

        [Fact]
        public void Nursery_A36_NomballsWalkingInShowNoLevelUpNotice()
        {
            StartInGame();
            ControllerNomballs._pInstance.AddNomball(0);
            // Two nomballs walk in, so the check covers the second one, who arrives after the
            // screen shows.
            ControllerNomballs._pInstance.AddNomball(2);

            GoTo("NURSERY", "ScreenNursery");
            RunUntil(() => ControllerNomballs._pInstance.GetNomballInventroyInstance(2)._actorNomball != null, 5f); // the second walks in after the screen shows

            Assert.DoesNotContain("UpgradeLevelText", Run("show ScreenNursery"));
        }

        [Fact]
        public void Evolve_A35_ABallOlderThanItsTimeAsBallEvolvesInTheParade()
        {
            StartInGame();
            ControllerNomballs._pInstance.AddNomball(1);
            NomballInventory nomball = ControllerNomballs._pInstance.GetNomballInventroyInstance(1);
            // Marked as already seen, so no walk-in comes before the evolution.
            nomball._seenInNursery = true;
            // Hatched two hours ago: an hour more than its time as a ball.
            nomball._dateTimeBirth = DateTime.Now.AddHours(-2);

            GoTo("NURSERY", "ScreenNursery");
            // The evolve camera must come within 5 s of arrival; the level then changes within 30
            // s.
            RunUntil(() => ControllerCamera._pCurrentModType == eCameraMods.NURSERY_EVOLVE, 5f);
            RunUntil(() => nomball._level == 1, 30f);

            Assert.Contains("UpgradeLevelText \"1\"", Run("show ScreenNursery"));
            RunUntil(() => ControllerCamera._pCurrentModType == eCameraMods.NURSERY_AVERAGE_POS, 10f);
            // The new level is in the saved nomball data.
            Assert.Contains("\"l\":1", PlayerPrefs.GetString("cnb_d"));
        }

        [Fact]
        public void EvolveForGems_A35_N44_TheShownGemPriceFinishesABallsTimeAndItEvolvesInTheParade()
        {
            StartInGame();
            ControllerNomballs._pInstance.AddNomball(1);
            NomballInventory nomball = ControllerNomballs._pInstance.GetNomballInventroyInstance(1);
            nomball._seenInNursery = true;
            // The test expects the price to fit within the 20 gems added to the balance.
            ControllerCurrency.GemsAdd(20, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            GoTo("NURSERY", "ScreenNursery");

            // Takes the digits shown after TxtFinishEvolutionCost. If the text is missing, the
            // group is empty and ulong.Parse throws, failing the test.
            ulong cost = ulong.Parse(System.Text.RegularExpressions.Regex.Match(Run("show BtnFinishEvolution"), "TxtFinishEvolutionCost \"(\\d+)\"").Groups[1].Value);
            Assert.True(cost > 0);
            Run("click BtnFinishEvolution");

            Assert.Equal(gems - cost, ControllerCurrency._pGems);
            RunUntil(() => nomball._level == 1, 30f);
            Assert.Contains("UpgradeLevelText \"1\"", Run("show ScreenNursery"));
        }

        [Fact]
        public void EvolveForGems_A35_WithTooFewGems_OffersGemsAndTheBallKeepsWaiting()
        {
            StartInGame();
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            // With no gems, pressing BtnFinishEvolution must open the gem shop instead of
            // finishing the ball's time.
            ControllerCurrency.GemsRemove(ControllerCurrency._pGems, eEventReasonCurrencyHardSpend.UPGRADES);
            ControllerNomballs._pInstance.AddNomball(1);
            NomballInventory nomball = ControllerNomballs._pInstance.GetNomballInventroyInstance(1);
            nomball._seenInNursery = true;
            GoTo("NURSERY", "ScreenNursery");

            Run("click BtnFinishEvolution");

            Assert.Equal("screen: ScreenNursery > Screen_GemPurchasePopup", Screens);
            Assert.False(nomball._pReadyForUpgrade);
        }

        [Fact]
        public void Hat_A38_N34_AnOwnedHatIsWornALockedOnePreviewsOnly_KeptAfterARestart()
        {
            StartInGame();
            GameFeaturePermissions.SetPermission(eFeature.CUSTOMISATION, true);
            // Only CAT is unlocked; CROWN stays locked for the preview check.
            OmNomController._pInstance.UnlockHat(Hat.eHatType.CAT);
            Run("wait 0.1");

            // A successful click is expected to print nothing.
            Assert.Equal("", Run("click MenuSlotCustomise"));
            Assert.Equal("screen: ScreenInRoom > Screen_Customise", Screens);
            // Slots are copies of one prefab and share a name, so the '#n' suffix picks the nth
            // one, as found by HatSlot.
            Assert.Equal("", Run("click \"CustomSlot(Clone)#" + HatSlot("HatCAT") + "\""));
            Assert.Equal(Hat.eHatType.CAT, OmNomController._pInstance.GetCurrentHat()._pType);
            // Clicking a locked hat previews it but leaves CAT as the worn hat, and shows the lock
            // icon.
            Assert.Equal("", Run("click \"CustomSlot(Clone)#" + HatSlot("HatCROWN") + "\""));
            Assert.Equal(Hat.eHatType.CAT, OmNomController._pInstance.GetCurrentHat()._pType);
            Assert.True(Shown("_lockIcon"));

            // This restart does not backdate the hatchery's last open time, unlike Restart.
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartInGame();
            Assert.Equal(Hat.eHatType.CAT, OmNomController._pInstance.GetCurrentHat()._pType);
        }

        /// <summary>Which of the customise screen's slots (copies of one prefab, so they share a name) shows that hat icon, counted from 1.</summary>
        static int HatSlot(string icon)
        {
            // Takes the first slot that has a child Image with that sprite name. If none matches,
            // slot is null and the next line throws.
            var slot = Array.Find(UnityEngine.Object.FindObjectsOfType<CustomSlot>(),
                s => Array.Exists(s.GetComponentsInChildren<UnityEngine.UI.Image>(), i => i.sprite != null && i.sprite.name == icon));
            // A Transform enumerates its children, so Cast gives the siblings in order. For
            // example, the third child has index 2 and gets number 3.
            return 1 + slot.transform.parent.Cast<Transform>().ToList().IndexOf(slot.transform);
        }

        [Fact]
        public void ThoughtBubble_N36_OmNomRemindsOfThePresentsAndATapOpensThem()
        {
            // Disposed at the end of the test. The base class's Dispose clears INTERNET_CHECK_URL.
            using var server = new TestServer();
            // The root path answers "ok", so the URL set below gets a reply.
            server.Files[""] = "ok";
            // Set before the start, so the game's internet check reaches the test server from the
            // first frame.
            Environment.SetEnvironmentVariable("INTERNET_CHECK_URL", server.Root + "/");
            StartInGame();

            // Up to a minute of game time may pass before Om Nom's bubble shows.
            RunUntil(() => ThoughtBubble._pIsShowing, 60f);
            Assert.True(Shown("ThoughtBubble/PRESENTS"));
            // Tapping the bubble hides it and opens the presents popup over the room screen.
            Run("send ThoughtBubble OnBtnInteract");

            Assert.False(ThoughtBubble._pIsShowing);
            Assert.Equal("screen: ScreenInRoom > Screen_FastGifts", Screens);
        }
    }
}
