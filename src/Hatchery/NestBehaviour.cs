/*
 * Keeps one nest's scene objects in step with a bound Nest model. Assigning _pNest moves the event
 * subscriptions from the old model to the new one and redraws. After that, the nest's events
 * either redraw everything through Refresh or push single changes straight to the dust egg and the
 * egg animation. Start draws once and, in the egg maker location, may claim this nest for the egg
 * maker screen. OnDestroy unbinds so the model stops calling into a destroyed object.
 */
using UnityEngine;

namespace Hatchery
{
    /// <summary>
    /// The scene view of one nest in the NestCarousel: shows the bound Nest as locked, empty or holding
    /// an egg (crafting dust egg, brooding, ready, hatched), tints the dust egg by its ingredients, and
    /// holds the two camera points the carousel eases to.
    /// </summary>
    public class NestBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Clip names played on _animEgg when an egg becomes ready and when it hatches.
        /// </summary>
        private const string ANIM_NAME__EGG_READY = "EggReadyToHatch";
        private const string ANIM_NAME__EGG_HATCH = "EggHatch";

        [SerializeField] private Transform _camPosOverview;
        [SerializeField] private Transform _camPosCrafting;

        [SerializeField] private GameObject _goLocked;
        [SerializeField] private GameObject _goUnlocked;
        [SerializeField] private GameObject _goEggBrooding;
        [SerializeField] private GameObject _goEggReady;
        [SerializeField] private GameObject _goEggHatched;
        [SerializeField] private Animation _animEgg;

        /// <summary>
        /// The crafting egg; found among the children when not set.
        /// </summary>
        [SerializeField] private DustEggBehaviour _dustEgg;

        private Nest _nest;

        public Transform _pCamPos_Overview
        {
            get { return _camPosOverview; }
        }

        public Transform _pCamPos_Crafting
        {
            get { return _camPosCrafting; }
        }

        /// <summary>
        /// Binding a nest listens to it and shows it at once; null unbinds and shows nothing.
        /// </summary>
        public Nest _pNest
        {
            get { return _nest; }
            set
            {
                // Rebinding the same nest is skipped, so its handlers are not detached and
                // re-attached and no extra redraw happens.
                if (_nest == value)
                {
                    return;
                }

                // The old nest is detached before the field changes, since SetNestHasCallbacks
                // works on whichever nest it is given.
                SetNestHasCallbacks(_nest, false);
                _nest = value;
                SetNestHasCallbacks(_nest, true);

                Refresh();
            }
        }

        protected void Awake()
        {
            if (_dustEgg == null)
            {
                // Inactive children are searched too, because Refresh hides the dust egg object
                // whenever the egg is not crafting.
                _dustEgg = GetComponentInChildren<DustEggBehaviour>(true);
            }
        }

        protected void Start()
        {
            // The first draw happens before the offer, which may switch the nest into crafting
            // mode.
            Refresh();
            OfferNestToEggMaker();
        }

        protected void OnDestroy()
        {
            // Going through the setter detaches every handler from the nest and hides all visuals.
            _pNest = null;
        }

        /// <summary>
        /// In the egg maker location the first unlocked nest that is empty or still crafting is selected,
        /// put in crafting mode (which gives an empty nest a new CRAFTING egg) and its egg handed to the
        /// egg maker screen.
        /// </summary>
        private void OfferNestToEggMaker()
        {
            if (_nest == null || _nest._pIsLocked)
            {
                return;
            }

            // Once a nest has handed a non-null egg to the screen, this guard stops every later
            // nest's Start from taking over.
            if (ScreenEggMaker._pInstance == null || ScreenEggMaker._pInstance._pEgg != null)
            {
                return;
            }

            if (ControllerLocation._pLocationCurrent != ControllerLocation.eLocation.EGG_MAKER)
            {
                return;
            }

            // An empty nest or one still crafting qualifies; brooding, ready or hatched eggs do
            // not.
            if (_nest._pEgg != null && _nest._pEgg._pState != Egg.eState.CRAFTING)
            {
                return;
            }

            if (NestCarousel._pInstance != null)
            {
                NestCarousel._pInstance._pSelectedNestIndex = _nest._pID;
            }

            _nest._pIsInCraftingMode = true;
            // The egg is read only after crafting mode is switched on, so the screen gets whatever
            // egg the nest holds after that switch.
            ScreenEggMaker._pInstance._pEgg = _nest._pEgg;
        }

        private void SetNestHasCallbacks(Nest nest, bool hasCallbacks)
        {
            if (nest == null)
            {
                return;
            }

            // Every handler is removed first, so calling this twice with true leaves one
            // subscription per event rather than two.
            nest._OnUnlocked                   -= Nest_OnChanged;
            nest._OnEggSet                     -= Nest_OnChanged;
            nest._OnDustEggCreated             -= Nest_OnChanged;
            nest._OnEggCleanedUp               -= Nest_OnChanged;
            nest._OnEggStateChanged            -= Nest_OnEggStateChanged;
            nest._OnCraftingIngredientChanged  -= Nest_OnCraftingIngredientChanged;
            nest._OnCraftingIngredientAdded    -= Nest_OnCraftingIngredientAdded;
            nest._OnEggHatched                 -= Nest_OnEggHatched;

            if (hasCallbacks)
            {
                nest._OnUnlocked                   += Nest_OnChanged;
                nest._OnEggSet                     += Nest_OnChanged;
                nest._OnDustEggCreated             += Nest_OnChanged;
                nest._OnEggCleanedUp               += Nest_OnChanged;
                nest._OnEggStateChanged            += Nest_OnEggStateChanged;
                nest._OnCraftingIngredientChanged  += Nest_OnCraftingIngredientChanged;
                nest._OnCraftingIngredientAdded    += Nest_OnCraftingIngredientAdded;
                nest._OnEggHatched                 += Nest_OnEggHatched;
            }
        }

        private void Nest_OnChanged(Nest nest)
        {
            Refresh();
        }

        private void Nest_OnEggStateChanged(Nest nest, Egg.eState from, Egg.eState to)
        {
            // Redrawing first activates the ready-state object before its animation is played.
            Refresh();

            if (to == Egg.eState.READY_TO_HATCH)
            {
                _animEgg?.Play(ANIM_NAME__EGG_READY);
            }
        }

        private void Nest_OnCraftingIngredientChanged(Nest nest, Egg.eCraftingIngredient ingredient, int newValue)
        {
            if (_dustEgg == null)
            {
                return;
            }

            // Only the changed channel is updated, without a full Refresh; ingredients other than
            // these three are ignored.
            switch (ingredient)
            {
                case Egg.eCraftingIngredient.LOVE: _dustEgg._pClicksL = newValue; break;
                case Egg.eCraftingIngredient.HAPPINESS: _dustEgg._pClicksH = newValue; break;
                case Egg.eCraftingIngredient.SILLINESS: _dustEgg._pClicksS = newValue; break;
            }
        }

        private void Nest_OnCraftingIngredientAdded(Nest nest, Egg.eCraftingIngredient ingredient, int amount)
        {
            _dustEgg?.PlayFX(ingredient);
        }

        private void Nest_OnEggHatched(Nest nest)
        {
            // The hatched visual is switched on before the hatch clip starts.
            Refresh();
            _animEgg?.Play(ANIM_NAME__EGG_HATCH);
        }

        /// <summary>
        /// Shows the one visual that matches the nest and its egg; the dust egg takes the egg's clicks.
        /// </summary>
        private void Refresh()
        {
            bool unlocked = _nest != null && _nest._pIsUnlocked;
            Egg egg = _nest?._pEgg;
            // With no nest or no egg the state is UNDEFINED, so no egg visual is shown. For
            // example, an unlocked nest with a BROODING egg leaves only _goUnlocked and
            // _goEggBrooding active.
            Egg.eState state = egg != null ? egg._pState : Egg.eState.UNDEFINED;

            // The locked visual needs a bound nest, so an unbound behaviour shows nothing at all.
            SetActive(_goLocked, _nest != null && !unlocked);
            SetActive(_goUnlocked, unlocked);
            SetActive(_goEggBrooding, state == Egg.eState.BROODING);
            SetActive(_goEggReady, state == Egg.eState.READY_TO_HATCH);
            SetActive(_goEggHatched, state == Egg.eState.HATCHED);

            if (_dustEgg != null)
            {
                bool crafting = state == Egg.eState.CRAFTING;
                SetActive(_dustEgg.gameObject, crafting);

                // Crafting can only be true when egg is non-null, so these reads are guarded by
                // the state check.
                if (crafting && _dustEgg._pClicksL != egg._pClicksLove) _dustEgg._pClicksL = egg._pClicksLove;
                if (crafting && _dustEgg._pClicksH != egg._pClicksHappiness) _dustEgg._pClicksH = egg._pClicksHappiness;
                if (crafting && _dustEgg._pClicksS != egg._pClicksSilliness) _dustEgg._pClicksS = egg._pClicksSilliness;
            }
        }

        private static void SetActive(GameObject go, bool active)
        {
            // A null object is ignored, and SetActive is not called when the object is already in
            // the wanted state.
            if (go != null && go.activeSelf != active)
            {
                go.SetActive(active);
            }
        }
    }
}
