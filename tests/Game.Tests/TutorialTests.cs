using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : GameTest
    {
        static MergeSlot[] Slots => MergeManager._pInstance._pMergeSlots.ToArray();

        static bool Showing<T>() where T : ScreenBase => Object.FindObjectOfType<T>()?._pIsShowing == true;

        static string Message => Run("show ScreenLayerFtue2");

        /// <summary>Quits and starts again, until the merge game's HUD shows (popups may stand over it).</summary>
        void Restart()
        {
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            Engine.RealTime = false;
            Start();
            RunUntil(() => ActiveScene == "Game" && Showing<ScreenInRoom>(), 20f);
            Engine.Run(2f);
            // What the creatures in play earned meanwhile: the first time its video is free.
            if (Showing<ScreenOfflineEarnings>()) { Run("send ScreenOfflineEarnings BtnAdvertOfflineEarnings"); Engine.Run(1f); Run("send ScreenOfflineEarnings BtnCollect"); Engine.Run(2f); }
        }

        /// <summary>
        /// Plays the board as a new player does, until a creature of that level index has been seen: opens the gifts,
        /// merges equal creatures, quick-buys when there is nothing to merge (short of coins the button opens the shop:
        /// it is closed and the field left to earn), and taps on through the new-creature popup.
        /// </summary>
        static void MergeUpTo(int index)
        {
            for (float t = 0; ControllerLevel._pHighestMonsterIndexSeen < index; t += 0.5f)
            {
                Assert.True(t < 300f, "no creature " + index + " after 300 s; screens " + Screens);
                if (Showing<ScreenNommieDiscovered>()) Run("send ScreenNommieDiscovered BtnTapToContinue");
                foreach (var gift in Slots.Where(s => s._state == MergeSlot.eMergeSlotState.GIFT)) Run("tap \"" + gift.name + "\"");
                var idle = Slots.Where(s => s._state == MergeSlot.eMergeSlotState.FULL).OrderByDescending(s => s._monsterIndex).FirstOrDefault();
                if (idle != null && Slots.Count(s => s._state == MergeSlot.eMergeSlotState.INPLAY) < 3) { Run("drag \"" + idle.name + "\" GameSlot"); }
                var pair = Slots.Where(s => s._pHasCreature).GroupBy(s => s._monsterIndex).FirstOrDefault(g => g.Count() > 1);
                if (pair != null) Run("drag \"" + pair.First().name + "\" \"" + pair.Last().name + "\"");
                else if (Run("click QuickBuyButton") == "" && Showing<ScreenShop>()) { Run("click ShopCloseButton"); Engine.Run(3f); }
                Engine.Run(0.5f);
            }
            Engine.Run(1f);
            Run("send ScreenNommieDiscovered BtnTapToContinue");
        }

        [Fact]
        public void Tutorial_A40_TheShopStepRunsAtCreatureLevel4_GrantsTheShop_AfterARestartTheNextStepRuns()
        {
            StartToGame();
            Engine.RealTime = false;
            Run("click ShopButton");
            Assert.Equal("screen: ScreenInRoom", Screens); // closed for a new player

            MergeUpTo(GameData._pInstance._nomLevelToUnlockShop - 1);
            Engine.Run(6f);
            Assert.Contains("The shop is open!", Message);
            Assert.Contains("Target", Message); // over the shop button its hook names
            Run("click ShopButton");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens);
            double coins = ControllerCurrency._pCoins;
            Run("click ShopSlot_0/_buyButton");
            Assert.True(ControllerCurrency._pCoins < coins); // bought (the step tops the coins up to one creature's price)
            Run("click ShopCloseButton");
            Engine.Run(1f);
            Assert.Contains("Buy Nommies in the shop", Message);
            Run("click MessageCloseButton");
            Engine.Run(1f);

            Restart();
            Engine.Run(6f);
            Assert.DoesNotContain("MessageText", Message); // the shop step is not played again
            Run("click ShopButton");
            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens); // its permission was kept
            Run("click ShopCloseButton");
            Engine.Run(1f);

            // The next step, the premium shop's, comes with creature level 6: it offers the welcome bundle, then points at the premium shop.
            MergeUpTo(GameData._pInstance._nomLevelToShowPremiumBasket - 1);
            Engine.Run(6f);
            Assert.Equal("screen: ScreenInRoom > Screen_BundleOffer", Screens);
            Run("send Screen_BundleOffer BtnClose");
            Engine.Run(1f);
            Assert.Contains("free present is waiting", Message);
        }

        [Fact]
        public void Tutorial_A40_TheHatcheryStepPointsAtEachButtonOnceItShows_TheNurseryStepWelcomesInTheNurseryAndGivesThePremiumShopBack()
        {
            foreach (var (key, done) in new[] { ("FMSH2", 7), ("FMSHP2", 5), ("FMDP2", 2), ("FMFC2", 6), ("FMC", 2), ("FMDAN", 2) })
                PlayerPrefs.SetInt(key, done);
            GameFeaturePermissions.SetPermission(eFeature.NURSERY, true); // the dust step's grant
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true); // the premium shop step's
            StartToGame();
            Engine.RealTime = false;
            Engine.Run(2f);
            Assert.Equal(ControllerFtue.eFtueStage.HATCHERY, ControllerFtue._pFtueStage);
            Assert.Contains("Hand", Message); // at the HUD's nursery button

            Run("click NurseryButton"); // during this step it leads to the hatchery
            RunUntil(() => ActiveScene == "EggHatchery" && Showing<ScreenHatchery>(), 10f);
            Engine.Run(2f);
            Run("click BtnHatch");
            Assert.Null(ControllerHatchery._pInstance.GetNest(0)._pEgg); // only the highlighted button goes through
            Run("click BtnCreateEgg");
            Engine.Run(1f);
            Assert.NotNull(ControllerHatchery._pInstance.GetNest(0)._pEgg);
            Assert.Contains("Hand", Message); // at the hatch button, on the panel that came after the fade
            Run("click BtnHatch");
            Engine.Run(6f);
            Assert.Contains("Hand", Message); // at the send button, on the panel that came after the hatch
            Run("click BtnSendToNursery");
            Engine.Run(1f);
            Run("click BtnNursery");
            RunUntil(() => ActiveScene == "Nursery" && Showing<ScreenNursery>(), 10f);

            // The nursery step's own way: its message once the newborn has walked in, then back to the forest.
            RunUntil(() => Message.Contains("Welcome to the nursery"), 30f);
            Run("click BtnForest"); // held until the message is closed
            Engine.Run(2f);
            Assert.Equal("Nursery", ActiveScene);
            Run("click MessageCloseButton");
            Engine.Run(1f);
            Assert.Contains("Hand", Message); // at the forest button
            Run("click BtnForest");
            RunUntil(() => ActiveScene == "Game" && Showing<ScreenInRoom>(), 10f);
            Engine.Run(1f);
            Assert.True(ControllerFtue.HasStageCompleted(ControllerFtue.eFtueStage.NURSERY));
            Assert.Contains("GemsPlusButton", Run("show GemsDisplay"));
        }

        [Fact]
        public void FtueWatchAds_A40_TheFirstVideoPressInARewardPopupIsFree()
        {
            StartToGame();
            Engine.RealTime = false;

            Run("click SpeedButton");
            Engine.Run(2f);
            Assert.Equal("screen: ScreenInRoom > Screen_SpeedMultiplierBuff > ScreenLayer_Darken", Screens); // the hand points at the video
            Run("send Screen_SpeedMultiplierBuff OnVideoAdPressed");
            Assert.InRange(SpeedBoostController._pSpeedBoostDuration, 290f, 300f); // the boost, with no ad
            Assert.DoesNotContain("Screen_NoAdvert", Screens);

            Restart();
            float boost = SpeedBoostController._pSpeedBoostDuration;
            Run("click SpeedButton");
            Engine.Run(2f);
            Assert.Equal("screen: ScreenInRoom > Screen_SpeedMultiplierBuff", Screens);
            Run("send Screen_SpeedMultiplierBuff OnVideoAdPressed");
            Assert.Equal("screen: ScreenInRoom > Screen_SpeedMultiplierBuff > Screen_NoAdvert", Screens); // now it needs an ad
            Assert.True(SpeedBoostController._pSpeedBoostDuration <= boost);
        }
    }
}
