/*
 * Holds one hatchery slot's lock flag, id, egg and crafting-mode flag, and re-raises its egg's
 * events as nest events so listeners subscribe per nest rather than per egg. Assigning _pEgg moves
 * the nest's handlers from the old egg to the new one, so events from a replaced egg stop reaching
 * nest listeners. Entering crafting mode or calling CreateEggInstantly creates an egg when the
 * slot is empty and raises _OnDustEggCreated, and Update passes the frame time to the current egg.
 */
using System;
using UnityEngine;

namespace Hatchery
{
    public class Nest
    {
        public bool _pIsUnlocked { get; set; }
        public int _pID { get; set; }

        /// <summary>
        /// Inverse view of _pIsUnlocked over the same flag, so setting this to true sets
        /// _pIsUnlocked to false.
        /// </summary>
        public bool _pIsLocked
        {
            get { return !_pIsUnlocked; }
            set { _pIsUnlocked = !value; }
        }

        public Egg _pEgg
        {
            get { return _egg; }
            // Handlers leave the old egg before the field changes and join the new one after it,
            // so assigning null only unbinds. _OnEggSet fires on every assignment, even an
            // unchanged one.
            set
            {
                SetEggHasCallbacks(_pEgg, false);
                _egg = value;
                SetEggHasCallbacks(_pEgg, true);

                _OnEggSet?.Invoke(this);
            }
        }

        public bool _pIsInCraftingMode
        {
            get { return _isInCraftingMode; }
            set
            {
                // No change.
                if (_isInCraftingMode == (_isInCraftingMode = value))
                {
                    return;
                }

                // The field already holds value here, because the condition above read the old
                // value as its left operand before the assignment ran. Leaving crafting mode does
                // nothing further.
                if (value)
                {
                    // A locked nest only logs an error; execution continues and may still create
                    // an egg.
                    if (_pIsLocked)
                    {
                        Debug.LogError("Tried to start crafting on a locked nest!");
                    }

                    if (_pEgg == null)
                    {
                        _pEgg = new Egg { _pState = Egg.eState.CRAFTING };

                        _OnDustEggCreated?.Invoke(this);
                    }
                }
            }
        }

        public event Action<Nest> _OnUnlocked;

        public event Action<Nest> _OnEggSet;

        public event Action<Nest, Egg.eState, Egg.eState> _OnEggStateChanged;

        public event Action<Nest, Egg.eCraftingIngredient, int> _OnCraftingIngredientChanged;

        public event Action<Nest, Egg.eCraftingIngredient, int> _OnCraftingIngredientAdded;

        public event Action<Nest> _OnDustEggCreated;

        public event Action<Nest> _OnEggHatched;

        public event Action<Nest> _OnEggNomballIDChanged;

        public event Action<Nest> _OnEggCleanedUp;

        public void Update(float deltaTime)
        {
            _pEgg?.Update(deltaTime);
        }

        public void Unlock()
        {
            _pIsUnlocked = true;

            _OnUnlocked?.Invoke(this);
        }

        public void CreateEggInstantly(GameDefines.eRarity debugRarity = GameDefines.eRarity.NONE)
        {
            if (_pEgg == null)
            {
                // The new egg keeps Egg's default state, and the check below starts brooding only
                // if that state is CRAFTING.
                _pEgg = new Egg();

                _OnDustEggCreated?.Invoke(this);
            }

            if (_pEgg._pState != Egg.eState.CRAFTING)
            {
                return;
            }

            // An egg already past crafting returns early above, so a second call does not restart
            // brooding.
            _pEgg.FinishCraftingAndStartBrooding(debugRarity);
        }

        private void SetEggHasCallbacks(Egg egg, bool hasCallbacks)
        {
            // The _pEgg setter calls this with false for the outgoing egg and true for the
            // incoming one.
            if (egg == null)
            {
                return;
            }

            // Unbind no matter what, some failsafe since nobody relies on my heascheck rn.
            egg._OnStateChanged                -= Egg_OnStateChanged;
            egg._OnCraftingIngredientChanged   -= Egg_OnCraftingIngredientChanged;
            egg._OnCraftingIngredientAdded     -= Egg_OnCraftingIngredientAdded;
            egg._OnHatched                     -= Egg_OnHatched;
            egg._OnNomballIDChanged            -= Egg_OnNomballIDChanged;
            egg._OnCleanedUp                   -= Egg_OnCleanedUp;

            // Bind if needed.
            if (hasCallbacks)
            {
                egg._OnStateChanged                += Egg_OnStateChanged;
                egg._OnCraftingIngredientChanged   += Egg_OnCraftingIngredientChanged;
                egg._OnCraftingIngredientAdded     += Egg_OnCraftingIngredientAdded;
                egg._OnHatched                     += Egg_OnHatched;
                egg._OnNomballIDChanged            += Egg_OnNomballIDChanged;
                egg._OnCleanedUp                   += Egg_OnCleanedUp;
            }
        }

        /// <summary>
        /// Each handler below re-raises its egg event with this nest as sender and drops the egg
        /// argument; listeners reach the egg through _pEgg.
        /// </summary>
        private void Egg_OnStateChanged(Egg egg, Egg.eState from, Egg.eState to)
        {
            _OnEggStateChanged?.Invoke(this, from, to);
        }

        private void Egg_OnCraftingIngredientChanged(Egg egg, Egg.eCraftingIngredient ingredient, int newValue)
        {
            _OnCraftingIngredientChanged?.Invoke(this, ingredient, newValue);
        }

        private void Egg_OnCraftingIngredientAdded(Egg egg, Egg.eCraftingIngredient ingredient, int amount)
        {
            _OnCraftingIngredientAdded?.Invoke(this, ingredient, amount);
        }

        private void Egg_OnHatched(Egg egg)
        {
            _OnEggHatched?.Invoke(this);
        }

        private void Egg_OnNomballIDChanged(Egg egg)
        {
            _OnEggNomballIDChanged?.Invoke(this);
        }

        private void Egg_OnCleanedUp(Egg egg)
        {
            _OnEggCleanedUp?.Invoke(this);
        }

        private Egg _egg;
        private bool _isInCraftingMode;
    }
}
