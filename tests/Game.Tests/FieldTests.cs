using System.Collections.Generic;
using System.Linq;
using GameDefines;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FieldTests : GameTest
    {
        /// <summary>A returning player on this forest level (the level is kept under "ZN").</summary>
        static void SavedLevel(int level) => PlayerPrefs.SetInt("ZN", level);

        static int FruitsEaten => GameBoard._pInstance._pFruitsEaten;

        /// <summary>The fruits to eat that the game last announced, as the HUD's kill bar counts them.</summary>
        int FruitsToEat => int.Parse(System.Text.RegularExpressions.Regex.Matches(Log, @"(\d+) fruits (to eat|before the next try)").Last().Groups[1].Value);

        [Fact]
        public void CreaturesInPlay_A39_AndTheHero_EatTheFruit()
        {
            PlayerPrefs.SetString("MS0", (int)MergeSlot.eMergeSlotState.FULL + "~3~0~-1");
            StartToGame();
            Engine.RealTime = false;
            var killers = new List<int>();
            bool heroAte = false; // the hero comes back with each level as a new actor
            System.Action<ActorLogicEnemy, int> onKilled = (fruit, killer) => { killers.Add(killer); heroAte |= killer == OmNomController._pInstance._pActorOmNom._pIdActor; };
            ActorLogicEnemy._OnEnemyKilled += onKilled;
            double coins = ControllerCurrency._pCoins;

            Run("drag \"MergeSlot 1\" GameSlot");
            var slot = MergeManager._pInstance._pMergeSlots[0];
            Assert.Equal(MergeSlot.eMergeSlotState.INPLAY, slot._state);
            int creature = slot._pGameMonster.GetComponent<ActorLogicBase>()._pIdActor;
            RunUntil(() => killers.Contains(creature) && heroAte, 30f);
            ActorLogicEnemy._OnEnemyKilled -= onKilled;

            Assert.Equal(killers.Count, FruitsEaten);
            Assert.True(ControllerCurrency._pCoins > coins); // each fallen fruit pays the gold the field earned
        }

        [Fact]
        public void Waves_A17_EatingTheWaveAdvancesTheLevel_TheTenthLevelBringsTheBoss()
        {
            SavedLevel(9);
            StartToGame();
            Engine.RealTime = false;
            int needed = FruitsToEat;

            RunUntil(() => ControllerLevel._pLevelCurrent == 10, 90f);
            Assert.Equal(needed, FruitsEaten);
            Assert.Equal(10, PlayerPrefs.GetInt("ZN"));

            RunUntil(() => ControllerBoss._pIsBossActive, 10f);
            Assert.Equal(1f, ControllerBoss._pBossHealthNormalised);
            Assert.NotEqual("", ControllerBoss._pBossName);
        }

        [Fact]
        public void HeroWalksToTheTappedPoint_A7_N32()
        {
            StartToGame();
            Engine.RealTime = false;
            var omNom = OmNomController._pInstance;

            Run("tap GameSlot 540 960"); // the middle of the screen looks at the middle of the field
            Assert.True(omNom._pHasDestinationSet);
            Vector3 point = omNom._pDestinationPosition;
            Assert.Equal(0f, point.x, 2);
            Assert.InRange(point.z, -1.5f, 2.5f);

            RunUntil(() => !omNom._pHasDestinationSet, 10f);
            Assert.True(Vector3.Distance(point, omNom._pActorOmNom._pPosition) < 0.7f); // there, or eating the fruit lying there
        }

        [Fact]
        public void BossKill_N33_UnlocksAHatAndShowsHatUnlocked()
        {
            SavedLevel(10);
            PlayerPrefs.SetString("OMULH", "0~1~2~3"); // every hat but the magician's
            StartToGame();
            Engine.RealTime = false;
            double coins = ControllerCurrency._pCoins;

            RunUntil(() => Screens.Contains("Screen_HatUnlocked"), 60f);
            Assert.Equal(1, GameBoard._pInstance._pBossesKilled);
            Assert.Equal(11, ControllerLevel._pLevelCurrent);
            Assert.True(ControllerCurrency._pCoins > coins); // the boss's bonus
            var hat = OmNomController._pLastRandomUnlockedHatType;
            Assert.True(OmNomController._pInstance.GetHatByType(hat)._pIsUnlocked);
            Assert.Equal(Hat.eHatType.MAGICIAN, hat);
            Assert.Equal("0~1~2~3~4", PlayerPrefs.GetString("OMULH"));
            string popup = Run("show Screen_HatUnlocked"); // the popup shows the hat won
            Assert.Contains("_hatNameText \"" + LocalisationFacade.Instance.GetString("HAT_NAME_" + hat) + "\"", popup);
            Assert.Contains("_hatImage [image Hat" + hat + "]", popup);

            // The next level waits for the popup.
            Engine.Run(3f);
            Assert.Equal(0, ActorDataEnemy._pNumEnemiesAlive);
            Run("send Screen_HatUnlocked BtnContinue");
            RunUntil(() => ActorDataEnemy._pNumEnemiesAlive > 0, 10f);
            Assert.Equal("screen: ScreenInRoom", Screens);

            // The next boss has no hat left to give: the popup shows none.
            Run("debug \"LEVEL CHEATS\" +10");
            Run("debug \"LEVEL CHEATS\" -1");
            RunUntil(() => Screens.Contains("Screen_HatUnlocked"), 90f);
            Assert.Equal(21, ControllerLevel._pLevelCurrent);
            popup = Run("show Screen_HatUnlocked");
            Assert.Contains("_hatNameText \"\"", popup);
            Assert.DoesNotContain("[image Hat", popup);
        }

        [Fact]
        public void Boss_NotKilledInTime_Escapes_AFruitWaveComesBeforeTheNextTry()
        {
            SavedLevel(10);
            StartToGame();
            Engine.RealTime = false;
            double coins = ControllerCurrency._pCoins;

            // The player keeps sending the hero to the front corner of the field, away from the boss.
            for (float t = 0; !Log.Contains("boss got away"); t += 1.2f)
            {
                Assert.True(t < 60f, "the boss did not leave");
                Run("tap GameSlot");
                Engine.Run(1.2f);
            }
            Assert.False(ControllerBoss._pIsBossActive);
            Assert.Equal(0f, ControllerBoss._pBossTimerNormalised);
            Assert.Equal(10, ControllerLevel._pLevelCurrent);
            Assert.Equal(0, GameBoard._pInstance._pBossesKilled);
            Assert.False(PlayerPrefs.HasKey("OMULH")); // no hat won
            Assert.Equal(coins, ControllerCurrency._pCoins);

            // Once the hero has eaten a wave of fruit the boss comes again.
            RunUntil(() => ControllerBoss._pIsBossActive, 120f);
            Assert.Equal(FruitsToEat, FruitsEaten);
            Assert.Equal(10, ControllerLevel._pLevelCurrent);
        }

        [Fact]
        public void FloatingChest_A16_N19_OpensForItsReward()
        {
            PlayerPrefs.SetInt("GFP_" + eFeature.FLOATING_CHEST, 1); // past the chest's tutorial
            PlayerPrefs.SetInt("FMFC2", 6);
            PlayerPrefs.SetInt("FWA_" + FtueWatchAds.eVideoAdLocation.TREASURE_CHEST, 1); // and its free video
            StartToGame();
            Engine.RealTime = false;
            RunUntil(() => TreasureChestController._pChestActive, 40f);
            var reward = TreasureChestController._currentReward;
            int chests = GameBoard._pInstance._pChestsOpened;

            Run("tap TreasureChest");
            Assert.Equal("screen: ScreenInRoom > Screen_Chest", Screens);
            Run("send Screen_Chest OnVideoAdPressed"); // no ad here: the large reward is not won
            Assert.Equal("screen: ScreenInRoom > Screen_Chest > Screen_NoAdvert", Screens);
            Run("send Screen_NoAdvert BtnClaimPressed");
            Engine.Run(2f);
            double held = Held(reward);
            Run("send Screen_Chest OnSmallRewardPressed");
            Assert.Equal(held + GameData._pInstance.GetChestRewardValue(reward, false), Held(reward));
            ControllerCurrency.GemsAdd(100, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ulong gems = ControllerCurrency._pGems;
            Run("send Screen_Chest OnGemsPressed"); // a tap on the gems while it fades out charges nothing
            Assert.Equal(gems, ControllerCurrency._pGems);

            Engine.Run(2f);
            Assert.Equal(chests + 1, GameBoard._pInstance._pChestsOpened);
            Assert.Equal("screen: ScreenInRoom", Screens);
            Assert.False(TreasureChestController._pChestActive);
        }

        /// <summary>How much of the chest's kind of reward the player holds (crates: the gifts on the board and banked).</summary>
        static double Held(eChestRewards reward) => reward switch
        {
            eChestRewards.COINS => ControllerCurrency._pCoins,
            eChestRewards.DUST => ControllerCurrency._pDusts,
            eChestRewards.GEMS => ControllerCurrency._pGems,
            _ => MergeManager._pInstance._pMergeSlots.Count(s => s._state == MergeSlot.eMergeSlotState.GIFT) + MergeManager._pInstance._pTotalBankedGifts,
        };

        [Fact]
        public void FloatingChest_A16_N19_TheVideoWinsTheLargeRewardOnlyOnceWatched_AClosedVideoLetsThePlayerTryAgain()
        {
            PlayerPrefs.SetInt("GFP_" + eFeature.FLOATING_CHEST, 1);
            PlayerPrefs.SetInt("FMFC2", 6);
            PlayerPrefs.SetInt("FWA_" + FtueWatchAds.eVideoAdLocation.TREASURE_CHEST, 1);
            StartToGame();
            Engine.RealTime = false;
            var ads = TestAdNetwork.Ready();
            RunUntil(() => TreasureChestController._pChestActive, 40f);
            var reward = TreasureChestController._currentReward;
            Run("tap TreasureChest");

            Run("send Screen_Chest OnVideoAdPressed");
            Engine.Run(1f);
            Assert.Equal(1, ads.VideosShown);
            ads.End(false);
            Engine.Run(1f);
            string chest = Run("show Screen_Chest");
            Assert.DoesNotContain("CollectElements", chest); // the large reward is not won
            Assert.DoesNotContain("ButtonCollect [button, not interactable]", chest);

            Run("send Screen_Chest OnVideoAdPressed");
            ads.End(true);
            Engine.Run(1f);
            Assert.Equal(2, ads.VideosShown);
            Assert.Contains("CollectElements", Run("show Screen_Chest"));
            double held = Held(reward);
            Run("send Screen_Chest OnCollectPressed");
            Assert.Equal(held + GameData._pInstance.GetChestRewardValue(reward, true), Held(reward));
        }

        [Fact]
        public void Totem_N9_PaysTheGoldItFilledWith()
        {
            PlayerPrefs.SetInt("CTA", 1); // the gold statue was bought, and last emptied 65 minutes ago
            PlayerPrefs.SetString("CTE", PrinoLix.InternetTime._pFallbackNow.AddMinutes(-65).Ticks.ToString());
            StartToGame();
            Engine.RealTime = false;
            Assert.Equal(eTotemState.LEVEL_2, ControllerTotem._pState);
            double coins = ControllerCurrency._pCoins;
            double perMinute = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes(1, true);

            Run("tap Totem");

            Assert.Equal(coins + 20 * perMinute, ControllerCurrency._pCoins, 3); // two levels of ten minutes each
            Engine.Run(3.5f);
            Assert.Equal(eTotemState.RESET, ControllerTotem._pState);
            coins = ControllerCurrency._pCoins;
            string emptied = PlayerPrefs.GetString("CTE");
            Run("tap Totem"); // an empty totem pays nothing, and goes on filling
            Assert.Equal(coins, ControllerCurrency._pCoins);
            Assert.Equal(emptied, PlayerPrefs.GetString("CTE"));
        }
    }
}
