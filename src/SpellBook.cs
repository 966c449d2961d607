/*
 * Drives the slide-in spell bar and an optional vertical menu. Each has a target open time of 0 or
 * 1, and a current time that Update eases toward it every frame. The current time is fed through
 * _openCurve to place the RectTransform between its closed and open coordinates. Taps toggle the
 * target, play sounds and haptics, and raise the static _OnSpellBookOpen event when opening. A
 * static _instance gives other code ForceOpenBook and _pIsBookOpen.
 */
using UnityEngine;
using System;
using UnityEngine.UI;



public class SpellBook : MonoBehaviour
{
    #region Variables

    private const float SPEED_SLIDE = 2000f;

    static public SpellBook _instance;

    /// <summary>
    /// Raised from OnSpellBookTap only on a closed-to-open toggle, before the target open time
    /// flips.
    /// </summary>
    static public Action _OnSpellBookOpen;

    [SerializeField]
    private bool _showVerticalMenu;
    [SerializeField]
    private bool _showHorizontalMenu = true;

    /// <summary>
    /// Anchored x positions for the two ends. The curve output scales the distance between them.
    /// </summary>
    public float _xPosClosed;
    public float _xPosOpen;

    public float _yPosClosed;
    public float _yPosOpen;
   
    public AnimationCurve _openCurve;
    public RectTransform _sliderRect;
    public SpellSlot[] _spellSlots;

    public RectTransform _menuSliderRect;

    [SerializeField]
    private HorizontalLayoutGroup _layoutGroup;
    [SerializeField]
    private GameObject _customiseButton;

    /// <summary>
    /// Target open time, 0 for closed and 1 for open. _openTimeActual chases it in UpdateSlidePos.
    /// </summary>
    private float _openTimeDesired;
    private float _openTimeActual;

    private float _openTimeDesiredMenu;
    private float _openTimeActualMenu;

    private Vector2 _dummyVec2;
    private Vector2 _dummyVec2Menu;

    private Animation _animation;

    #endregion

    #region Properties

    static public bool _pIsBookOpen
    {
        get
        {
            if (_instance == null)
            {
                return false;
            }
            return _instance._pIsOpen;
        }
    }

    public bool _pIsOpen
    {
        get
        {
            // Compares the target, not the animated value, so this reads true as soon as opening
            // starts.
            return _openTimeDesired == 1.0f;
        }
    }
    #endregion

    #region Public Methods

    static public void ForceOpenBook()
    {
        if (_instance == null)
        {
            return;
        }

        // Snaps both times to 1 and places the slider at once, with no easing. The vertical menu's
        // times are left as they were.
        _instance._openTimeDesired = 1f;
        _instance._openTimeActual = _instance._openTimeDesired;

        if (_instance._sliderRect != null)
        {
            float diffPos = _instance._xPosOpen - _instance._xPosClosed;

            _instance._dummyVec2 = _instance._sliderRect.anchoredPosition;
            _instance._dummyVec2.x = _instance._xPosClosed + (_instance._openCurve.Evaluate(_instance._openTimeActual) * diffPos);
            _instance._sliderRect.anchoredPosition = _instance._dummyVec2;
        }
    }
    #endregion

    #region MonoBehaviour Methods
    void Awake()
    {
        // Assigned unconditionally, so the most recently awakened book wins. OnDestroy clears it
        // only if it still points here.
        _instance = this;

        _animation = GetComponent<Animation>();

        _openTimeDesired = 0f;

        if (_spellSlots != null)
        {
            for (int i = 0; i < _spellSlots.Length; i++)
            {
                if (_spellSlots[i] == null)
                {
                    continue;
                }

                // Gives each slot a back-reference to this book. Null entries in the array are
                // skipped.
                _spellSlots[i]._pSpellBook = this;
            }
        }

        SetUpSpellBar();
    }


    public void SetUpSpellBar()
    {
        // The layout changes only when both GameData and the layout group exist. Otherwise the
        // serialized values stay. The customise branch also turns on the vertical menu.
        if (GameData._pInstance != null && _layoutGroup != null)
        {
            if (GameData._pInstance._omNomActive && GameData._pInstance._pCustomisationActive)
            {
                _layoutGroup.spacing = 10;
                _layoutGroup.padding = new RectOffset(160, 0, 3, 0);
                _customiseButton.SetActive(true);
                _showVerticalMenu = true;
            }
            else
            {
                _layoutGroup.spacing = 45;
                _layoutGroup.padding = new RectOffset(175, 0, 3, 0);
                _customiseButton.SetActive(false);
                _showVerticalMenu = false;
            }
        }
    }

    

    void Start ()
    {
		
	}
	

	void Update ()
    {
        UpdateSlidePos();
	}

    void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
    #endregion

    #region Private Methods
    private void UpdateSlidePos()
    {
        if (_showHorizontalMenu && _sliderRect != null)
        {
            float diffPos = _xPosOpen - _xPosClosed;
            // Move open/close state over time.
            _openTimeActual = Mathf.MoveTowards(_openTimeActual, _openTimeDesired, Time.deltaTime * 1.5f);
            _dummyVec2 = _sliderRect.anchoredPosition;
            _dummyVec2.x = _xPosClosed + (_openCurve.Evaluate(_openTimeActual) * diffPos);
            _sliderRect.anchoredPosition = _dummyVec2;
        }

        if (_showVerticalMenu && _menuSliderRect != null)
        {
            float diffPos = _yPosOpen - _yPosClosed;
            // The vertical menu uses the same curve and speed on the y axis. Its timing follows
            // _openTimeDesiredMenu, which the tap and close handlers keep equal to the horizontal
            // target.
            _openTimeActualMenu = Mathf.MoveTowards(_openTimeActualMenu, _openTimeDesiredMenu, Time.deltaTime * 1.5f);
            _dummyVec2Menu = _menuSliderRect.anchoredPosition;
            _dummyVec2Menu.y = _yPosClosed + (_openCurve.Evaluate(_openTimeActualMenu) * diffPos);
            _menuSliderRect.anchoredPosition = _dummyVec2Menu;
        }
    }
    #endregion

    #region Button Methods
    public void OnSpellBookTap()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SPELLS))
        {
            return;
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiConfirm", 0f, null);
            // _pIsOpen is read before the toggle below, so a closed book plays the open sound.
            SoundFacade._pInstance.PlayOneShotSFX(_pIsOpen ? "GuiSpellClose" : "GuiSpellOpen", 0.1f, null);
        }

        if (!_pIsOpen && _OnSpellBookOpen != null)
        {
            _OnSpellBookOpen();
        }

        // Flips the target. The menu target is copied from it so both parts slide together.
        _openTimeDesired = _pIsOpen ? 0f : 1f;
        _openTimeDesiredMenu = _openTimeDesired;

        if (_animation != null)
        {
            _animation.Rewind();
            _animation.Play();
        }

        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void SpellBookClose()
    {
        // Closes without any permission check or sound. Only the haptic plays.
        _openTimeDesired = 0f;
        _openTimeDesiredMenu = 0f;

        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }
    #endregion
}
