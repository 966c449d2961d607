/*
 * Shows a bouncing totem whose visibility and clickability follow
 * ControllerTotem._pIsTotemAvailable, checked every frame in Update. SetState moves the fill level
 * forward by firing Animator triggers, while Unlock and OnSceneChange replay the triggers up to
 * the stored level so the animation can catch up. OnMouseDown passes several gates and a
 * three-second cooldown, raises the static _OnInteract callback, and only when unlocked plays
 * effects and spawns coin rewards scaled by the current state.
 */
using UnityEngine;

/// <summary>
/// These totems spawn on top of a merge slot target on a free coin spot to draw the player's attention to fill that merge slot with a generator
/// They bounce upwards once in a while
/// On click or touch they fill with gold
/// </summary>
public class Totem : MonoBehaviour
{
    // ----------------------------------------------------------------
    //  MEMBERS
    // ----------------------------------------------------------------

    [SerializeField] GameObject _totemFull;
    [SerializeField] ParticleSystem _pfxCollect;

    /// <summary>
    /// Recomputed each frame in Update, so a click only counts while the totem is available.
    /// </summary>
    bool _interactible;
    bool _unlocked;
    /// <summary>
    /// Counts down in Update; while above zero, clicks are ignored.
    /// </summary>
    float _timeTillInteractValid;

    Animator _anims;
    BoxCollider _collider;

    const string		ANIM_TRIGGER_RISE = "Enter";
    /// <summary>
    /// Indexed by the integer value of eTotemState, so index 0 is the reset trigger and the enum
    /// order must match this array.
    /// </summary>
    readonly string[] 	ANIM_TRIGGER_LOOKUP = { "ResetToZero", "GoldStored_1", "GoldStored_2", "GoldStored_3", "GoldStored_4" };

    const float         TIME_DEBOUNCE_INTERACTION = 3.0f;

    GameDefines.eTotemState _stateCurrent = GameDefines.eTotemState.RESET;
    public GameDefines.eTotemState _pStateCurrent { get { return _stateCurrent; } }

    /// <summary>
    /// Static, so it fires for a click on any totem and is never cleared here.
    /// </summary>
    public static System.Action _OnInteract;

    // ----------------------------------------------------------------
    //  MONOBEHAVIOURS
    // ----------------------------------------------------------------

    void Awake()
    {
        if (_totemFull != null)
        {
            _anims = _totemFull.GetComponent<Animator>();
        }

        _timeTillInteractValid = 0.0f;
        _collider = GetComponent<BoxCollider>();
    }

    // --------------------------------------------------------------
    void Start()
    {

    }

    // ------------------------------------------------------------------
    void Update()
    {
        // The object, collider and flag are only changed when they differ, so calling this every
        // frame does no needless toggling.
        if (!ControllerTotem._pIsTotemAvailable)
        {
            if (_totemFull.activeInHierarchy)
            {
                _totemFull.SetActive(false);
            }

            if (_collider != null && (_collider.enabled == true))
            {
                _collider.enabled = false;
            }

            _interactible = false;
        }
        else
        {
            if (!_totemFull.activeInHierarchy)
            {
                _totemFull.SetActive(true);
            }

            if (_collider != null && (_collider.enabled == false))
            {
                _collider.enabled = true;
            }

            _interactible = true;
        }

        if(_timeTillInteractValid > 0)
        {
            _timeTillInteractValid -= Time.deltaTime;
        }
    }

    // ------------------------------------------------------------------
    void OnMouseDown()
    {
        if (!_interactible)
        {
            return;
        }

        if(_timeTillInteractValid > 0)
        {
            return;
        }

        if(!ScreenHelper._pHudOnTop)
        {
            return;
        }

        // During the tutorial, clicks only pass at the totem stage.
        if (ControllerFtue._pFtueActive && ControllerFtue._pFtueStage != ControllerFtue.eFtueStage.TOTEM)
        {
            return;
        }

        // The cooldown starts before the unlocked check, so clicks on a locked totem also start
        // it.
        _timeTillInteractValid = TIME_DEBOUNCE_INTERACTION;

        if (_OnInteract != null)
        {
            _OnInteract();
        }

        if (_unlocked)
        {
            if (_pfxCollect != null)
            {
                _pfxCollect.Play();
            }

            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess"); // deep copper clinks
            }

            Vector2 posEvent = RectTransformUtility.WorldToScreenPoint(Camera.main, transform.position);

            ScreenInRoom._pInstance.CreateUIRewardFX(posEvent, ScreenInRoom.eUIRewardType.COINS);

            // Spawns (state + 1) * 3 coins; for example, a state with integer value 2 gives 9.
            for (int i = 0; i < ((((int)_stateCurrent)+1) * 3); i++)
            {
                ScreenInRoom._pInstance.CreateUIReward(posEvent, ScreenInRoom.eUIRewardType.COINS, ScreenInRoom.eUIRewardMovement.EXPLODE);
            }
        }
    }

    // --------------------------------------------------------------
    public void Unlock(bool unlock)
    {
        _unlocked = unlock;

        if (_anims != null)
        {
            if (_stateCurrent > GameDefines.eTotemState.RESET)
            {
                // Fires every fill trigger from LEVEL_1 up to the current state so the Animator
                // reaches the stored level.
                for (GameDefines.eTotemState i = GameDefines.eTotemState.LEVEL_1; i <= _stateCurrent; i++)
                {
                    _anims.SetTrigger(ANIM_TRIGGER_LOOKUP[(int)i]);
                }
            }
        }
    }

    // ------------------------------------------------------------
    public void SetState(GameDefines.eTotemState newState)
    {
        int newStateAsInt = (int)newState;
        int currentStateAsInt = (int)_stateCurrent;

        if (_anims != null)
        {
            if (newState == GameDefines.eTotemState.RESET)
            {
                _anims.SetTrigger(ANIM_TRIGGER_LOOKUP[(int)GameDefines.eTotemState.RESET]);
            }
            else if (newState <= _stateCurrent)
            {
                // Going down to a non-reset level does nothing; with an Animator present, the
                // stored state stays unchanged.
                return;
            }
            else if (newState == (_stateCurrent+1))
            {
                _anims.SetTrigger(ANIM_TRIGGER_LOOKUP[newStateAsInt]);
            }
            else
            {
                // The loop starts at the current state, so that trigger fires again; for example,
                // going from 1 to 3 fires GoldStored_1, GoldStored_2 and GoldStored_3.
                for (int i = currentStateAsInt; i <= newStateAsInt; i++)
                {
                    _anims.SetTrigger(ANIM_TRIGGER_LOOKUP[i]);
                }
            }
        }

        // Without an Animator, any newState is stored, including lower ones.
        _stateCurrent = newState;
    }

    // --------------------------------------------------------------
    public void OnSceneChange()
    {
        if (_anims != null)
        {
            // Plays the rise trigger first, then replays the fill triggers on top of it.
            _anims.SetTrigger(ANIM_TRIGGER_RISE);

            if (_stateCurrent > GameDefines.eTotemState.RESET)
            {
                for (GameDefines.eTotemState i = GameDefines.eTotemState.LEVEL_1; i <= _stateCurrent; i++)
                {
                    _anims.SetTrigger(ANIM_TRIGGER_LOOKUP[(int)i]);
                }
            }
        }
    }
}
