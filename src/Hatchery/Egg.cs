using System;
using UnityEngine;

namespace Hatchery
{
    /// <summary>
    /// One egg in a nest: crafted from the three ingredients, then brooded on a hatch timer (sped up
    /// while the nurture timer runs), then hatched into the nomball it was given when crafting ended.
    /// Kept in memory by its Nest; ControllerHatchery saves and loads its values.
    /// </summary>
    public class Egg
    {
        public enum eState
        {
            UNDEFINED = 0,
            CRAFTING,
            BROODING,
            READY_TO_HATCH,
            HATCHED,
        }

        public enum eCraftingIngredient
        {
            LOVE = 0,
            HAPPINESS,
            SILLINESS,
        }

        private const string DEBUG_LOG_PREFIX = "Egg - ";

        /// <summary>
        /// While the nurture timer runs, the hatch timer counts down this many times faster.
        /// </summary>
        public const float NURTURE_HATCH_SPEED_MULTIPLIER = 2f;

        /// <summary>
        /// Gems per hour of brooding, as NomballInventory prices the rest of a nomball's progress.
        /// </summary>
        private const float GEMS_PER_HOUR_OF_BROODING = 7f;

        /// <summary>
        /// Brooding time by rarity (COMMON..LEGENDARY), in seconds.
        /// </summary>
        private static readonly float[] HATCH_SECONDS_BY_RARITY = { 5f * 60f, 15f * 60f, 60f * 60f, 4f * 60f * 60f, 8f * 60f * 60f };

        /// <summary>
        /// Chance weights of each rarity (COMMON..LEGENDARY) when crafting ends without a set rarity.
        /// </summary>
        private static readonly float[] RARITY_WEIGHTS = { 60f, 25f, 10f, 4f, 1f };

        private static readonly System.Random _random = new System.Random();

        private eState _state = eState.CRAFTING;
        private int _clicksLove;
        private int _clicksHappiness;
        private int _clicksSilliness;
        private int _nomballID = -1;

        public event Action<Egg, eState, eState> _OnStateChanged;

        /// <summary>
        /// The ingredient and its new click count.
        /// </summary>
        public event Action<Egg, eCraftingIngredient, int> _OnCraftingIngredientChanged;

        /// <summary>
        /// The ingredient and the clicks just added.
        /// </summary>
        public event Action<Egg, eCraftingIngredient, int> _OnCraftingIngredientAdded;

        public event Action<Egg> _OnHatched;

        public event Action<Egg> _OnNomballIDChanged;

        public event Action<Egg> _OnCleanedUp;

        /// <summary>
        /// A new egg starts in CRAFTING. Setting a different state raises _OnStateChanged.
        /// </summary>
        public eState _pState
        {
            get { return _state; }
            set
            {
                if (_state == value)
                {
                    return;
                }

                eState from = _state;
                _state = value;
                _OnStateChanged?.Invoke(this, from, _state);
            }
        }

        public int _pClicksLove
        {
            get { return _clicksLove; }
            set { SetClicks(eCraftingIngredient.LOVE, ref _clicksLove, value); }
        }

        public int _pClicksHappiness
        {
            get { return _clicksHappiness; }
            set { SetClicks(eCraftingIngredient.HAPPINESS, ref _clicksHappiness, value); }
        }

        public int _pClicksSilliness
        {
            get { return _clicksSilliness; }
            set { SetClicks(eCraftingIngredient.SILLINESS, ref _clicksSilliness, value); }
        }

        /// <summary>
        /// NONE until crafting ends.
        /// </summary>
        public GameDefines.eRarity _pRarity { get; set; } = GameDefines.eRarity.NONE;

        /// <summary>
        /// Index into GameData's nomball table; -1 until crafting ends.
        /// </summary>
        public int _pNomballID
        {
            get { return _nomballID; }
            set
            {
                if (_nomballID == value)
                {
                    return;
                }

                _nomballID = value;
                _OnNomballIDChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Null while the id is not a valid nomball.
        /// </summary>
        public Nomball _pNomballData
        {
            get
            {
                if (GameData._pInstance == null || _nomballID < 0 || !GameData._pInstance.ValidateNomball(_nomballID))
                {
                    return null;
                }
                return GameData._pInstance.GetNomballData(_nomballID);
            }
        }

        /// <summary>
        /// Brooding seconds left, at normal speed.
        /// </summary>
        public float _pHatchTimerSeconds { get; set; }

        /// <summary>
        /// Seconds left during which brooding runs NURTURE_HATCH_SPEED_MULTIPLIER times faster.
        /// </summary>
        public float _pNurtureTimerSeconds { get; set; }

        /// <summary>
        /// The full brooding time of this egg's rarity (0 before crafting ends).
        /// </summary>
        public float _pHatchDurationSeconds
        {
            get { return GetHatchDurationSeconds(_pRarity); }
        }

        /// <summary>
        /// The hatch timer against the full brooding time: 1 when brooding starts, 0 when ready.
        /// </summary>
        public float _pHatchTimerNormalised
        {
            get
            {
                float duration = _pHatchDurationSeconds;
                return duration <= 0f ? 0f : Mathf.Clamp01(_pHatchTimerSeconds / duration);
            }
        }

        /// <summary>
        /// Real seconds until the egg is ready, counting the nurture speed-up still to come.
        /// </summary>
        public float _pEstimatedTimeUntilHatch
        {
            get
            {
                float hatch = Mathf.Max(0f, _pHatchTimerSeconds);
                float nurture = Mathf.Max(0f, _pNurtureTimerSeconds);

                if (hatch <= nurture * NURTURE_HATCH_SPEED_MULTIPLIER)
                {
                    return hatch / NURTURE_HATCH_SPEED_MULTIPLIER;
                }
                return nurture + (hatch - nurture * NURTURE_HATCH_SPEED_MULTIPLIER);
            }
        }

        /// <summary>
        /// A brooding egg can be hatched early (for gems), a ready one for free.
        /// </summary>
        public bool _pCanHatch
        {
            get { return _state == eState.BROODING || _state == eState.READY_TO_HATCH; }
        }

        /// <summary>
        /// The hatch timer left after secondsElapsed: nurtured seconds count NURTURE_HATCH_SPEED_MULTIPLIER
        /// times, the rest once; never below 0. For example 600 s left, 100 s nurture and 300 s away
        /// gives 600 - (100 × 2 + 200) = 200.
        /// </summary>
        public static float GetTimeRemainingOnHatchTimerAfterTimeElapsed(float secondsElapsed, float hatchTimerSeconds, float nurtureTimerSeconds)
        {
            // A clock set backwards counts as no time away.
            secondsElapsed = Mathf.Max(0f, secondsElapsed);

            float nurturedSeconds = Mathf.Min(secondsElapsed, Mathf.Max(0f, nurtureTimerSeconds));
            float broodedSeconds = nurturedSeconds * NURTURE_HATCH_SPEED_MULTIPLIER + (secondsElapsed - nurturedSeconds);

            return Mathf.Max(0f, hatchTimerSeconds - broodedSeconds);
        }

        /// <summary>
        /// Full brooding time of a rarity; 0 for NONE.
        /// </summary>
        public static float GetHatchDurationSeconds(GameDefines.eRarity rarity)
        {
            int index = (int)rarity;
            return (index < 0 || index >= HATCH_SECONDS_BY_RARITY.Length) ? 0f : HATCH_SECONDS_BY_RARITY[index];
        }

        /// <summary>
        /// Only a CRAFTING egg takes ingredients.
        /// </summary>
        public void AddCraftingIngredient(eCraftingIngredient ingredient, int amount)
        {
            if (_state != eState.CRAFTING || amount <= 0)
            {
                return;
            }

            switch (ingredient)
            {
                case eCraftingIngredient.LOVE: _pClicksLove += amount; break;
                case eCraftingIngredient.HAPPINESS: _pClicksHappiness += amount; break;
                case eCraftingIngredient.SILLINESS: _pClicksSilliness += amount; break;
                default: return;
            }

            _OnCraftingIngredientAdded?.Invoke(this, ingredient, amount);
        }

        /// <summary>
        /// Ends crafting: the rarity (debugRarity unless NONE, else rolled from the ingredient mix) picks
        /// the nomball and the brooding time, and brooding starts. Ignored unless CRAFTING.
        /// </summary>
        public void FinishCraftingAndStartBrooding(GameDefines.eRarity debugRarity)
        {
            if (_state != eState.CRAFTING)
            {
                Debug.LogWarning(DEBUG_LOG_PREFIX + "FinishCraftingAndStartBrooding on an egg in state " + _state + ", ignored.");
                return;
            }

            _pRarity = debugRarity != GameDefines.eRarity.NONE ? debugRarity : RollRarity();
            _pNomballID = PickNomballID(_pRarity);
            _pHatchTimerSeconds = GetHatchDurationSeconds(_pRarity);
            _pNurtureTimerSeconds = 0f;

            Debug.Log(DEBUG_LOG_PREFIX + "crafted: rarity " + _pRarity + ", nomball " + _pNomballID + ", hatch in " + _pHatchTimerSeconds + " s");

            _pState = eState.BROODING;
        }

        /// <summary>
        /// Adds nurture time to a brooding egg, up to GameData's maximum.
        /// </summary>
        public void AddToNurtureTimer(float seconds)
        {
            if (_state != eState.BROODING || seconds <= 0f)
            {
                return;
            }

            float max = GameData._pInstance != null ? GameData._pInstance._pNurtureTimerMaxSeconds : float.MaxValue;
            _pNurtureTimerSeconds = Mathf.Min(_pNurtureTimerSeconds + seconds, max);
        }

        /// <summary>
        /// Broods: the hatch timer runs down (faster while nurtured) and the egg turns READY_TO_HATCH at 0.
        /// </summary>
        public void Update(float deltaTime)
        {
            if (_state != eState.BROODING || deltaTime <= 0f)
            {
                return;
            }

            _pHatchTimerSeconds = GetTimeRemainingOnHatchTimerAfterTimeElapsed(deltaTime, _pHatchTimerSeconds, _pNurtureTimerSeconds);
            _pNurtureTimerSeconds = Mathf.Max(0f, _pNurtureTimerSeconds - deltaTime);

            if (_pHatchTimerSeconds <= 0f)
            {
                _pHatchTimerSeconds = 0f;
                _pState = eState.READY_TO_HATCH;
            }
        }

        /// <summary>
        /// Gems to hatch now: the unbrooded share of the egg's whole price (GEMS_PER_HOUR_OF_BROODING per
        /// hour of its brooding time), at least GameData's minimum; 0 once ready.
        /// </summary>
        public ulong GetHatchCost()
        {
            if (_state != eState.BROODING || _pHatchTimerSeconds <= 0f)
            {
                return 0;
            }

            float duration = _pHatchDurationSeconds;
            float remainingShare = duration <= 0f ? 1f : Mathf.Clamp01(_pHatchTimerSeconds / duration);
            float cost = remainingShare * Mathf.RoundToInt(duration / 60f / 60f * GEMS_PER_HOUR_OF_BROODING);

            if (GameData._pInstance != null)
            {
                cost = Mathf.Max(cost, GameData._pInstance._pNurtureHatchCostMin);
            }

            return (ulong)Mathf.Max(1, Mathf.CeilToInt(cost));
        }

        /// <summary>
        /// Hatches a brooding or ready egg; listeners award the nomball while the egg is still in its nest.
        /// </summary>
        public void Hatch()
        {
            if (!_pCanHatch)
            {
                Debug.LogWarning(DEBUG_LOG_PREFIX + "Hatch on an egg in state " + _state + ", ignored.");
                return;
            }

            _pHatchTimerSeconds = 0f;
            _pNurtureTimerSeconds = 0f;
            _pState = eState.HATCHED;

            _OnHatched?.Invoke(this);
        }

        /// <summary>
        /// Tells the listeners (the nest, through ControllerHatchery) to drop this egg.
        /// </summary>
        public void CleanUp()
        {
            _OnCleanedUp?.Invoke(this);
        }

        private void SetClicks(eCraftingIngredient ingredient, ref int clicks, int value)
        {
            value = Mathf.Max(0, value);
            if (clicks == value)
            {
                return;
            }

            clicks = value;
            _OnCraftingIngredientChanged?.Invoke(this, ingredient, value);
        }

        /// <summary>
        /// A balanced mix of ingredients makes rarer eggs likelier: every weight above COMMON is raised by
        /// up to 100% as the smallest ingredient share nears the largest. No ingredients: the plain weights.
        /// </summary>
        private GameDefines.eRarity RollRarity()
        {
            int most = Mathf.Max(_clicksLove, Mathf.Max(_clicksHappiness, _clicksSilliness));
            int least = Mathf.Min(_clicksLove, Mathf.Min(_clicksHappiness, _clicksSilliness));
            float balance = most > 0 ? (float)least / most : 0f;

            float[] weights = new float[RARITY_WEIGHTS.Length];
            float total = 0f;
            for (int i = 0; i < weights.Length; ++i)
            {
                weights[i] = RARITY_WEIGHTS[i] * (i == 0 ? 1f : 1f + balance);
                total += weights[i];
            }

            double roll = _random.NextDouble() * total;
            for (int i = 0; i < weights.Length; ++i)
            {
                roll -= weights[i];
                if (roll < 0d)
                {
                    return (GameDefines.eRarity)i;
                }
            }
            return GameDefines.eRarity.COMMON;
        }

        /// <summary>
        /// A random nomball of the rarity; when none has it, the nearest lower rarity, then any nomball.
        /// -1 when there is no nomball data.
        /// </summary>
        private static int PickNomballID(GameDefines.eRarity rarity)
        {
            if (GameData._pInstance == null)
            {
                return -1;
            }

            int count = GameData._pInstance.GetNumberOfNomballs();
            if (count <= 0)
            {
                return -1;
            }

            for (int r = (int)rarity; r >= (int)GameDefines.eRarity.COMMON; --r)
            {
                int found = 0;
                int picked = -1;
                for (int i = 0; i < count; ++i)
                {
                    Nomball nomball = GameData._pInstance.GetNomballData(i);
                    if (nomball != null && (int)nomball._pRewardRarity == r)
                    {
                        // Reservoir pick: each match is equally likely.
                        ++found;
                        if (_random.Next(found) == 0)
                        {
                            picked = i;
                        }
                    }
                }

                if (picked != -1)
                {
                    return picked;
                }
            }

            return _random.Next(count);
        }
    }
}
