/*
 * Tests for the merge board: buying, dropping and opening gifts, merging, moving creatures to the
 * field, the trash can, locked and membership slots, the creature shop, idle gold and the debug
 * reset. Each test presets saved prefs, such as board slots and the highest creature seen, then
 * starts through StartFast and drives the board with click, tap and drag commands. Results are
 * checked both on the live MergeManager slots and in the strings the board saves back to
 * PlayerPrefs. StartFast turns off real time, so the Engine.Run and Engine.Step calls after it set
 * how far timers and drops get.
 */
using System;
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;
using State = MergeSlot.eMergeSlotState;

namespace Game.Tests
{
    /// <summary>The merge board, its slots and the creature shop, driven as the player does (slots are "MergeSlot 1".."MergeSlot 15").</summary>
    public class MergeBoardTests : GameTest
    {
        /// <summary>
        /// The board and its slots are read through the live manager, so these helpers only work
        /// after a start.
        /// </summary>
        static MergeManager Board => MergeManager._pInstance;
        static MergeSlot Slot(int index) => Board._pMergeSlots[index];
        /// <summary>
        /// Counts only slots currently holding an unopened gift, whatever their type.
        /// </summary>
        static MergeSlot[] Gifts => Board._pMergeSlots.Where(s => s._state == State.GIFT).ToArray();

        /// <summary>A board slot as MergeManager saves it (MS&lt;i&gt; = state~level~cost~premium index), read at the start.</summary>
        static void Preset(int index, State state, int level) => PlayerPrefs.SetString("MS" + index, (int)state + "~" + level + "~0~-1");

        /// <summary>Presses a registered debug button through the start's command, as the debug overlay does.</summary>
        static void PressDebugButton(string menu, string button) => Assert.Equal("", Run("debug \"" + menu + "\" \"" + button + "\""));

        /// <summary>
        /// These four permissions let the shop open, show its creature tab, buy and close, which
        /// the shop tests need before starting.
        /// </summary>
        static void GrantShop()
        {
            foreach (var feature in new[] { eFeature.SHOP_OPEN, eFeature.SHOP_NOM_TAB, eFeature.SHOP_PURCHASE, eFeature.SHOP_CLOSE })
                GameFeaturePermissions.SetPermission(feature, true);
        }

        void StartFast()
        {
            StartToGame();
            // Real time is turned off only after the start has finished, so the start runs as
            // usual and later waits are not tied to the wall clock.
            Engine.RealTime = false;
        }

        [Fact]
        public void QuickBuy_A1_N6_DropsAPurchasedGiftForItsPrice_AndTheNextCostsMore()
        {
            StartFast();
            // The cost is read before the buy, since buying raises the next price.
            double coins = ControllerCurrency._pCoins, cost = Board.GetPurchaseCost(0);

            Run("click QuickBuyButton");

            // Exactly one gift must drop from one quick buy.
            var gift = Assert.Single(Gifts);
            Assert.Equal(MergeSlot.eGiftType.PURCHASED, gift._pGiftType);
            Assert.Equal(ControllerLevel._pMonsterLevelGiftPurchase, gift._monsterIndex);
            Assert.Equal(coins - cost, ControllerCurrency._pCoins, 6);
            Assert.Equal("0!1~", PlayerPrefs.GetString("MCT"));
            Assert.Equal("1~0~0~-1", PlayerPrefs.GetString("MS" + Board.GetSlotIndex(gift)));
            // Worked example: if the first price were 100 and the increase 1.1, the next quick buy
            // would cost 110, within six decimal places.
            Assert.Equal(cost * GameData._pInstance._purchaseCostIncrease, Board.GetPurchaseCost(0), 6);
        }

        [Fact]
        public void QuickBuy_WithTooFewCoins_TakesThePlayerToTheShopAndBuysNothing()
        {
            GrantShop();
            StartFast();
            // Buys until the coins fall below the current price; each step lets the bought gift
            // land before the price is checked again.
            while (ControllerCurrency._pCoins >= Board.GetPurchaseCost(0))
            {
                Run("click QuickBuyButton");
                Engine.Step();
            }
            double coins = ControllerCurrency._pCoins;
            int gifts = Gifts.Length;
            // A second of play lets the last drop settle, so the counts taken above stay valid for
            // the refused buy.
            Engine.Run(1f);

            Run("click QuickBuyButton");

            // With too few coins the quick buy opens the shop over the HUD instead of dropping a
            // gift.
            Assert.Equal("screen: ScreenInRoom > ScreenShop", Screens);
            Assert.Equal(coins, ControllerCurrency._pCoins);
            Assert.Equal(gifts, Gifts.Length);
        }

        [Fact]
        public void TimedGifts_A2_AFreeGiftDropsWhenTheWaitIsOver_OnlyWhileTheBoardIsOnTop()
        {
            StartFast();
            Run("click SettingsButton");
            // Waiting past the longest gift wait with settings on top still drops nothing, because
            // timed gifts only drop while the board is on top.
            Engine.Run(GameData._pInstance._giftWaitTimeMax + 1f);
            Assert.Empty(Gifts);

            Run("send Screen_Settings BtnOnClose");
            Engine.Run(1f);

            // The wait is already over when settings close, so the free gift drops within a
            // second.
            var gift = Assert.Single(Gifts);
            Assert.Equal(MergeSlot.eGiftType.FREE, gift._pGiftType);
            Assert.Equal(ControllerLevel._pMonsterLevelGiftRegular, gift._monsterIndex);
        }

        [Fact]
        public void OfflineGifts_A2_TimeAwayFillsTheFreeSlotsLeftByTheBankedGifts()
        {
            // Slots 0 to 7 are preset full; by the comment below, two empty slots remain.
            for (int i = 0; i < 8; i++) Preset(i, State.FULL, 0);
            // One banked gift of the purchased type, at creature level 2, is saved for the start
            // to place.
            PlayerPrefs.SetString("MM_BG", (int)MergeSlot.eGiftType.PURCHASED + "|2|0|0");
            // The last save time is set an hour back so the start counts an hour away.
            PlayerPrefs.SetString("MM_LS", DateTime.Now.AddHours(-1).ToString());

            StartFast();
            Engine.Run(1f);

            // Two empty slots: the banked gift takes one, the hour away fills only the other.
            Assert.Equal(new[] { (MergeSlot.eGiftType.FREE, ControllerLevel._pMonsterLevelGiftRegular), (MergeSlot.eGiftType.PURCHASED, 2) },
                Gifts.Select(g => (g._pGiftType, g._monsterIndex)).OrderBy(g => g._pGiftType));
            // Placing the banked gift empties the bank and removes its saved key.
            Assert.Equal(0, Board._pTotalBankedGifts);
            Assert.False(PlayerPrefs.HasKey("MM_BG"));
        }

        [Fact]
        public void AdGift_A3_ARedGiftAboveTheBestLevelDrops_ATapOpensItIntoTheAdPresent()
        {
            PlayerPrefs.SetInt("HM", 6); // no player level opens the red gift: that feature is off in the shipped data
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            StartFast();

            // The debug button drops the red ad gift directly, as no player level opens it here.
            PressDebugButton("TIMED CHEST", "DROP RED GIFT");
            Engine.Step();
            var gift = Assert.Single(Gifts);
            Assert.Equal(MergeSlot.eGiftType.AD, gift._pGiftType);
            // Worked example: with the best creature at 6 and an offset of 2, the red gift holds
            // level 8, unless the regular gift level is higher.
            Assert.Equal(Math.Max(6 + GameData._pInstance._storeLevelFromHighestDiscoveredForGiftAd, ControllerLevel._pMonsterLevelGiftRegular), gift._monsterIndex);

            // Tapping the red gift opens the choice screen and empties its slot at once.
            Run("tap \"" + gift.name + "\"");

            Assert.Equal("screen: ScreenInRoom > Screen_NommieChoice", Screens);
            Assert.Equal(State.EMPTY, gift._state);
        }

        [Fact]
        public void FastGifts_A4_N21_TheFirstOnesAreATutorialGift_TheGiftTimerThenRunsFaster()
        {
            StartFast();
            // Gems are recorded to show that the first fast-gift activation, the tutorial's, costs
            // nothing.
            ulong gems = ControllerCurrency._pGems;

            Run("click FastGiftsButton");
            Engine.Run(2f);
            Run("send Screen_FastGifts ActivateDoubleRewardTimer");
            // The gift counter is read only after activating, so the next two seconds measure the
            // faster rate alone.
            float counter = Board._giftCounter;
            Engine.Run(2f);

            Assert.True(Board._rewardDoubleAds);
            Assert.Equal(gems, ControllerCurrency._pGems);
            float faster = 2f * GameData._pInstance._pAdGiftBarMultiplier;
            // Worked example: with a multiplier of 3, two seconds move the counter by 6, give or
            // take 0.1.
            Assert.InRange(Board._giftCounter - counter, faster - 0.1f, faster + 0.1f);
        }

        [Fact]
        public void FastGifts_A4_N21_TheVideo_SpeedsTheGiftsOnlyOnceWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            PlayerPrefs.SetInt("FWA_FAST_GIFTS", 1); // the tutorial's free gift used before
            StartFast();
            // Readies the test ad network so a video actually starts and the test decides when and
            // how it ends.
            var ads = TestAdNetwork.Ready();
            Run("click FastGiftsButton");
            Engine.Run(2f);

            Run("send Screen_FastGifts ActivateDoubleRewardTimer");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            // The boost is not on while the video is still playing.
            Assert.False(Board._rewardDoubleAds);
            // Ending without a reward stands for a video closed before the end, which must leave
            // the boost off.
            ads.End(false);
            Engine.Run(1f);
            Assert.False(Board._rewardDoubleAds);

            // The second try is ended with a reward right after the press, and only then is the
            // boost on.
            Run("send Screen_FastGifts ActivateDoubleRewardTimer");
            ads.End(true);
            Engine.Run(1f);
            Assert.Equal(2, ads.VideosShown);
            Assert.True(Board._rewardDoubleAds);
        }

        [Fact]
        public void DragToField_A5_TheCreatureWalksOnTheField_ATapCallsItBack()
        {
            Preset(0, State.FULL, 3);
            StartFast();

            // Dragging onto the field puts the creature in play; its slot stays reserved and is
            // saved with state value 2 and its level.
            Run("drag \"MergeSlot 1\" GameSlot");

            Assert.Equal(State.INPLAY, Slot(0)._state);
            Assert.Equal("2~3~0~-1", PlayerPrefs.GetString("MS0"));
            // The walking creature carries the slot's level, 3.
            Assert.Equal(3, Slot(0)._pGameMonster.GetComponent<ActorDataMonster>()._pLevel);

            Run("tap \"MergeSlot 1\"");
            // One step after the tap the creature is back in its slot as a full creature and the
            // field object is gone.
            Engine.Step();
            Assert.Equal(State.FULL, Slot(0)._state);
            Assert.Null(Slot(0)._pGameMonster);
        }

        [Fact]
        public void Merge_A6_TwoEqualCreaturesMakeTheNextLevel_ANewLevelIsDiscovered()
        {
            Preset(0, State.FULL, 0);
            Preset(1, State.FULL, 0);
            StartFast();

            // Two level-0 creatures merge into the target slot; the source is emptied to -1.
            Run("drag \"MergeSlot 1\" \"MergeSlot 2\"");

            Assert.Equal((State.EMPTY, -1), (Slot(0)._state, Slot(0)._monsterIndex));
            Assert.Equal((State.FULL, 1), (Slot(1)._state, Slot(1)._monsterIndex));
            Assert.Equal("1~1~0~-1", PlayerPrefs.GetString("MS1"));
            Assert.Equal("1!1~", PlayerPrefs.GetString("MMG"));
            // The highest creature seen rises to 1, which is why the discovery popup shows.
            Assert.Equal(1, PlayerPrefs.GetInt("HM"));
            Assert.Equal("screen: ScreenInRoom > ScreenNommieDiscovered", Screens);
        }

        [Fact]
        public void Merge_UnequalLevels_SwapPlaces()
        {
            Preset(0, State.FULL, 0);
            Preset(1, State.FULL, 3);
            StartFast();

            // Unequal levels do not merge: the two creatures swap slots and both saved entries
            // change.
            Run("drag \"MergeSlot 1\" \"MergeSlot 2\"");

            Assert.Equal((3, 0), (Slot(0)._monsterIndex, Slot(1)._monsterIndex));
            Assert.Equal(("1~3~0~-1", "1~0~0~-1"), (PlayerPrefs.GetString("MS0"), PlayerPrefs.GetString("MS1")));
            // No merge is recorded, as the merge record stays empty.
            Assert.Equal("", PlayerPrefs.GetString("MMG"));
        }

        [Fact]
        public void Merge_AtTheMaximumLevel_IsRefused()
        {
            // 29 is checked against the board's own maximum below, so the test fails first there
            // if the maximum changes.
            const int max = 29;
            Preset(0, State.FULL, max);
            Preset(1, State.FULL, max);
            StartFast();
            Assert.Equal(max, Board.MaxMonsterLevel());

            Run("drag \"MergeSlot 1\" \"MergeSlot 2\"");

            // Both creatures stay where they were, at the maximum level.
            Assert.Equal((State.FULL, max, State.FULL, max), (Slot(0)._state, Slot(0)._monsterIndex, Slot(1)._state, Slot(1)._monsterIndex));
            Assert.Equal("", PlayerPrefs.GetString("MMG"));
        }

        [Fact]
        public void TrashCan_N7_ACreatureDraggedOntoItIsDeleted()
        {
            Preset(0, State.FULL, 2);
            StartFast();

            Run("drag \"MergeSlot 1\" TrashCanSlot");

            Assert.Equal((State.EMPTY, -1), (Slot(0)._state, Slot(0)._monsterIndex));
            // The trash can leaves the slot saved empty, as after a merge.
            Assert.Equal("0~-1~0~-1", PlayerPrefs.GetString("MS0"));
            Assert.Contains("GAME_NOMMIE_DELETED {level=1,nommie_id=" + GameData._pInstance.GetMonsterDisplayName(2) + "}", Log);
        }

        [Fact]
        public void PremiumSlots_A8_AreBoughtWithGemsInOrder_TooFewGemsOpenThePremiumShop()
        {
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            StartFast();
            // Thirty gems are added so the first locked slot can be afforded.
            ControllerCurrency.GemsAdd(30, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;

            // The twelfth slot cannot be bought before the eleventh, so this tap leaves it locked.
            Run("tap \"MergeSlot 12\"");
            Assert.Equal(State.LOCKED, Slot(11)._state);
            Run("tap \"MergeSlot 11\"");
            Assert.Equal(State.EMPTY, Slot(10)._state);
            Assert.Equal(gems - (ulong)GameData._pInstance._pLockedSlot1, ControllerCurrency._pGems);
            // The count of bought slots is saved as 1 after the first purchase.
            Assert.Equal(1, PlayerPrefs.GetInt("SL"));

            // What is left after the first slot is too little for the next one, so the tap opens
            // the premium shop and the slot stays locked.
            Run("tap \"MergeSlot 12\"");
            Assert.Equal(State.LOCKED, Slot(11)._state);
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
        }

        [Fact]
        public void MembershipSlots_A8_TheLastTwoSlotsOpenForMembers()
        {
            // A creature is saved in the last slot to show what happens to it when that slot is a
            // members' slot.
            Preset(14, State.FULL, 2);
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true);
            StartFast();
            // Half a second lets the start lock the members' slots and hand the creature back as a
            // gift.
            Engine.Run(0.5f);
            // Without the membership the last two slots are the members', their creature given back as a gift.
            Assert.Equal((State.SUBSCRIPTION, State.SUBSCRIPTION), (Slot(13)._state, Slot(14)._state));
            Assert.Equal(2, Assert.Single(Gifts)._monsterIndex);

            Run("tap \"MergeSlot 15\"");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
            try
            {
                // The next store purchase is set to succeed, and the finally block resets the
                // store even if an assert fails, so later tests see the default store.
                StoreStandIn.NextPurchaseSucceeds = true;
                Run("send Screen_PremiumShop BtnOnMembershipPurchase");
                // The purchase answers after a delay, so the test waits that delay plus a second
                // before checking the slots.
                Engine.Run(StoreStandIn.AnswerDelaySeconds + 1f);

                Assert.Equal((State.EMPTY, State.EMPTY), (Slot(13)._state, Slot(14)._state));
                // The last slot is saved empty, with its last field now set.
                Assert.Equal("0~-1~0~4", PlayerPrefs.GetString("MS14"));
            }
            finally { StoreStandIn.Reset(); }
        }

        [Fact]
        public void PlayerLevelSlots_A8_WithTheFeatureOn_TheBoardGrowsOnLevelUp()
        {
            // The test server serves the remote config files; the environment variable points the
            // game at its root, and the using disposes the server when the test ends.
            using var server = new TestServer();
            server.Files["streams.json"] = "{\"Streams\":[{\"StreamID\":\"LIVE\"}]}";
            server.Files["versions.json"] = "{\"Versions\":[{\"VersionID\":0,\"VersionName\":\"Zero\",\"AndroidMinVersion\":0}]}";
            server.Files["segments.json"] = "{\"Segments\":[{\"SegmentID\":\"DEFAULT\",\"Chance\":1}]}";
            // The balancing file turns on the player level feature, which gives the board slots by
            // player level.
            server.Files["balancing.json"] = "{\"APIVersion\":1,\"ConfigMajorVersion\":1,\"ConfigMinorVersion\":1," +
                "\"Game Params\":[{\"Name of Element\":\"Use Player Level Feature\",\"Current Value\":true}]}";
            server.Files["localisation.txt"] = "{}";
            Environment.SetEnvironmentVariable("REMOTE_FILES_SERVER_ROOT", server.Root);
            PlayerPrefs.SetInt("PLALVL", 1);
            StartFast();
            int slots = ControllerPlayerLevel._pInstance._pTotalMergeSlotCount;
            // At the start the board has as many slots as the player level grants.
            Assert.Equal(slots, Board._pMergeSlotCount);

            PressDebugButton("PLAYER LEVEL", "+10 XP");
            PressDebugButton("PLAYER LEVEL", "+10 XP");
            // Waits up to five seconds of game time for the level-up popup, rather than a fixed
            // time.
            RunUntil(() => ScreenFacade.Instance.IsScreenOnTop(Screen_LevelUp._pInstance), 5f);

            Assert.Equal(2, ControllerPlayerLevel._pInstance._pPlayerLevelNumber);
            Assert.Equal(slots + 1, Board._pMergeSlotCount);
            // Slot indexes start at 0, so the new slot's index equals the old count, and it is
            // saved empty.
            Assert.Equal("0~-1~0~-1", PlayerPrefs.GetString("MS" + slots));
        }

        [Fact]
        public void Shop_A9_N10_BuysADiscoveredCreatureWithCoins_ItDropsWhenTheShopCloses()
        {
            GrantShop();
            // With the best creature at 2, the third shop row is listed but its buy button is not
            // interactable.
            PlayerPrefs.SetInt("HM", 2);
            StartFast();
            double coins = ControllerCurrency._pCoins, cost = Board.GetPurchaseCost(1);
            Run("click ShopButton");
            Engine.Run(1f);
            Assert.Contains("_buyButton [button, not interactable]", Run("show ShopSlot_2"));

            Run("send ShopSlot_1 BtnOnPurchase");
            // The purchase is paid at once but drops nothing while the shop is open.
            Engine.Step();
            Assert.Equal(coins - cost, ControllerCurrency._pCoins, 6);
            Assert.Empty(Gifts);
            Assert.Equal(1, PlayerPrefs.GetInt("MSPC"));

            // Closing the shop is what drops the bought creature onto the board.
            Run("click ShopCloseButton");
            Engine.Run(1f);
            var gift = Assert.Single(Gifts);
            Assert.Equal((MergeSlot.eGiftType.PURCHASED, 1), (gift._pGiftType, gift._monsterIndex));
        }

        [Fact]
        public void FreeUpgrade_A9_N12_TheFifthCoinPurchaseOffersABetterCreatureForTheSamePrice()
        {
            GrantShop();
            PlayerPrefs.SetInt("HM", 4);
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            // With four buys already counted, this purchase is the fifth, which brings the offer;
            // the count is then saved back as 0.
            PlayerPrefs.SetInt("CP", 4); // four coin purchases since the last offer
            StartFast();
            Assert.Equal(5, GameData._pInstance._pFreeUpgradePurchaseAmount);
            Run("click ShopButton");
            Engine.Run(1f);

            Run("send ShopSlot_0 BtnOnPurchase");
            Assert.Equal("screen: ScreenInRoom > ScreenShop > Screen_FreeUpgrade", Screens);
            Assert.Equal(0, PlayerPrefs.GetInt("CP"));
            Engine.Run(2f);
            // Coins and price are read after the offer has shown and before the video press, which
            // is where the purchase is paid.
            double coins = ControllerCurrency._pCoins, cost = Board.GetPurchaseCost(0);
            // The first offer's video is the ads tutorial's gift: no video needed.
            Run("send Screen_FreeUpgrade BtnOnVideo");
            Assert.Equal(coins - cost, ControllerCurrency._pCoins, 6);

            Run("send Screen_FreeUpgrade OnCollectPressed");
            Engine.Run(2f);
            Run("click ShopCloseButton");
            Engine.Run(1f);
            // Worked example: with the best creature at 4, the dropped creature is level 4 - 3 =
            // 1.
            Assert.Equal(4 - 3, Assert.Single(Gifts)._monsterIndex);
        }

        [Fact]
        public void FreeUpgrade_A9_N12_TheVideo_UpgradesOnlyOnceWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            GrantShop();
            PlayerPrefs.SetInt("HM", 4);
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            PlayerPrefs.SetInt("CP", 4); // four coin purchases since the last offer
            PlayerPrefs.SetInt("FWA_UPGRADE_NOMMIE", 1); // the ads tutorial's free video used before
            StartFast();
            var ads = TestAdNetwork.Ready();
            Run("click ShopButton");
            Engine.Run(1f);
            Run("send ShopSlot_0 BtnOnPurchase");
            Engine.Run(2f);

            Run("send Screen_FreeUpgrade BtnOnVideo");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            // A closed video keeps the collect button hidden, so nothing can be collected yet.
            ads.End(false);
            Engine.Run(1f);
            Assert.DoesNotContain("_gameObjectCollectButton", Run("show Screen_FreeUpgrade"));

            Run("send Screen_FreeUpgrade BtnOnVideo");
            // Coins are read between the press and the reward, since the price is only taken once
            // the video ends with a reward.
            double coins = ControllerCurrency._pCoins, cost = Board.GetPurchaseCost(0);
            ads.End(true);
            Assert.Equal(2, ads.VideosShown);
            Assert.Equal(coins - cost, ControllerCurrency._pCoins, 6);
            Assert.Contains("_gameObjectCollectButton", Run("show Screen_FreeUpgrade"));
            Run("send Screen_FreeUpgrade OnCollectPressed");
            Engine.Run(2f);
            Run("click ShopCloseButton");
            Engine.Run(1f);
            Assert.Equal(4 - 3, Assert.Single(Gifts)._monsterIndex);
        }

        [Fact]
        public void Rewards_A10_TheTimedChestGivesACrateTwoLevelsBelowTheBest()
        {
            PlayerPrefs.SetInt("HM", 6);
            PlayerPrefs.SetInt("FMSH2", 7); // the shop tutorial done
            // The chest is saved ready to claim, so the HUD offers it straight away.
            PlayerPrefs.SetInt("TC_S", (int)ControllerTimedChest.eState.READY_TO_CLAIM);
            StartFast();

            Run("click _btnOk");
            Engine.Run(1f);
            Run("send ScreenTimedChest OnBtnOk");
            Engine.Run(2f);

            var gift = Assert.Single(Gifts);
            // Worked example: with the best creature at 6, the chest's crate holds level 6 - 2 =
            // 4.
            Assert.Equal((MergeSlot.eGiftType.MEGA, 6 - 2), (gift._pGiftType, gift._monsterIndex));
            Run("tap \"" + gift.name + "\"");
            // Tapping the crate opens it into a full creature in the same slot.
            Assert.Equal(State.FULL, gift._state);
        }

        [Fact]
        public void IdleGold_A13_CreaturesInPlayEarnGoldPerSecond_PaidIntoTheCoinsAsFruitFalls()
        {
            Preset(0, State.INPLAY, 0);
            StartFast();
            var earnings = ControllerEarningsPerSecond._pInstance;
            // The expected rate adds the level-0 creature's gold per second to the field's own
            // gold per second.
            double rate = GameData._pInstance.GetMonsterGoldPerSecond(0) + OmNomController._pInstance._pOmnomGoldPerSecond;
            double coins = ControllerCurrency._pCoins, stored = earnings._pStoredGold;
            float start = Time.time;

            Engine.Run(20f);

            // What the field gathered (with what it held already) is paid out each time a fruit falls; the rest waits for the next one.
            double paid = ControllerCurrency._pCoins - coins, gathered = rate * (Time.time - start);
            // What was paid lies between half of what was gathered and what was gathered plus what
            // was held, since payment waits for falling fruit.
            Assert.InRange(paid, gathered / 2, gathered + stored);
            // Worked example: at 4 coins a second over 20 seconds, the paid coins plus the change
            // in held gold come to 80, within 0.01.
            Assert.InRange(paid + earnings._pStoredGold - stored, gathered - 0.01, gathered + 0.01);
            // In the coins' gold (opaque), as the currency's colour.
            string gold = ColorUtility.ToHtmlStringRGBA(GameData._pInstance._pCurrencyColour);
            // The label's first tag uses the colour with its alpha, and the second uses the first
            // six hex digits, the colour without alpha.
            Assert.Contains("<#" + gold + "><color=#" + gold.Substring(0, 6) + ">" + GameData._pInstance.GetMonsterGoldPerSecond(0) + "</color>/sec", Run("show GoldPerSecondShadow"));
        }

        [Fact]
        public void DebugReset_A11_ResetToZeroStartsOverAfterARestart()
        {
            Preset(0, State.FULL, 4);
            PlayerPrefs.SetInt("HM", 4);
            StartFast();
            // A quick buy puts a gift on the board, so the reset must clear gifts as well as
            // creatures.
            Run("click QuickBuyButton");

            PressDebugButton("LEVEL CHEATS", "RESET to 0");
            // The reset empties the board at once, before any restart.
            Assert.DoesNotContain(Board._pMergeSlots, s => s._state == State.FULL || s._state == State.GIFT);
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartToGame();

            Assert.DoesNotContain(Board._pMergeSlots, s => s._state == State.FULL || s._state == State.GIFT);
            Assert.Equal(0, ControllerLevel._pHighestMonsterIndexSeen);
            // After the restart the coins are back to the first-time gold and the quick-buy price
            // is back to the level-0 base cost.
            Assert.Equal(GameData._pInstance._pFirstTimeUserGold, ControllerCurrency._pCoins);
            Assert.Equal(Board.GetPurchaseCost(0), GameData._pInstance.GetMonsterBaseCost(0));
        }
    }
}
