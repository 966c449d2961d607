/*
 * Runs the hat-spell button. It listens for OmNomController hat assignments and shows the hat's
 * icon for premium hats, or a plus or default icon otherwise. A press with no premium hat opens
 * the customise popup. With a premium hat, a press casts the spell mapped from the hat type and
 * remembers that spell instance. Each frame the button shows the remembered spell's active or
 * cooldown progress as an image fill. It also eases back two pop scales that are bumped when a
 * cooldown finishes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpellOmNomSlot : MonoBehaviour
{
    #region Static Variables
    private const string DEBUG_LOG_PREFIX = "[SpellOmNomSlot] ";
    #endregion

    #region Variables
    [SerializeField]
    private Animation _animation;
    [SerializeField]
    private Image _hatIcon;

    [SerializeField]
    private GameObject _plusIcon;

    [SerializeField]
    private GameObject _defaultHatIcon;

    [SerializeField]
    private Image _coolDownFillImage;
    [SerializeField]
    private RectTransform _spellIconRectTransform;
    [SerializeField]
    private RectTransform _borderRectTransform;

    /// <summary>
    /// Set only when a spell is cast from this button, so the cooldown display stays idle until the
    /// first cast.
    /// </summary>
    private SpellBase _spell;
    private Hat _currentHat;

    /// <summary>
    /// Pop scales that decay to 1 in Update. For example, 1.4 at 3 per second returns to 1 in about
    /// 0.13 s.
    /// </summary>
    private float _spellIconScale;
    private float _borderScale;
    #endregion

    #region Properties
    public bool _pHasIsPremium
    {
        get
        {
            return _currentHat != null && _currentHat._pIsPremium;
        }
    }
    #endregion

    #region MonoBehaviour
    void Awake()
    {
        // Subscribes to a static event. OnDestroy removes the handler.
        OmNomController._OnHatAssigned += OnHatAssigned;
        _spellIconScale = 1f;
        _borderScale = 1f;
    }

    void Update()
    {
        UpdateCoolDown();

        if (_spellIconRectTransform != null)
        {
            // Mathf.Max stops the decay at normal size.
            _spellIconScale = Mathf.Max(_spellIconScale - Time.deltaTime * 3f, 1f);

            _spellIconRectTransform.localScale = new Vector3(_spellIconScale, _spellIconScale, _spellIconScale);
        }

        if (_borderRectTransform != null)
        {
            // Starting from 1.6 and falling at 2.8 per second, the border is back to 1 in about
            // 0.21 s.
            _borderScale = Mathf.Max(_borderScale - Time.deltaTime * 2.8f, 1);

            _borderRectTransform.localScale = new Vector3(_borderScale, _borderScale, _borderScale);
        }
    }
    #endregion

    #region Methods
    private void OnHatAssigned( Hat hat )
    {
        // Null and non-premium hats count as no hat, so a later press opens the customise popup
        // instead of casting.
        if (hat == null || !hat._pIsPremium)
        {
            ShowDefault();
            _currentHat = null;
            return;
        }

        // Catch the current.
        _currentHat = hat;

        // _currentHat was just set to a premium hat, so this check passes and the hat sprite
        // replaces the plus and default icons.
        if (_pHasIsPremium)
        {
            if (_plusIcon != null)
            {
                _plusIcon.SetActive(false);
            }

            if (_hatIcon != null)
            {
                _hatIcon.gameObject.SetActive(true);
                _hatIcon.sprite = _currentHat._pSprite;
            }

            if (_defaultHatIcon != null)
            {
                _defaultHatIcon.SetActive(false);
            }
        }
        else
        {
            ShowDefault();
        }
    }

    private void ShowDefault()
    {
        if (_plusIcon != null)
        {
            _plusIcon.SetActive(true);
        }

        if (_hatIcon != null)
        {
            _hatIcon.gameObject.SetActive(false);
        }

        if (_defaultHatIcon != null)
        {
            _defaultHatIcon.SetActive(true);
        }
    }

    /// <summary>
    /// Update cool down fill.
    /// </summary>
    private void UpdateCoolDown()
    {
        if (_coolDownFillImage == null)
        {
            return;
        }

        if (_spell == null)
        {
            return;
        }

        // Current state.
        if (_spell._pHasDuration
            && _spell._pIsActive)
        {
            // A running timed spell drains the fill: fill is 1 minus its active progress. The cast
            // to SpellTimed relies on _pHasDuration being true only for such spells.
            _coolDownFillImage.fillAmount = 1f - ((SpellTimed)_spell)._pActivePeriodNormalised;
        }
        else
        {
            float prevFillAmount = _coolDownFillImage.fillAmount;

            _coolDownFillImage.fillAmount = _spell._pCoolDownPeriodNormalised;

            // Fires on the frame the cooldown fill first reaches zero, which pops the icon and
            // border. A fill that stays at zero does not retrigger it.
            if (_coolDownFillImage.fillAmount <= 0 && prevFillAmount > 0f)
            {
                _spellIconScale = 1.4f;
                _borderScale = 1.6f;
            }
        }
    }
    #endregion

    #region Protected Methods
    public void BtnOnPressed()
    {
        // The castability check applies only once a spell has been cast from here. The first press
        // with a hat skips it.
        if (_currentHat != null && _spell != null)
        {
            if (!_spell._pCanBeCast)
            {
                return;
            }
        }

        if (ControllerSpells._pInstance != null && ControllerSpells._pInstance._pSpellCastIsBlocked)
        {
            return;
        }

        // Animate the button
        if (_animation != null)
        {
            _animation.Rewind();
            _animation.Play("ButtonClick");
        }

        // If no hat equipped then open the custom screen.
        if (_currentHat == null)
        {
            // With no customise screen instance, the press only plays the click animation.
            if (Screen_Customise._pInstance != null)
            {
                // Find right screen.
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_Customise._pInstance, null, null);
            }
            return;
        }

        if (OmNomController._pInstance == null)
        {
            return;
        }

        if (OmNomController._pInstance._pActorOmNom == null)
        {
            return;
        }

        // The actor's current position is passed to the spell as its only argument.
        Vector3 currentPos = OmNomController._pInstance._pActorOmNom._pPosition;

        // The spell instance is stored before casting so UpdateCoolDown can track it. Hat types
        // without a case cast nothing.
        switch (_currentHat._pType)
        {
            case Hat.eHatType.CAT:
                _spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.CATS_SPEED);
                ControllerSpells.CastSpell(ControllerSpells.eSpells.CATS_SPEED, new object[] { currentPos });
                break;

            case Hat.eHatType.CROWN:
                _spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.KINGS_GIFT);
                ControllerSpells.CastSpell(ControllerSpells.eSpells.KINGS_GIFT, new object[] { currentPos });
                break;

            case Hat.eHatType.FARMER:
                _spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.HARVEST_TIME);
                ControllerSpells.CastSpell(ControllerSpells.eSpells.HARVEST_TIME, new object[] { currentPos });
                break;

            case Hat.eHatType.FRUIT:
                _spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.FRUIT_PARTY);
                ControllerSpells.CastSpell(ControllerSpells.eSpells.FRUIT_PARTY, new object[] { currentPos });
                break;

            case Hat.eHatType.MAGICIAN:
                _spell = ControllerSpells.GetSpellInstance(ControllerSpells.eSpells.MAGICIAN);
                ControllerSpells.CastSpell(ControllerSpells.eSpells.MAGICIAN, new object[] { currentPos });
                break;
        }
    }
    #endregion

    void OnDestroy()
    {
        // The handler is removed only while an OmNomController instance exists.
        if (OmNomController._pInstance != null)
        {
            OmNomController._OnHatAssigned -= OnHatAssigned;
        }
    }
}
