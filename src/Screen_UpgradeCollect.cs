/*
 * Shows a collected upgrade with its icon, level and description, fading in on show and out after
 * Collect is pressed. Initialise fills the panel from ControllerUpgrades' sorted list by index.
 * OnShowScreen starts the fade-in, the star particles and the intro animation, and
 * OnCollectPressed starts the fade-out after the button animation and raises _OnCollectPressed.
 * Update spins the two ray images and calls EndFlow once the panel has faded out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Screen_UpgradeCollect : ScreenBaseProject
{
    private static Screen_UpgradeCollect _instance;

    //##################################################
    // SERIALIZED FIELDS
    
    [SerializeField]
    private CanvasGroup _containerCanvasGroup;

    [SerializeField]
    private Image _upgradeImage;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeLevel;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _upgradeDiscountAmountText;

    [SerializeField]
    private RectTransform _rays1Rect;

    [SerializeField]
    private RectTransform _rays2Rect;

    [SerializeField]
    private Animation _btnCollectAnim;

    [SerializeField]
    private Animation _animation;

    [SerializeField]
    private ParticleSystem _pfxStars;

    [Header("Upgrade Icon Sprites")]
    public Sprite _upgradeIconTastySprite;
    public Sprite _upgradeIconDiscountSprite;
    public Sprite _upgradeIconIdleGatheringSprite;
    public Sprite _upgradeIconIdleStorageSprite;
    public Sprite _upgradeIconDoubleGoldSprite;

    //##################################################
    // PRIVATE FIELDS
    
    private bool _showScreen;

    private float _fadeDelay;

    private float _rotateSpeed = 50f;

    //##################################################
    // PROPERTIES

    public static Screen_UpgradeCollect _pInstance
    {
        get { return _instance; }
    }

    //##################################################
    // PUBLIC EVENTS

    public static Action _OnCollectPressed;

    //##################################################
    // PROTECED / MONOBEHAVIOUR METHODS

    protected override void Awake()
    {
        base.Awake();

        // ASSIGN

        _instance = this;

        // RESET

        if (_pfxStars != null)
        {
            // Particles are hidden and stopped on wake, so they play only once OnShowScreen starts
            // them.
            _pfxStars.gameObject.SetActive(false);
            _pfxStars.Stop();
        }
    }

    /// <summary>
    /// id indexes ControllerUpgrades._pSortedUpgradeList, and that same entry supplies the
    /// description, level and type.
    /// </summary>
    public void Initialise(int id)
    {
        // Hidden first so that only the discount case shows it; otherwise a discount label from an
        // earlier upgrade would stay visible.
        _upgradeDiscountAmountText.gameObject.SetActive(false);

        // UPGRADE DESCRIPTION

        _upgradeText.text = LocalisationController._pInstance?.GetUpgradeDescription(ControllerUpgrades._pSortedUpgradeList[id]);

        // UPGRADE LEVEL

        string lvl = LocalisationFacade.Instance?.GetString("UPGRADE_LEVEL");
        // Falls back to Lvl when localisation is missing or has no entry.
        if (string.IsNullOrEmpty(lvl))
        {
            lvl = "Lvl";
        }

        // Levels are stored from zero and shown from one: a stored level of 2 displays as Lvl 3.
        _upgradeLevel.text = (lvl + " " + (ControllerUpgrades._pSortedUpgradeList[id]._pUpgradeLevel + 1)).ToString();

        // UPGRADE TYPE

        switch (ControllerUpgrades._pSortedUpgradeList[id]._pUpgradeType)
        {
            case Upgrade.eUpgradeType.TASTY:
                {
                    _upgradeImage.sprite = _upgradeIconTastySprite;
                    break;
                }
            case Upgrade.eUpgradeType.DISCOUNT:
                {
                    _upgradeDiscountAmountText.gameObject.SetActive(true);
                    // The level amount is truncated to int before formatting and prefixed with a
                    // minus sign, so an amount of 15.7 is passed as 15.
                    _upgradeDiscountAmountText.text = "-" + GameDefines.GlobalDefines.PercentageToFormattedString((int)ControllerUpgrades._pSortedUpgradeList[id]._pUpgradeLevelAmount);

                    _upgradeImage.sprite = _upgradeIconDiscountSprite;
                    break;
                }
            case Upgrade.eUpgradeType.IDLE_GATHERING:
                {
                    _upgradeImage.sprite = _upgradeIconIdleGatheringSprite;
                    break;
                }
            case Upgrade.eUpgradeType.IDLE_STORAGE:
                {
                    _upgradeImage.sprite = _upgradeIconIdleStorageSprite;
                    break;
                }
            case Upgrade.eUpgradeType.DOUBLE_GOLD:
                {
                    _upgradeImage.sprite = _upgradeIconDoubleGoldSprite;
                    break;
                }
        }
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        _showScreen = true;

        // SETUP
        
        if (_containerCanvasGroup != null)
        {
            _containerCanvasGroup.alpha = 0.0f;
        }
        
        // FX
        
        if (_pfxStars != null)
        {
            _pfxStars.gameObject.SetActive(true);
            _pfxStars.Play();
        }
        
        if (_animation != null)
        {
            _animation.Play("UpgradeCollect");
        }
    }

    protected override void Update()
    {
        base.Update();

        // ROTATE
        
        if (_rays1Rect != null)
        {
            // The rays turn in opposite directions, the first at 50 degrees per second and the
            // second at half that speed.
            _rays1Rect.Rotate(0.0f, 0.0f, _rotateSpeed * Time.deltaTime);
        }

        if (_rays2Rect != null)
        {
            _rays2Rect.Rotate(0.0f, 0.0f, -_rotateSpeed * 0.5f * Time.deltaTime);
        }
        
        // FADE
        
        if (_containerCanvasGroup != null)
        {
            if (_showScreen)
            {
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                // Waits for the collect button's animation, then fades at 4 alpha per second
                // (about a quarter second) and calls EndFlow when alpha is near zero.
                _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);

                if (_fadeDelay == 0.0f)
                {
                    _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                    if (MathProject.Approximately(_containerCanvasGroup.alpha, 0.0f))
                    {
                        EndFlow();
                    }
                }
            }
        }
    }

    //##################################################
    // BUTTON CALLBACKS

    public void OnCollectPressed()
    {
        // Ignores every tap after the first, so the event fires once per showing.
        if (!_showScreen)
        {
            return;
        }

        // START FADE OUT
        
        _showScreen = false;
        _fadeDelay = PlayButtonAnimation(_btnCollectAnim);

        // BUTTON S.F.X

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        }

        // CALLBACKS

        if (_OnCollectPressed != null)
        {
            _OnCollectPressed();
        }
    }
}
