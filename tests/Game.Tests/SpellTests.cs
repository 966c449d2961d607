/*
 * Exercises the spell bar and the spells: opening the spell book, unlocking a spell with gems,
 * casting the whirlwind, its cooldown across a restart, fruit waves under spells and the crown's
 * hat power. Spell casts the instance ControllerSpells holds to SpellTimed so its active time and
 * cooldown can be read, and LivingFruit gathers the enemies still alive in the scene. Each test
 * starts the game, turns off real time and steps the clock. Some restart on the same save folder
 * to check what carries over.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SpellTests : GameTest
    {
        /// <summary>
        /// Looks the instance up on each call, so after a restart it returns the new one, as the
        /// NotSame check expects.
        /// </summary>
        static SpellTimed Spell(ControllerSpells.eSpells spell) => (SpellTimed)ControllerSpells.GetSpellInstance(spell);

        /// <summary>
        /// Searches the scene on each read. Eaten fruit are counted through GameBoard's eaten total
        /// instead.
        /// </summary>
        static ActorLogicEnemy[] LivingFruit => UnityEngine.Object.FindObjectsOfType<ActorLogicEnemy>().Where(f => f._pIsAlive).ToArray();

        /// <summary>A player past the customisation step, who wears that hat.</summary>
        static void WearHat(Hat.eHatType hat)
        {
            GameFeaturePermissions.SetPermission(eFeature.CUSTOMISATION, true);
            // The hat is stored under OMHI as its enum's integer value.
            PlayerPrefs.SetInt("OMHI", (int)hat);
        }

        [Fact]
        public void SpellBook_N37_TapOpensTheBarAndCloseSlidesItBack()
        {
            StartToGame();
            Engine.RealTime = false;
            var book = SpellBook._instance;
            // The slider starts at its closed x. Open and close are each given a second to slide
            // fully.
            Assert.Equal(book._xPosClosed, book._sliderRect.anchoredPosition.x);

            Run("send SpellBook OnSpellBookTap");
            Engine.Run(1f);
            Assert.True(SpellBook._pIsBookOpen);
            Assert.Equal(book._xPosOpen, book._sliderRect.anchoredPosition.x);

            Run("send SpellBook SpellBookClose");
            Engine.Run(1f);
            Assert.False(SpellBook._pIsBookOpen);
            Assert.Equal(book._xPosClosed, book._sliderRect.anchoredPosition.x);
        }

        [Fact]
        public void UnlockSpell_A21_N38_TooFewGemsOpensThePremiumShop_EnoughGemsUnlockForGood()
        {
            StartToGame();
            Engine.RealTime = false;
            GameFeaturePermissions.SetPermission(eFeature.SHOP_PREMIUM, true); // the premium shop's tutorial step is done
            // The price is read from ControllerSpells, and the test relies on a new player having
            // fewer gems than it.
            int cost = ControllerSpells.SpellPurchasePrice(ControllerSpells.eSpells.SPAWN_RATE);
            ulong gems = ControllerCurrency._pGems;
            Assert.True(gems < (ulong)cost);

            // A locked spell tapped without enough gems opens the premium shop and spends nothing.
            Run("tap SpellSlotSPAWN_RATE");
            Assert.Equal("screen: ScreenInRoom > Screen_PremiumShop", Screens);
            Assert.True(ControllerSpells.IsSpellLocked(ControllerSpells.eSpells.SPAWN_RATE));
            Assert.Equal(gems, ControllerCurrency._pGems);

            Run("send Screen_PremiumShop BtnOnClose");
            Engine.Run(1f);
            // Ten more gems must cover the price, as the new total in the assertion below
            // requires.
            ControllerCurrency.GemsAdd(10, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            Run("tap SpellSlotSPAWN_RATE");
            Assert.Equal("screen: ScreenInRoom", Screens);
            Assert.Equal(gems + 10 - (ulong)cost, ControllerCurrency._pGems);
            Assert.Contains("GAME_SUPERPOWER_UNLOCKED {superpower_id=SPAWN_RATE", Log);

            Run("quit");
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            // After a restart on the same save folder, the spell is still unlocked.
            StartToGame();
            Assert.False(ControllerSpells.IsSpellLocked(ControllerSpells.eSpells.SPAWN_RATE));
        }

        [Fact]
        public void CastSpell_A22_N39_WhirlwindTearsTheFruitForItsTime_CooldownCountsOnThroughTimeAway()
        {
            StartToGame();
            Engine.RealTime = false;
            ControllerCurrency.GemsAdd(20, eEventReasonCurrencyHardGain.REWARD, eEventCurrencyType.FREE);
            // With 20 gems added, this first tap unlocks the whirlwind, as tapping SPAWN_RATE did
            // in the unlock test. The second tap casts it.
            Run("tap SpellSlotWHIRL_WIND");
            RunUntil(() => LivingFruit.Any(f => !f._pIsMarkedForOmNom), 20f);
            // The fruit are taken before the cast so the test can check that each of them dies.
            var fruit = LivingFruit.Where(f => !f._pIsMarkedForOmNom).ToArray(); // not the one OmNom is off to eat
            int eaten = GameBoard._pInstance._pFruitsEaten;

            Run("tap SpellSlotWHIRL_WIND");
            var whirlwind = Spell(ControllerSpells.eSpells.WHIRL_WIND);
            Engine.Run(0.2f);
            Assert.All(fruit, f => Assert.False(f._pIsAlive));
            Assert.True(GameBoard._pInstance._pFruitsEaten >= eaten + fruit.Length);
            // After 0.2 plus the active time less 0.3, 0.1 s of active time is left; the next 0.2
            // s crosses the end.
            Engine.Run(whirlwind._pTimeActive - 0.3f);
            Assert.True(whirlwind._pIsActive);
            Engine.Run(0.2f);
            Assert.False(whirlwind._pIsActive);
            float cooldown = whirlwind._pTimerCoolDown;
            Engine.Run(10f);
            // The cooldown falls with game time, checked to one decimal.
            Assert.Equal(cooldown - 10f, whirlwind._pTimerCoolDown, 1);

            // A minute away: the cooldown saved at the end of the session runs down by it.
            cooldown = whirlwind._pTimerCoolDown;
            Run("quit");
            // Written after quit, so this time is what the next start reads; Save flushes it
            // before the reset.
            PlayerPrefs.SetString("CS_LD", DateTime.Now.AddSeconds(-60).ToString());
            PlayerPrefs.Save();
            Engine.Reset(SaveFolder);
            Play.Scenes.RegisterAll();
            StartToGame();
            Assert.NotSame(whirlwind, Spell(ControllerSpells.eSpells.WHIRL_WIND));
            // The restored cooldown lies 60 to 65 seconds below the saved one: 60 from the time
            // away, and up to 5 more for start-up itself.
            Assert.InRange(Spell(ControllerSpells.eSpells.WHIRL_WIND)._pTimerCoolDown, cooldown - 65f, cooldown - 60f);
            Run("tap SpellSlotWHIRL_WIND");
            // A tap during the cooldown does not activate the spell.
            Assert.False(Spell(ControllerSpells.eSpells.WHIRL_WIND)._pIsActive);
        }

        [Fact]
        public void Waves_WhileFruitPartyAndSpawnRateRun_FruitComeTwoAtATimeTwiceAsOften()
        {
            WearHat(Hat.eHatType.FRUIT);
            PlayerPrefs.SetInt("1E6B02C9", 1); // spawn rate bought before
            StartToGame();
            Engine.RealTime = false;
            // Spawn rate and the fruit party are both cast before any fruit is alive.
            Run("tap SpellSlotSPAWN_RATE");
            Run("send SpellOmNomSlot BtnOnPressed");
            Assert.Empty(LivingFruit);

            // Counts every fruit spawned so far, eaten or not.
            int Spawned() => LivingFruit.Length + GameBoard._pInstance._pFruitsEaten;
            RunUntil(() => Spawned() > 0, 5f);
            Assert.Equal(2, Spawned());
            Engine.Run(1.5f); // two more spawns at half the usual 1.2 s
            // Two from the first spawn plus two more spawns of two make 6.
            Assert.Equal(6, Spawned());
        }

        [Fact]
        public void Waves_AFruitPartyBringsNoMoreFruitThanTheLevelNeeds()
        {
            WearHat(Hat.eHatType.FRUIT);
            PlayerPrefs.SetInt("ZN", 2); // level 2 needs nine fruit (WaveData: eight, one more a zone), the party brings two a spawn
            StartToGame();
            Engine.RealTime = false;
            Run("send SpellOmNomSlot BtnOnPressed");

            int most = 0;
            // Tracks the highest count until the level reaches 3, for up to 60 seconds. A peak of
            // 9 means the party's pairs were cut to the level's need.
            RunUntil(() => { most = Math.Max(most, LivingFruit.Length + GameBoard._pInstance._pFruitsEaten); return ControllerLevel._pLevelCurrent == 3; }, 60f);
            Assert.Equal(9, most);
        }

        [Fact]
        public void HatPower_N35_TheCrownCastsKingsGift_GoldPerSecondDoublesForItsTime()
        {
            PlayerPrefs.SetString("MS0", (int)MergeSlot.eMergeSlotState.INPLAY + "~0~0~-1"); // a nommie out on the field
            WearHat(Hat.eHatType.CROWN);
            StartToGame();
            Engine.RealTime = false;
            double goldPerSecond = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay;
            Assert.True(goldPerSecond > 0);

            Run("send SpellOmNomSlot BtnOnPressed");
            Engine.Run(0.1f);
            // While King's Gift is active, gold per second is multiplied by GameData's multiplier,
            // compared to six decimals.
            Assert.Equal(goldPerSecond * GameData._pInstance._pEarningsPerSecKingsGiftMultiplier, ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay, 6);

            // After its active time, gold per second is back to the start value and CanSpellBeCast
            // returns false straight after.
            Engine.Run(Spell(ControllerSpells.eSpells.KINGS_GIFT)._pTimeActive);
            Assert.Equal(goldPerSecond, ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay, 6);
            Assert.False(ControllerSpells.CanSpellBeCast(ControllerSpells.eSpells.KINGS_GIFT));
        }
    }
}
