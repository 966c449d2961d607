/*
 * Exercises the premium shop and its store purchases: gem packs, the level, welcome and super
 * bundles, the gold statue, daily offers, the membership, restore, free gems, and gold and dust
 * bought with gems. Most tests begin in StartWithPremiumShop, which marks the shop tutorials done,
 * grants the shop and bundle permissions and turns off real time. They then press buttons through
 * Run commands and step past the store's one-second answer with WaitForTheStore. A common pattern
 * buys once under the store's default cancel answer to show nothing is granted, then sets
 * NextPurchaseSucceeds and buys again to check the grant.
 */
using System;
using System.IO;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The premium shop and the store purchases. The store stand-in answers every purchase sheet as cancelled after a
    /// second, unless the test sets StoreStandIn.NextPurchaseSucceeds; it lives for the process, so each test resets it.
    /// </summary>
    public class ShopTests : GameTest
    {
        /// <summary>
        /// A player past the shop tutorials, as the premium shop's step leaves them: the premium shop and the bundle
        /// offers are open to them. Starts on a fresh store account (in that storefront) and runs game time fast.
        /// </summary>
        void StartWithPremiumShop(string storefront = "GB", bool sameStoreAccount = false, bool toABundleOffer = false)
        {
            // Reset clears the store account. A restart that models reinstalling passes
            // sameStoreAccount so earlier purchases stay with the account and can be restored.
            if (!sameStoreAccount) StoreStandIn.Reset();
            StoreStandIn.Storefront = storefront;
            PlayerPrefs.SetInt("FMSH2", 7);  // FtueModShop: DONE
            PlayerPrefs.SetInt("FMSHP2", 5); // FtueModShopPremium: DONE
            PlayerPrefs.SetInt("FMDP2", 2);  // FtueModDailyPresent: DONE
            // The permissions are set directly rather than by playing the tutorial steps.
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            GameFeaturePermissions.SetPermission(eFeature.SHOW_BUNDLE_OFFER, true);
            if (toABundleOffer)
            {
                // The offer opens over the HUD on its first frame.
                PlayerPrefs.SetInt("HAADS", 1);
                PlayerPrefs.SetInt("HFAG", 20);
                // StartToGame is not used on this path. The wait is for the bundle offer itself in
                // the Game scene, for up to 20 seconds.
                Start();
                RunUntil(() => ActiveScene == "Game" && Screen_BundleOffer._pInstance != null && Screen_BundleOffer._pInstance._pIsShowing, 20f);
            }
            else StartToGame();
            // Real time goes off only after start-up on both paths, so start-up runs as usual and
            // later Engine.Run calls step game time at once.
            Engine.RealTime = false;
        }

        /// <summary>The phone has a connection (the stand-in's machine has none).</summary>
        static void GoOnline() => InternetReachabilityVerifier.Instance.status = InternetReachabilityVerifier.Status.NetVerified;

        /// <summary>Runs past the store's purchase sheet, which answers after a second.</summary>
        static void WaitForTheStore() => Engine.Run(1.5f);

        /// <summary>
        /// Returns the second line of the show command's output, which callers match against the
        /// displayed text.
        /// </summary>
        static string Text(string name) => Run("show " + name).Split('\n')[1];

        /// <summary>The product as the store shows it in the account's storefront.</summary>
        static StoreProduct Store(string product) => StoreStandIn.GetProduct("com.example.mergegame." + product, StoreStandIn.Storefront);

        /// <summary>The struck-through "worth" price: the store price × (1 + the offer's value times).</summary>
        static string Worth(string product, int timesValue) => "\"" + (Store(product).Price * (1 + timesValue)).ToString("N2") + "\"";

        /// <summary>Buys a creature with the quick buy button, opens its crate and puts it on the field: gold per second above 0.</summary>
        static void DeployACreature()
        {
            Run("click QuickBuyButton");
            // Expects the quick buy to have left a merge slot in GIFT state, and First throws if
            // none is. Tapping the slot opens the crate, and the drag to GameSlot puts the
            // creature on the field.
            var slot = MergeManager._pInstance._pMergeSlots.First(m => m._state == MergeSlot.eMergeSlotState.GIFT);
            Run("tap \"" + slot.name + "\"");
            Engine.Run(1f);
            Run("drag \"" + slot.name + "\" GameSlot");
            Engine.Run(1f);
        }

        [Fact]
        public void PremiumShop_N13_A32_OpensFromTheGemPlusAndVipButtonsOnceTheTutorialOpensIt()
        {
            StoreStandIn.Reset();
            StartToGame();
            Engine.RealTime = false;

            // A new player: the gem "+" is hidden and the shop's buttons do nothing.
            Assert.Contains("no active object", Run("click GemsPlusButton"));
            // Sending the gem purchase message straight to the room screen also covers the
            // handler, not only the hidden button. The stack stays at the room.
            Run("send ScreenInRoom OnBtnGemPurchase");
            Assert.Equal("screen: ScreenInRoom", Screens);

            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true); // as the premium shop's tutorial step does
            // A tenth of a second lets the HUD react to the new permission before the button is
            // clicked.
            Engine.Run(0.1f);
            Run("click GemsPlusButton");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
            Assert.Contains("_gemAmountText \"1400\"", Run("show GemShopSlotLARGE"));
            // The expected price string is read from the store for the account's storefront rather
            // than written into the test.
            Assert.Contains("_costText \"" + Store("gems_large").PriceString + "\"", Run("show GemShopSlotLARGE"));
            Assert.Contains("SHOP_SCREEN_SHOWN", Log);

            Run("click PremiumShopCloseButton");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom", Screens);
            Run("click VipButton");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
        }

        [Fact]
        public void GemPack_A27_TheStoreCancelGrantsNothing_APaidPackAddsItsPaidGems()
        {
            StartWithPremiumShop();
            GoOnline();
            Run("click GemsPlusButton");
            ulong gems = ControllerCurrency._pGems;
            Assert.Contains("_bonusText \"+17%\"", Run("show GemShopSlotLARGE")); // 1400 gems for the 1200 of its base

            // The first attempt gets the store's default cancel. The spinner shows, leaves once
            // the store answers, and neither gems nor the ciapmp key are written.
            Run("send GemShopSlotLARGE BtnOnGemBundlePurchase");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop > Screen_PurchaseSpinner", Screens);
            WaitForTheStore();
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
            Assert.Equal(gems, ControllerCurrency._pGems);
            Assert.False(PlayerPrefs.HasKey("ciapmp"));

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send GemShopSlotLARGE BtnOnGemBundlePurchase");
            WaitForTheStore();
            // A paid purchase adds the 1400 gems, counts them in the tracked hard-currency-bought
            // parameter and writes the ciapmp key.
            Assert.Equal(gems + 1400, ControllerCurrency._pGems);
            Assert.Equal(1400, ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.HARD_CURRENCY_CURRENT_BOUGHT));
            Assert.True(PlayerPrefs.HasKey("ciapmp"));
        }

        [Fact]
        public void PurchasePopups_N18_OfflineShowsTheOfflinePopup_AStoreThatSellsNothingTheFailPopup()
        {
            StartWithPremiumShop(storefront: "XX"); // a storefront the store does not serve: no product is for sale
            Run("click GemsPlusButton");
            ulong gems = ControllerCurrency._pGems;

            // While offline, the request stops at the offline popup before reaching the store.
            Run("send GemShopSlotSMALL BtnOnGemBundlePurchase");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop > Screen_OfflinePopup", Screens);
            Run("send Screen_OfflinePopup CloseOfflinePanel_OnClick");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);

            GoOnline();
            // Once online, the request reaches a store with no product for storefront XX and goes
            // straight to the fail popup, with no spinner left on the stack.
            Run("send GemShopSlotSMALL BtnOnGemBundlePurchase");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop > Screen_PurchaseFailPopup", Screens);
            Run("send Screen_PurchaseFailPopup OnBtnClose");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
            // Neither failed path changes the gem total.
            Assert.Equal(gems, ControllerCurrency._pGems);
        }

        [Fact]
        public void LevelBundle_A28_N16_ReachingForestLevel10OffersIt_BuyingItGrantsItsRewardsAndEndsTheOffer()
        {
            PlayerPrefs.SetInt("ZN", 9);
            StartWithPremiumShop();
            GoOnline();
            // Starting from ZN 9, play runs for up to a minute until the offer shows. The test
            // then expects level 10 and a single queued LEVEL_10 bundle.
            RunUntil(() => Screen_BundleOffer._pInstance._pIsShowing, 60f);
            Assert.Equal(10, ControllerLevel._pLevelCurrent);
            Assert.Equal("LEVEL_10", ControllerBundles._pInstance._pQueuedLevelBundles.Single()._pName);
            // The timer reads 23h 59m because the 24-hour offer has only just started.
            Assert.Contains("23h 59m", Text("Screen_BundleOffer/LevelBundleSlot/_levelBundleTimer"));
            // With 4 value times, the struck-through price is five times the store price; a price
            // of 2.99 would show "14.95".
            Assert.Contains(Worth("bundle_level_10", 4), Text("Screen_BundleOffer/LevelBundleSlot/_levelBundlePrevCost"));
            ulong gems = ControllerCurrency._pGems;

            Run("send Screen_BundleOffer/LevelBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            // The cancelled purchase leaves the gems alone and the bundle still queued.
            Assert.Equal(gems, ControllerCurrency._pGems);
            Assert.Single(ControllerBundles._pInstance._pQueuedLevelBundles);

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send Screen_BundleOffer/LevelBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            // A paid purchase adds its 100 gems at once. The five further seconds let the queue
            // empty and the offer close, and HasPurchased then knows the product id.
            Assert.Equal(gems + 100, ControllerCurrency._pGems);
            Engine.Run(5f);
            Assert.Empty(ControllerBundles._pInstance._pQueuedLevelBundles);
            Assert.True(ControllerBundles.HasPurchased("com.example.mergegame.bundle_level_10"));
            Assert.False(Screen_BundleOffer._pInstance._pIsShowing);
        }

        [Fact]
        public void LevelBundle_IsDroppedOnceItsHoursHaveRunOut()
        {
            // Offered 25 hours ago (the level bundle runs 24 hours), and another one 2 hours ago.
            PlayerPrefs.SetString("SPLBS", "LEVEL_10|" + DateTime.Now.AddHours(-25) + "~LEVEL_20|" + DateTime.Now.AddHours(-2));
            StartWithPremiumShop();
            Engine.Run(0.5f);

            // Single also shows LEVEL_10 was removed, not kept next to LEVEL_20.
            Assert.Equal("LEVEL_20", ControllerBundles._pInstance._pQueuedLevelBundles.Single()._pName);
        }

        [Fact]
        public void WelcomeBundle_A28_ComesWithCreatureLevel5_BuyingItGrantsItsRewardsAndEndsTheOffers()
        {
            PlayerPrefs.SetInt("HM", 4); // the player has found creature level 5
            StartWithPremiumShop(toABundleOffer: true);
            GoOnline();
            // WELCOME_1 is the current welcome bundle by the time the offer shows.
            Assert.Equal("WELCOME_1", ControllerBundles._pInstance._pCurrentWelcomeBundle._pName);
            Engine.Run(0.5f); // the 48 hours start counting down on the next fixed frame
            // 1d 23h is the 48 hours less the half second already run.
            Assert.Contains("1d 23h", Text("Screen_BundleOffer/LevelBundleSlot/_levelBundleTimer"));
            ulong gems = ControllerCurrency._pGems;

            Run("send Screen_BundleOffer/LevelBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            // The cancelled welcome purchase grants nothing.
            Assert.Equal(gems, ControllerCurrency._pGems);

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send Screen_BundleOffer/LevelBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            // A paid welcome bundle adds 100 gems. Five seconds later the bundle is cleared and
            // the offer closed.
            Assert.Equal(gems + 100, ControllerCurrency._pGems);
            Engine.Run(5f);
            Assert.Null(ControllerBundles._pInstance._pCurrentWelcomeBundle);
            Assert.False(Screen_BundleOffer._pInstance._pIsShowing);
            Run("pause");
            // After the pause, PlayerPrefs hold the welcome bundle state under WBS as FINISHED.
            Assert.Equal((int)ControllerBundles.eWelcomeBundleState.FINISHED, PlayerPrefs.GetInt("WBS"));
        }

        [Fact]
        public void WelcomeBundle_ItsRowInThePremiumShop_ShowsItsRewardsAsTheOfferDoes()
        {
            PlayerPrefs.SetInt("HM", 4);
            StartWithPremiumShop(toABundleOffer: true);
            // The offer and the shop row must both show a RewardGEMS text of 100.
            Assert.Contains("RewardGEMS \"100\"", Run("show Screen_BundleOffer"));
            Run("send Screen_BundleOffer BtnClose");
            Engine.Run(1f);

            Run("click GemsPlusButton");
            Engine.Run(0.5f);
            // The "(Clone)" suffix is Unity's name for an instantiated copy. The half second gives
            // the row time to appear and fill.
            Assert.Contains("RewardGEMS \"100\"", Run("show WelcomeBundleSlot(Clone)"));
        }

        [Fact]
        public void WelcomeBundle_TheSecondFollowsOnceTheFirstRanOutAndItsDelayHasPassed()
        {
            // The first welcome bundle ran out; the 24 hours' wait for the second started 25 hours ago.
            PlayerPrefs.SetInt("WBS", (int)ControllerBundles.eWelcomeBundleState.WAITING_FOR_BUNDLE_2);
            // Stored with DateTime's default ToString. With the delay passed, start-up makes
            // WELCOME_2 current.
            PlayerPrefs.SetString("WBTS", DateTime.Now.AddHours(-25).ToString());
            StartWithPremiumShop(toABundleOffer: true);

            Assert.Equal("WELCOME_2", ControllerBundles._pInstance._pCurrentWelcomeBundle._pName);
        }

        [Fact]
        public void SuperBundle_A28_InThePremiumShop_BuyingItGrantsGemsAndNoAdsAndHidesIt()
        {
            StartWithPremiumShop();
            GoOnline();
            Run("click GemsPlusButton");
            // The super bundle row advertises a value of 50%.
            Assert.Contains("_levelBundleValue \"50%\"", Run("show SuperBundleSlot"));
            ulong gems = ControllerCurrency._pGems;

            Run("send SuperBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            Assert.Equal(gems, ControllerCurrency._pGems);
            // A cancelled super bundle leaves both the gems and the no-ads flag unchanged.
            Assert.False(GameData._pInstance._pNoAdsPurchased);

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send SuperBundleSlot BtnOnLevelBundlePurchase");
            WaitForTheStore();
            // A paid super bundle adds 500 gems, sets no-ads and writes 1 under ciapna. Three
            // seconds later its row is gone from the shop.
            Assert.Equal(gems + 500, ControllerCurrency._pGems);
            Assert.True(GameData._pInstance._pNoAdsPurchased);
            Assert.Equal(1, PlayerPrefs.GetInt("ciapna"));
            Engine.Run(3f);
            Assert.Contains("no active object", Run("show SuperBundleSlot"));
        }

        [Fact]
        public void GoldStatue_A29_BuyingItActivatesTheTotemAndHidesTheOffer()
        {
            StartWithPremiumShop();
            GoOnline();
            Run("click GemsPlusButton");
            // With 2 value times, the struck-through price is three times the store price.
            Assert.Contains(Worth("bundle_gold_statue_1", 2), Text("GoldStatueBundleSlot/_bundlePrevCostText"));

            Run("send GoldStatueBundleSlot BtnOnPurchasePressed");
            WaitForTheStore();
            // A cancelled statue purchase leaves the totem off. A paid one turns it on, and the
            // row hides three seconds later.
            Assert.False(ControllerTotem._pTotemActive);

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send GoldStatueBundleSlot BtnOnPurchasePressed");
            WaitForTheStore();
            Assert.True(ControllerTotem._pTotemActive);
            Engine.Run(3f);
            Assert.Contains("no active object", Run("show GoldStatueBundleSlot"));
        }

        [Fact]
        public void DailyOffer_A26_N14_TodaysHatOffer_BuyingItGivesItsGemsAndHatAndRemovesIt()
        {
            StartWithPremiumShop();
            Run("click GemsPlusButton");
            Engine.Run(0.1f);
            // The first daily offer on a fresh start is the cat ears. With 3 value times, its
            // struck-through price is four times the store price.
            Assert.Contains("\"Cat Ears Offer\"", Text("_dailyOfferTitle"));
            Assert.Contains(Worth("daily_offer_cat", 3), Text("_dailyOfferPrevCost"));
            ulong gems = ControllerCurrency._pGems;

            Run("send Screen_PremiumShop BtnOnDailyOfferPurchase");
            // Only the spinner's presence is checked, since the daily offer sits inside the shop
            // screen.
            Assert.Contains("Screen_PurchaseSpinner", Screens);
            WaitForTheStore();
            Assert.Equal(gems, ControllerCurrency._pGems);
            Assert.False(OmNomController._pInstance.IsHatUnlocked(Hat.eHatType.CAT));

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send Screen_PremiumShop BtnOnDailyOfferPurchase");
            WaitForTheStore();
            Assert.Equal(gems + 100, ControllerCurrency._pGems);
            Assert.True(OmNomController._pInstance.IsHatUnlocked(Hat.eHatType.CAT));
            // A paid daily offer clears the current offer, deletes the CDO_DOCO key and hides the
            // offer's panel.
            Assert.Null(ControllerDailyOffer._pInstance._pCurrentDailyOffer);
            Assert.False(PlayerPrefs.HasKey("CDO_DOCO"));
            Assert.Contains("no active object", Run("show DailyOffer"));
        }

        [Fact]
        public void DailyOffer_ANewDayBringsTheNextOffer()
        {
            StartWithPremiumShop();
            // CAT_HAT_OFFER is current on a fresh start.
            Assert.Equal("CAT_HAT_OFFER", ControllerDailyOffer._pInstance._pCurrentDailyOffer._pName);

            Run("pause");
            PlayerPrefs.SetString("CDO_TLS", DateTime.Now.AddDays(-1).ToString()); // the phone comes back the next day
            // On resume the game reads the earlier last-seen time, sees a new day and moves to the
            // next offer.
            Run("resume");

            Assert.Equal("CROWN_HAT_OFFER", ControllerDailyOffer._pInstance._pCurrentDailyOffer._pName);
        }

        [Fact]
        public void DailyOffer_ATurnSavedWhileTheListWasLongerWrapsRoundTheShorterList()
        {
            // CDO_OI is saved at 7, beyond the current list, and the turn wraps round to
            // FARMER_HAT_OFFER.
            PlayerPrefs.SetInt("CDO_OI", 7);
            StartWithPremiumShop();
            Assert.Equal("FARMER_HAT_OFFER", ControllerDailyOffer._pInstance._pCurrentDailyOffer._pName);
        }

        [Fact]
        public void Membership_A31_N15_SubscribingDoublesGoldPerSecondAndGivesTheDaysGemsOnce()
        {
            StartWithPremiumShop();
            // A deployed creature makes gold per second nonzero, so the doubling below can be
            // measured.
            DeployACreature();
            double goldPerSecond = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay;
            Run("click VipButton");
            // The subline pairs the three-day trial with the weekly price from the store.
            Assert.Contains("3 days free, then " + Store("membership_weekly").PriceString, Text("_membershipSublineText"));
            ulong gems = ControllerCurrency._pGems;

            Run("send Screen_PremiumShop BtnOnMembershipPurchase");
            WaitForTheStore();
            Assert.False(ControllerSubscription._pInstance._pIsPurchased);

            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send Screen_PremiumShop BtnOnMembershipPurchase");
            WaitForTheStore();
            Assert.True(ControllerSubscription._pInstance._pIsPurchased);
            Run("click PremiumShopCloseButton");
            // Closing the shop and running two seconds grants the day's 20 gems and doubles gold
            // per second. Two more seconds add nothing, so the grant is given once.
            Engine.Run(2f);
            Assert.Equal(gems + 20, ControllerCurrency._pGems);
            Assert.Equal(goldPerSecond * 2, ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay);
            Engine.Run(2f);
            Assert.Equal(gems + 20, ControllerCurrency._pGems);

            // Started again the same day: the day's gems were given.
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            Engine.RealTime = false;
            // Real time goes off before Start here, so the whole restart runs on stepped time.
            Start();
            RunUntil(() => ActiveScene == "Game" && ScreenInRoom._pInstance != null && ScreenInRoom._pInstance._pIsShowing, 20f); // under the offline earnings
            // Two seconds give the daily grant its chance; the total must stay at the earlier 20
            // extra gems.
            Engine.Run(2f);
            Assert.True(ControllerSubscription._pInstance._pIsPurchased);
            Assert.Equal(gems + 20, ControllerCurrency._pGems);
        }

        [Fact]
        public void RestorePurchases_A30_N17_AReinstallOnTheSameStoreAccountGetsTheStatueBack()
        {
            StartWithPremiumShop();
            GoOnline();
            Run("click GemsPlusButton");
            StoreStandIn.NextPurchaseSucceeds = true;
            Run("send GoldStatueBundleSlot BtnOnPurchasePressed");
            WaitForTheStore();
            Assert.True(ControllerTotem._pTotemActive);

            // The game deleted and installed again on the same store account.
            Run("quit");
            // Deleting the save folder clears the game's local save before the restart.
            // sameStoreAccount skips the account's reset, so the store still holds the statue
            // purchase.
            Directory.Delete(SaveFolder, true);
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartWithPremiumShop(sameStoreAccount: true);

            // The totem is active again and the statue row stays hidden.
            Assert.True(ControllerTotem._pTotemActive);
            Run("click GemsPlusButton");
            Assert.Contains("no active object", Run("show GoldStatueBundleSlot"));
            Run("click PremiumShopCloseButton");
            Engine.Run(1f);

            // The settings' restore button only opens its screen: the store restored the account at start-up.
            string log = Log;
            // The log length is taken before the buttons, so only lines logged after them are
            // searched for a RestorePurchases call.
            Run("send ScreenInRoom OnBtnSettingsPressed");
            Run("send Screen_Settings BtnOnRestorePurchases");
            Assert.Equal("screen: ScreenInRoom > Screen_Settings > Screen_RestorePurchases", Screens);
            Run("send Screen_RestorePurchases OnCloseBtn");
            Engine.Run(1f);
            Assert.Equal("screen: ScreenInRoom > Screen_Settings", Screens);
            Assert.DoesNotContain("RestorePurchases: ", Log.Substring(log.Length));
        }

        [Fact]
        public void FreeGems_A25_ClaimedOnceThenLockedForItsHours()
        {
            StartWithPremiumShop();
            Run("click GemsPlusButton");
            ulong gems = ControllerCurrency._pGems;

            // Two sends in a row claim once: the second falls in the locked period. Gems rise by
            // 5, and the 8-hour lock shows 7h 59m.
            Run("send FreeGemSlot BtnOnFreeBundlePurchase");
            Run("send FreeGemSlot BtnOnFreeBundlePurchase");
            Engine.Run(0.5f);
            Assert.Equal(gems + 5, ControllerCurrency._pGems);
            Assert.Contains("7h 59m", Text("FreeGemSlot/_timerText"));
            Assert.Equal(1, PlayerPrefs.GetInt("CGBSKSGB"));

            Run("pause");
            PlayerPrefs.SetString("CGBSKTS", DateTime.Now.AddHours(-8).AddMinutes(-1).ToString()); // back 8 hours later
            Run("resume");
            Engine.Run(0.5f);
            // Eight hours and a minute back ends the lock, so one more claim adds another 5.
            Run("send FreeGemSlot BtnOnFreeBundlePurchase");
            Assert.Equal(gems + 10, ControllerCurrency._pGems);
        }

        [Fact]
        public void InstantGold_A15_GemsBuyHoursOfTheCurrentEarnings_NotWithoutTheGems()
        {
            StartWithPremiumShop();
            DeployACreature();
            double goldPerSecond = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay;
            Run("click GemsPlusButton");
            double coins = ControllerCurrency._pCoins;

            Run("send GoldShopSlotSMALL BtnOnGoldBundlePurchase"); // 15 gems, a new player has 3
            Assert.Equal(coins, ControllerCurrency._pCoins);

            ControllerCurrency.GemsAdd(20, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            Run("send GoldShopSlotSMALL BtnOnGoldBundlePurchase");
            Assert.Equal(gems - 15, ControllerCurrency._pGems);
            // The small gold pack buys an hour of current earnings, gold per second times 3600,
            // compared to three decimals. At 2 gold a second that is 7200 coins.
            Assert.Equal(coins + goldPerSecond * 3600, ControllerCurrency._pCoins, 3);
        }

        [Fact]
        public void DustPack_N16_GemsBuyDust_NotWithoutTheGems()
        {
            StartWithPremiumShop();
            Run("click GemsPlusButton");
            ulong dust = ControllerCurrency._pDusts;

            Run("send DustShopSlot1000 BtnOnDustBundlePurchase"); // 20 gems, a new player has 3
            Assert.Equal(dust, ControllerCurrency._pDusts);

            ControllerCurrency.GemsAdd(20, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            Run("send DustShopSlot1000 BtnOnDustBundlePurchase");
            // A paid dust pack takes 20 gems and adds 1000 dust; without enough gems the total
            // stays unchanged.
            Assert.Equal(gems - 20, ControllerCurrency._pGems);
            Assert.Equal(dust + 1000, ControllerCurrency._pDusts);
        }
    }
}
