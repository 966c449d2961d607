/*
 * Checks ControllerCurrency's coins, dust and gems: adding and spending, the balances after a
 * restart, spends larger than the balance, and the order in which free and paid gems are spent.
 * Each test starts from a fresh save through StartToMain. Restart quits and rebuilds the engine on
 * the same save folder, so the checks after it see only what the game stored.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CurrencyTests : GameTest
    {
        /// <summary>
        /// Same order as the GameTest constructor: reset on the same SaveFolder, register the
        /// scenes, then start to the main scene.
        /// </summary>
        void Restart()
        {
            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartToMain();
        }

        [Fact]
        public void Currencies_A12_AreAddedSpentSavedAndBackAfterARestart_FirstTimeGoldOnce()
        {
            StartToMain();
            // On a fresh save the coin balance starts at the first-time gold, which the next line
            // checks.
            double firstGold = GameData._pInstance._pFirstTimeUserGold;
            Assert.Equal(firstGold, ControllerCurrency._pCoins);
            ulong gems = ControllerCurrency._pGems, dust = ControllerCurrency._pDusts;

            ControllerCurrency.CoinsAdd(500, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            ControllerCurrency.CoinsRemove(200, eEventReasonCurrencySoftSpend.NOMMIES);
            ControllerCurrency.DustsAdd(70, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
            ControllerCurrency.GemsAdd(9, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            // The stored "GM" value must not be the plain decimal gem count: with 3 gems before,
            // it must not read "12".
            Assert.NotEqual((gems + 9).ToString(), PlayerPrefs.GetString("GM"));
            Restart();

            // 500 added and 200 spent gives the first-time gold plus 300.
            Assert.Equal(firstGold + 300, ControllerCurrency._pCoins);
            Assert.Equal(dust + 70, ControllerCurrency._pDusts);
            Assert.Equal(gems + 9, ControllerCurrency._pGems);
        }

        [Fact]
        public void Spending_MoreThanTheBalance_TakesOnlyWhatThereIs()
        {
            StartToMain();

            ControllerCurrency.CoinsRemove(ControllerCurrency._pCoins + 1000, eEventReasonCurrencySoftSpend.NOMMIES);
            ControllerCurrency.GemsRemove(ControllerCurrency._pGems + 5, eEventReasonCurrencyHardSpend.UPGRADES);

            // Coins and gems both end at 0 rather than below it, the gems being an unsigned ulong.
            Assert.Equal(0, ControllerCurrency._pCoins);
            Assert.Equal(0ul, ControllerCurrency._pGems);
        }

        [Fact]
        public void Gems_FreeOnesAreSpentBeforePaidOnes()
        {
            StartToMain();
            // Spends every gem, so only the 5 free and 10 paid added next remain.
            ControllerCurrency.GemsRemove(ControllerCurrency._pGems, eEventReasonCurrencyHardSpend.UPGRADES);
            ControllerCurrency.GemsAdd(5, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            ControllerCurrency.GemsAdd(10, eEventReasonCurrencyHardGain.PURCHASE, eEventCurrencyType.PAID);

            // The 8 take all 5 free gems, then 3 paid, so the free count ends at 0 and the bought
            // count at 10 - 3 = 7. spent comes back PAID because the spend reached paid gems.
            ControllerCurrency.GemsRemove(8, eEventReasonCurrencyHardSpend.UPGRADES, out eEventCurrencyType spent);

            Assert.Equal(eEventCurrencyType.PAID, spent);
            Assert.Equal(0, ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.HARD_CURRENCY_CURRENT_FREE));
            Assert.Equal(7, ProjectAnalyticsGlobals.GetTrackedParam(eProjectParamsTracked.HARD_CURRENCY_CURRENT_BOUGHT));
        }
    }
}
