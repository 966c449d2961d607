/*
 * Drives the main room HUD. It runs as a singleton screen that redraws its widgets every frame
 * from game controllers and feature permissions. Update calls a fixed list of Update* methods, and
 * each one writes text, sprites or active states only when the new value differs from the current
 * one. Button handlers first check a permission and whether the HUD is on top, then open a popup
 * overlay, play a sound and a haptic, and raise a static event. Other code calls in to fly reward
 * icons to their counters, play collect pulses and start the double-reward ad timer. The remaining
 * seconds of that timer are saved to PlayerPrefs on quit and restored on the first show of the
 * session.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using PrinoLix;

public class ScreenInRoom : ScreenBaseProject
{
    /// <summary>
    /// Minimum gap in seconds between quick-buy presses before the shop can be opened again.
    /// OnBtnQuickPurchase records the time of every permitted press, so tapping faster than every
    /// 0.5 s keeps the shop from opening.
    /// </summary>
    private const float TIME_DEBOUNCE_QUICK_BUY = 0.5f;
    /// <summary>
    /// Clip names on _btnSpeedBuffAnim. The idle clip is started by StartSpeedBoostIdleAnim and the
    /// click clip by OnBtnSpeedBuff. Both are stopped and rewound before playing so that they start
    /// from their first frame.
    /// </summary>
    private const string SPEED_BOOST_ANIM_IDLE = "SpeedBoostButtonIdle";
    private const string SPEED_BOOST_ANIM_CLICK = "ButtonClick";

    /// <summary>
    /// Animation data to be played on the ad gift icon on the progress bar when it is ready to be claimed
    /// </summary>
    private const string AD_GIFT_READY_ANIMATION = "AdGiftReady";
    /// <summary>
    /// Clip played on _adGiftAnimation by ShowFreeGiftAwardedEffect. It is rewound first, so
    /// back-to-back awards restart the jump.
    /// </summary>
    private const string AD_GIFT_WOBBLE_ANIMATION = "AdGiftJump";

    /// <summary>
    /// Save data key for the remaining double rewards timer
    /// </summary>
    private const string SAVE_KEY_DOUBLE_REWARDS_DURATION = "DRD_";

    /// <summary>
    /// Localisation keys indexed by the zero-based tournament position from GetPlayerPosition, so
    /// index 0 shows the first-place string. The ten entries cover positions 0 to 9.
    /// </summary>
    private static readonly string[] POSITIONSTRINGS = new string[]
    {
        "TOURNAMENT_1st",
        "TOURNAMENT_2nd",
        "TOURNAMENT_3rd",
        "TOURNAMENT_4th",
        "TOURNAMENT_5th",
        "TOURNAMENT_6th",
        "TOURNAMENT_7th",
        "TOURNAMENT_8th",
        "TOURNAMENT_9th",
        "TOURNAMENT_10th"
    };

    /// <summary>
    /// Reward kinds for CreateUIReward and CreateUIRewardFX. The kind picks the prefab, the flight
    /// destination and the particle tint. COINS, GEMS and DUSTS come from object pools; every other
    /// kind is instantiated from its prefab.
    /// </summary>
    public enum eUIRewardType
    {
        COINS,
        GEMS,
        REGULARGIFT,
        GOLDGIFT,
        TIMEDGIFT,
        PAIDGIFT,
        FASTGIFT,
        DUSTS
    }

    /// <summary>
    /// Picks which extra initialiser CreateUIReward calls on the AchievementReward after
    /// Initialise. STRAIGHT has no branch, so it only gets the basic start-to-end setup.
    /// </summary>
    public enum eUIRewardMovement
    {
        STRAIGHT,
        EXPLODE,
        GIFT,
        TIMEDGIFT,
        FALLGIFT
    }

    /// <summary>
    /// False while a double-reward period runs and true again on each frame UpdateRewardTimer sees
    /// it inactive. DoubleRewardTimer_OnClick ignores taps while it is false.
    /// </summary>
    private bool _doubleRewardTimerReady = true;

    /**
     * Singleton
     */
    private static ScreenInRoom _instance;

    /**
     * Screen Stuff
     */
    public CanvasGroup _canvasGroup;

    #region Panel gameobject references
    public GameObject _panelRoomInfo;
    public GameObject _panelMerge;
    public GameObject _panelButtons;
    public GameObject _panelSpriteOverlays;
    public GameObject _panelKills;
    public GameObject _panelSpells;
    public GameObject _panelFreeGiftBar;
    /// <summary>
    /// Used only as a null guard in UpdateShopAvailability. When it is unassigned, the shop
    /// silhouette and the new icon are never updated.
    /// </summary>
    public GameObject _transShopButton;
    /// <summary>
    /// Used only as a null guard in UpdateGoldBuffAvailability. When it is unassigned,
    /// _shouldShowGoldButton stays false and OnBtnSpeedBuff does nothing.
    /// </summary>
    public GameObject _transSpeedButton;
    public GameObject _transSpeedBuffIcon;
    /// <summary>
    /// Holds the golden fruit countdown. UpdateGoldenFruitDuration shows it only while
    /// SpeedBoostController reports a positive duration.
    /// </summary>
    public GameObject _transSpeedTimer;
    /// <summary>
    /// Kept in step with SpeedBoostController._pIsSpeedBoostActive in Update.
    /// </summary>
    public GameObject _transGoldBuffIcon;
    public GameObject _shopNewIcon;
    /// <summary>
    /// Parent for every flying reward and collect effect. Its rectangle is also the local space
    /// into which screen points are converted.
    /// </summary>
    public RectTransform _transRewardParent;
    #endregion

    #region Panel Room Info - one method for old and new furtniture layout
    /// <summary>
    /// Rewritten only when the coin balance changes. UpdateCoins also moves it up or down depending
    /// on whether gold per second is shown.
    /// </summary>
    public TextMeshProUGUI _coinsText;
    /// <summary>
    /// Five labels for consecutive levels. UpdateLevel fills them with current-2 through current+2,
    /// so _level3Text always shows the current level.
    /// </summary>
    public TextMeshProUGUI _level1Text;
    public TextMeshProUGUI _level2Text;
    public TextMeshProUGUI _level3Text;
    public TextMeshProUGUI _level4Text;
    public TextMeshProUGUI _level5Text;
    public Image _level1Image;
    public Image _level2Image;
    public Image _level3Image;
    public Image _level4Image;
    public Image _level5Image;
    public TextMeshProUGUI _quickPurchaseText;
    public TextMeshProUGUI _speedTimerText;
    #endregion

    #region Buttons - one method for old and new furtniture layout
    public GameObject _quickPurchaseIcon;
    public GameObject _quickPurchasePanel;
    public CanvasGroup _quickPurchaseCanvasGroup;
    public Image _quickPurchaseCoin;
    public TextMeshProUGUI _quickPurchaseLevelText;

    public GameObject _achivements;
    public Transform _achievementNewTransform;
    public TextMeshProUGUI _achievementNewText;

    #endregion

    #region Panel Sprite Overlay - one method for old and new furtniture layout
    public Image _imageGameArea;
    #endregion

    #region Panel Kills - one method for old and new furtniture layout
    /// <summary>
    /// Shows MergeManager gift counter progress; UpdateRewardTimer writes it every frame.
    /// </summary>
    public Slider _rewardTimerSlider;
    /// <summary>
    /// Shows ControllerWaves level progress, clamped to 0..1.
    /// </summary>
    public Slider _killsSlider;
    public Image _sliderBg;
    /// <summary>
    /// Its rect is the fly-to target for SOUL collections in GetCollectionDestTransform.
    /// </summary>
    public Image _sliderFill;
    /// <summary>
    /// Default colour for currency numbers. The colour passed to DoubleToFormattedString and the
    /// base gold-per-second colour.
    /// </summary>
    public Color _valueColour;
    /// <summary>
    /// Replaces _valueColour in the gold-per-second text while _pulseGoldPerSecond is set.
    /// </summary>
    public Color _goldPerSecBoostColour;
    public Animation _btnShopAnim;
    public Animation _btnQuickPurchaseAnim;
    public Animation _btnSpeedBuffAnim;

    public CanvasGroup _killsCanvasGroup;
    #endregion

    #region Animation Stuff
    /// <summary>
    /// Fly-to target for gold and silver coins, and for any collection type without its own case.
    /// </summary>
    public RectTransform _posCoinSuck;

    /// <summary>
    /// Pulse clips played by OnCoinCollected, OnDustCollected, OnSoulCollected, OnGemCollected and
    /// LevelPulse.
    /// </summary>
    public Animation _animCoinPulse;
    public Animation _animDustPulse;
    public Animation _animSoulPulse;
    public Animation _animGemPulse;
    public Animation _animLevelPulse;
    /// <summary>
    /// Its screen point, from GetCoinScreenPoint, is where COINS rewards from CreateUIReward fly
    /// to.
    /// </summary>
    public RectTransform _coinTransform;
    public ParticleSystem _fxCoinPulse;
    public RectTransform _dustTransform;
    public ParticleSystem _fxDustPulse;
    public RectTransform _gemTransform;
    public ParticleSystem _fxGemPulse;

    /// <summary>
    /// Destination for TIMEDGIFT rewards, through GetTimedGiftScreenPoint.
    /// </summary>
    public RectTransform _timedGiftTransform;

    /// <summary>
    /// The images that will dispay on the shop buttons icon.
    /// </summary>
    public Sprite _spriteShop;
    /// <summary>
    /// Swapped onto _imageShopIcon by UpdateNommieButton once the shop video grace time has passed,
    /// or when no video time is recorded.
    /// </summary>
    public Sprite _spriteShopVideo;

    /// <summary>
    /// The transform transform of the shop button icon
    /// </summary>
    public RectTransform _transShopIcon;

    /// <summary>
    /// The image component of the shop button icon
    /// </summary>
    public Image _imageShopIcon;
    #endregion

    #region UI Reward Prefabs
    public GameObject _prefabUIRewardCoin;
    public GameObject _prefabUIRewardDust;
    public GameObject _prefabUIRewardGem;
    public GameObject _prefabUIRewardRegularGift;
    public GameObject _prefabUIRewardGoldGift;
    public GameObject _prefabUIRewardPaidGift;
    public GameObject _prefabUIRewardTimedGift;
    public GameObject _prefabUIRewardFastGift;
    public GameObject _prefabUIRewardCollectFX;
    /// <summary>
    /// Two ends of a segment; CreateUIFastGift spawns each fast gift at a random screen point
    /// between them.
    /// </summary>
    [SerializeField] private Transform _fastGift1Transform;
    [SerializeField] private Transform _fastGift2Transform;
    #endregion

    /// <summary>
    /// Shown only while GOLD_FRUIT is permitted; the matching silhouette is shown in the opposite
    /// case.
    /// </summary>
    public GameObject _tempSpeedBtnIcon;
    public GameObject _shopBtnSilhouette;
    public GameObject _speedBtnSilhouette;

    /// <summary>
    /// Ad reward widgets toggled between two states. ActivateDoubleRewards shows the timer, sparkle
    /// and pulse and hides the gift text and icons; UpdateRewardTimer reverses this while no double
    /// reward runs.
    /// </summary>
    [SerializeField] private GameObject _adTimerText;
    [SerializeField] private GameObject _adGiftsText;
    [SerializeField] private GameObject _adBarPulse;
    [SerializeField] private GameObject _adIcon;
    [SerializeField] private GameObject _adIcon2;
    [SerializeField] private GameObject _adTimerBarSparkleFX;
    [SerializeField] private GameObject _adBtn;
    [SerializeField] private TMP_Text _rewardTimerText;

    /// <summary>
    /// Nature's gift button parts. UpdateNaturesGiftButton does nothing unless all five objects in
    /// this group are assigned; the label text is optional.
    /// </summary>
    [SerializeField] private GameObject _naturesBtnObj;
    [SerializeField] private GameObject _naturesTimerObj;
    [SerializeField] private GameObject _naturesClaimObj;
    [SerializeField] private GameObject _naturesSparklesObj;
    [SerializeField] private TextMeshProUGUI _naturesBtnText;

    [HeaderAttribute("Player Level")]
    [SerializeField] private HUDPlayerLevel _playerLevel;

    [SerializeField] private Canvas _canvasCoins;
    /// <summary>
    /// Read-only access to the coins canvas for other code.
    /// </summary>
    public Canvas _pCanvasCoins => _canvasCoins;

    /// <summary>
    /// Its active state copies _applyStoreShimer each frame, after CheckStoreSlotStates has
    /// recomputed it.
    /// </summary>
    [SerializeField] private GameObject _storeShineController;

    [SerializeField] private Animation _goldPulseAnim;
    [SerializeField] private GameObject _goldParticles;
    [SerializeField] private TMP_Text _goldPerSecondText;

    /// <summary>
    /// Darkening overlay on the quick purchase button. It fades toward alpha 0.45 when buying is
    /// not possible and is switched off once its alpha reaches exactly zero.
    /// </summary>
    [SerializeField] private GameObject _quickPurchaseDarken;
    [SerializeField] private Image _quickPurchaseDarkenImage;

    /// <summary>
    /// Shadow copy of the gold-per-second label. UpdateCoins copies the text into it and sets its
    /// scale to zero when not pulsing.
    /// </summary>
    [SerializeField] private RectTransform _goldPerSecShadowRect;

    [SerializeField] private Animation _settingsButtonAnim;

    [SerializeField] private TMP_Text _notificationText;

    private float _adGiftWobbleAmount = 0.8f;

    public Image _bottomGradient;
    public Image _pGradientBottom => _bottomGradient;
    #region Private Vars
    private float _summonInTime;
    private float _summonInPulse;
    private float _summonOutTime;
    private int _summonButtonMode;
    private Color _goldPerSecondTextColour;
    private float _killsAlpha;
    private float _newAchievementTimer;
    private float _freeSpinTimer;
    /// <summary>
    /// Last sprite applied to the quick purchase icon, kept so that repeated calls with the same
    /// sprite skip the assignment.
    /// </summary>
    private Sprite _lastQuickPurchaseIcon;
    private float _coinFlash;
    /// <summary>
    /// Phase of the shop icon pulse in radians, advanced at 8 per second and wrapped to 0..2π.
    /// </summary>
    private float _shopPulseTimer;
    #endregion
    /// <summary>
    /// Found by name in Awake and used for every world/screen/local conversion. While it is null,
    /// the screen-point getters return (0,0).
    /// </summary>
    private Camera _uiCamera;

    /// <summary>
    /// Advanced at 8 radians per second and wrapped at 2π in Update. OnShowScreen resets it to π.
    /// </summary>
    private float _pulseTimer;

    /// <summary>
    /// HUD fade value. It rises at 2 per second while _canFadeIn is true, so a full fade-in takes
    /// 0.5 s. OnShowScreen resets it to 0 and enables fading; Awake leaves fading off until the
    /// screen is first shown.
    /// </summary>
    private float _alpha;
    private bool _canFadeIn;
    public float _pAlpha => _alpha;

    private float _splashAlpha;

    /// <summary>
    /// Set from outside through the write-only property. It switches the gold-per-second label to
    /// its boosted colour, pulse and particles.
    /// </summary>
    private bool _pulseGoldPerSecond;
    public bool _pPulseGoldPerSecond
    {
        set { _pulseGoldPerSecond = value; }
    }

    // Ad double reward time
    private float _rewardDoubleAdTimer;
    /// <summary>
    /// Ensures the saved double-reward time is read only on the first OnShowScreen of the session.
    /// Later shows would otherwise restart an old duration.
    /// </summary>
    private bool _hasRestoredSpeedBoostAtSessionStart;
    private bool _showScreen;

    /// <summary>
    /// Interactable only while SHOP_PREMIUM is permitted.
    /// </summary>
    [SerializeField] private UnityEngine.UI.Button _gemPurchaseButton;

    // Merge Background
    [SerializeField] private MergePanelBackground[] _mergeBackgrounds;
    /// <summary>
    /// Starts at the enum's zero value. The first UpdateCurrentTheme call with that same value
    /// returns early and sets no background alphas.
    /// </summary>
    private eEnviroTheme _currentTheme;

    [SerializeField] private GameObject _vipTrans;
    [SerializeField] private GameObject _achievementsTrans;
    [SerializeField] private GameObject _nurseryTrans;

    private int _chestGemRewardAmount;

    [SerializeField] private CanvasGroup _addGemsCanvasGroup;

    /// <summary>
    /// Shown while the subscription controller reports a purchase.
    /// </summary>
    [SerializeField] private GameObject _vipSpeedBoostIcon;

    [SerializeField] private GameObject _achievementsNewNotification;

    [SerializeField] private GameObject _naturesNotification;

    [SerializeField] private GameObject _shopNotification;

    [SerializeField] private RectTransform _adGiftPresent;

    /// <summary>
    /// Hosts both the ready and the wobble clips. StopFreeGiftReadyEffect stops every clip on it,
    /// not only the ready one.
    /// </summary>
    [SerializeField] private Animation _adGiftAnimation;

    [SerializeField] private ParticleSystem _adGiftExplodeParticles;

    [SerializeField] private GameObject _settingsBtnTransform;

    [SerializeField] private GameObject _deleteBtnTransform;

    [SerializeField] private TMPro.TextMeshProUGUI _tournamentPositionText;

    [SerializeField] private GameObject _tournamentPositionPanel;

    /// <summary>
    /// Flagged as having new content when either the nomballs or the hatchery controller has new
    /// content.
    /// </summary>
    [SerializeField] private ItemWithNewContent _nurseryContent;

    /// <summary>
    /// The customisation spell slot is shown only when customisation is shown and the slot reports
    /// premium.
    /// </summary>
    [SerializeField] private SpellOmNomSlot _customisationButtonSpell;
    [SerializeField] private GameObject _customisationButtonCustomise;

    [SerializeField] private RectTransform _rectTransSpells;
    [SerializeField] private RectTransform _rectTransSpellsOld;
    [SerializeField] private RectTransform _rectTransGameSlot;

    /// <summary>
    /// Base layout captured in Awake. UpdateSpellBarPosition always offsets from these saved
    /// values, so applying the same offset every frame does not accumulate.
    /// </summary>
    private Vector3 _spellsPosition;
    private Vector3 _spellsOldPosition;
    private Vector2 _gameSlotOffsetMin;

    /// <summary>
    /// Becomes true at the first LateUpdate, after at least one full Update of this screen.
    /// </summary>
    private bool _screenShownForFullFrame;
    public bool _pScreenShownForFullFrame => _screenShownForFullFrame;

    /// <summary>
    /// Last gold-per-second value written to the label. OnShowScreen sets it to 0 to match the "0"
    /// text it writes, so the text is rebuilt as soon as a nonzero value appears.
    /// </summary>
    private ulong _previousGoldGatheredPerSecondBase;
    /// <summary>
    /// Last coin balance written to _coinsText; the label is rebuilt only when the balance differs.
    /// </summary>
    private double _previousCoins;

    /// <summary>
    /// Recomputed from scratch every frame by CheckStoreSlotStates.
    /// </summary>
    private bool _applyStoreShimer = false;

    /// <summary>
    /// Copied from UpdateQuickPurchaseButton's toShop flag. When it is true, the quick buy button
    /// opens the shop instead of buying.
    /// </summary>
    private bool _quickPurchaseToShop = false;
    /// <summary>
    /// Last highest monster index seen by UpdateShopAvailability; a change marks the shop as having
    /// something new. OnShowScreen resets it to 0, so showing the screen with any nonzero index
    /// sets the new icon.
    /// </summary>
    private int _oldMonsterLevelSeen = 0;

    private float _timeOfLastQuickBuyBtnPress = 0f;

    /// <summary>
    /// Makes the idle clip start once per enabled period. It is cleared only when the feature turns
    /// off while the clip is playing.
    /// </summary>
    private bool _speedBuffAnimHasStarted;

    /// <summary>
    /// Static events raised after the matching popup has been shown, so listeners need no reference
    /// to the screen.
    /// </summary>
    public static Action _OnShopButtonPressed;
    public static Action _OnGoldFruitButtonPressed;
    public static Action _OnNaturesGiftButtonPressed;
    public static Action _OnNurseryButtonPressed;

    private UnityAction<string> _OnChatEntered;

    /// <summary>
    /// Set in Awake; if two instances wake, the later one wins.
    /// </summary>
    public static ScreenInRoom _pInstance
    {
        get { return _instance; }
    }

    #region Unity Methods
    protected virtual void Start()
    {
        // Start runs after Awake. The achievements and nursery buttons start hidden, and
        // UpdateAchievements and UpdateNurseryAvailability show them again when their permissions
        // allow.
        _splashAlpha = 1.0f;

        if (_achievementsTrans != null)
        {
            _achievementsTrans.SetActive(false);
        }

        if(_nurseryTrans != null)
        {
            _nurseryTrans.SetActive(false);
        }
    }
    
    protected override void Awake()
    {
        // The singleton is assigned before base.Awake runs, so it is already set while the base
        // class wakes.
        _instance = this;
        base.Awake();

        _lastQuickPurchaseIcon = null;
        _coinFlash = 0.0f;

        // int.MinValue never equals a whole-second countdown, so the first nature's gift timer
        // value is always written.
        _oldNaturesGiftTime = int.MinValue;

        _alpha = 0;
        _canFadeIn = false;

        // Needs a GameObject named "UICamera" with a Camera at Awake. Without one, GameObject.Find
        // returns null and the GetComponent call throws.
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        if (_panelMerge != null) _panelMerge.SetActive(false);
        // The first ad button wobble comes 20 s after waking, counted down in UpdateRewardTimer.
        _fastGiftPromptCount = 20;
        _fastGiftPrompt = true;

        // The layout is read here, before UpdateSpellBarPosition moves anything, so these values
        // stay the unmoved base positions.
        if(_rectTransSpells != null)
        {
            _spellsPosition = _rectTransSpells.localPosition;
        }

        if(_rectTransSpellsOld != null)
        {
            _spellsOldPosition = _rectTransSpellsOld.localPosition;
        }

        if(_rectTransGameSlot != null)
        {
            _gameSlotOffsetMin = _rectTransGameSlot.offsetMin;
        }
    }

    public override void OnNewScreensRegistered()
    {
        base.OnNewScreensRegistered();

        // Adds the second FTUE layer to this screen once all screens exist, because its instance
        // is not guaranteed earlier.
        AddLayer(ScreenLayerFtue2._pInstance);
    }

    protected override void OnShowScreen()
    {
        // Showing the screen resets the per-show counters and starts a fresh fade-in from alpha 0.
        base.OnShowScreen();

        this._showScreen = true;

        // Start playing ambience and music for the current theme
        ControllerEnviroMill.PlayMusicForCurrentTheme();

        if (_panelMerge != null) _panelMerge.SetActive(true);

        _previousGoldGatheredPerSecondBase = 0;

        _summonInTime = 0.0f;
        _summonOutTime = 0.0f;
        _summonButtonMode = 0;
        _killsAlpha = 0.0f;
        _newAchievementTimer = 0.0f;
        _pulseTimer = Mathf.PI;
        _quickPurchaseToShop = false;
        _oldMonsterLevelSeen = 0;

        _alpha = 0;
        _canFadeIn = true;

        if(_canvasGroup != null)
        {
            _canvasGroup.alpha = 0.0f;
        }

        _goldPerSecondTextColour = _valueColour;

        if (_goldPerSecondText != null)
        {
            // Writes a TextMeshPro colour tag, a zero and the localised per-second suffix. The
            // label reads as zero until UpdateCoins sees a changed rate.
            _goldPerSecondText.text = $"<#{ColorUtility.ToHtmlStringRGBA(_goldPerSecondTextColour)}>0" + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
        }

        //restore double reward time
        if(!_hasRestoredSpeedBoostAtSessionStart)
        {
            // A missing key reads as 0, which means there is nothing to restore. Any nonzero value
            // is passed on: quitting with 42.5 s left resumes 42.5 s. A slightly negative leftover
            // from the countdown briefly activates the reward, and the next UpdateRewardTimer ends
            // it.
            var _savedTime = PlayerPrefs.GetFloat(SAVE_KEY_DOUBLE_REWARDS_DURATION, 0);

            if (_savedTime != 0)
            {
                ActivateDoubleRewards(_savedTime);
            }

            _hasRestoredSpeedBoostAtSessionStart = true;
        }
    }

    protected override void OnExitScreen()
    {
        base.OnExitScreen();

        // The thought bubble is hidden on exit so that it does not stay over the next screen.
        ThoughtBubble.HideBubble();
    }

    protected override void Update()
    {
        base.Update();

        float deltaTime = Time.deltaTime;

        // Each Update* call polls its own controllers and writes the UI only when a value changed.
        // Most of them return early when their objects are unassigned.
        UpdateSpellAvailability();
        UpdateFreeGiftBarAvailability();
        UpdateShopAvailability();
        UpdateGoldBuffAvailability();
        UpdateSettingsAvailability();
        UpdateCoins();
        UpdateAchievements();
        UpdateKills(deltaTime);
        UpdateLevel();
        UpdateNommieButton();
        UpdateNaturesGiftButton();
        UpdateVIPSpeedIcon();
        UpdateShopButton();
        UpdateGoldenFruitDuration();
        UpdateRewardTimer();
        UpdateNurseryAvailability();
        UpdatePlayerLevelVisibility();
        UpdateSpellBarPosition();

        // Same phase rule as _shopPulseTimer: 8 radians per second, wrapped to 0..2π.
        _pulseTimer = MathProject.Repeat(_pulseTimer + Time.deltaTime * 8.0f, Mathf.PI * 2.0f);

        if (_canFadeIn)
        {
            // Each frame moves alpha toward 1 at 2 per second. The canvas group is written only
            // when the value differs.
            _alpha = Mathf.Clamp01(_alpha + Time.deltaTime * 2.0f);
            if (_canvasGroup != null)
            {
                if (_canvasGroup.alpha != _alpha)
                {
                    _canvasGroup.alpha = _alpha;
                }
            }
        }

        // HACK
        if(_transGoldBuffIcon.activeInHierarchy != SpeedBoostController._pIsSpeedBoostActive)
        {
            _transGoldBuffIcon.SetActive(SpeedBoostController._pIsSpeedBoostActive);
        }

        // Must run before the shine controller is set below, because it produces the
        // _applyStoreShimer value read there.
        CheckStoreSlotStates();

        if(_storeShineController != null)
        {
            _storeShineController.SetActive(_applyStoreShimer);
        }

        UpdateShowVIP();

        UpdateShowCustomisation();

        if (_nurseryContent != null)
        {
            // Refreshed every frame so the nursery badge follows either controller's new-content
            // flag.
            _nurseryContent._pNewContent = ControllerNomballs._pHasNewContent || ControllerHatchery._pHasNewContent;
        }
    }

    private void LateUpdate()
    {
        // LateUpdate runs after every Update of the frame, so this flag marks that the screen has
        // been through a complete frame.
        _screenShownForFullFrame = true;
    }

    /// <summary>
    /// Store the duration of the timer on the button to continue next time the game opens.
    /// </summary>
    private void OnApplicationQuit()
    {
        // Saves the raw remaining seconds, even when zero or negative. PlayerPrefs.Save writes to
        // disk immediately, so the value survives the process ending right after.
        PlayerPrefs.SetFloat(SAVE_KEY_DOUBLE_REWARDS_DURATION, _rewardDoubleAdTimer);
        PlayerPrefs.Save();
    }
    #endregion

    #region Public Methods

    public void StartSpeedBoostIdleAnim()
    {
        // Stopping and rewinding first restarts the idle clip from its first frame, even if the
        // click clip was playing.
        _btnSpeedBuffAnim.Stop();
        _btnSpeedBuffAnim.Rewind(SPEED_BOOST_ANIM_IDLE);
        _btnSpeedBuffAnim.Play(SPEED_BOOST_ANIM_IDLE);
    }

    #endregion
    #region Private Methods

    void UpdateShowCustomisation()
    {
        bool _featureEnabled = GameFeaturePermissions.CheckPermission(eFeature.CUSTOMISATION);
        // Customisation shows only when the FTUE controller exists and is not running, GameData
        // has customisation active and the CUSTOMISATION permission is granted.
        bool _active = ControllerFtue._pInstance != null && !ControllerFtue._pFtueActive && GameData._pInstance._pCustomisationActive && _featureEnabled;

        _customisationButtonCustomise.SetActive(_active);
        _customisationButtonSpell.gameObject.SetActive(_active && _customisationButtonSpell._pHasIsPremium);
    }

    private void UpdateGoldenFruitDuration()
    {
        // Without the GOLD_FRUIT permission, the timer is hidden and nothing else is updated.
        if(_transSpeedTimer != null && !GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT))
        {
            if(_transSpeedTimer.activeInHierarchy)
            {
                _transSpeedTimer.SetActive(false);
            }

            return;
        }

        if(SpeedBoostController._pSpeedBoostDuration > 0)
        {
            // The remaining duration is truncated to whole seconds, so 95.7 s becomes a 95 s
            // TimeSpan before formatting. The text is then assigned only when the formatted string
            // changes.
            string _txt = GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0,0,(int)SpeedBoostController._pSpeedBoostDuration));

            if(_speedTimerText.text != _txt)
            {
                _speedTimerText.text = _txt;
            }

            if(!_transSpeedTimer.activeSelf)
                _transSpeedTimer.SetActive(true);
        }
        else
        {
            if (_speedTimerText.text != "0s")
            {
                // Placeholder shown while no boost runs, written once rather than every frame.
                _speedTimerText.text = "0s";
            }

            if (_transSpeedTimer.activeInHierarchy)
                _transSpeedTimer.SetActive(false);
        }
    }

    private void UpdateShopButton()
    {
        // Returns early while the notification object or either offer controller is missing,
        // leaving the badge as it was.
        if (_shopNotification == null)
        {
            return;
        }

        if (ControllerBundles._pInstance == null)
        {
            return;
        }

        if (ControllerDailyOffer._pInstance == null)
        {
            return;
        }

        // The badge is shown if either a new level bundle or a new daily offer is flagged.
        if ((ControllerBundles._pInstance._pNewLevelBundle || ControllerDailyOffer._pInstance._pNewDailyOffer))
        {
            if (!_shopNotification.activeSelf)
            {
                _shopNotification.SetActive(true);
            }
        }
        else
        {
            if (_shopNotification.activeSelf)
            {
                _shopNotification.SetActive(false);
            }
        }
    }

    private void UpdateVIPSpeedIcon()
    {
        if(ControllerSubscription._pInstance == null )
        {
            return;
        }

        if(_vipSpeedBoostIcon == null)
        {
            return;
        }

        if(ControllerSubscription._pInstance._pIsPurchased)
        {
            if(!_vipSpeedBoostIcon.activeSelf)
            {
                _vipSpeedBoostIcon.SetActive(true);
            }
        }
        else
        {
            if (_vipSpeedBoostIcon.activeSelf)
            {
                _vipSpeedBoostIcon.SetActive(false);
            }
        }
    }

    private void UpdateShowVIP()
    {
        if(GameData._pInstance == null)
        {
            return;
        }

        if (_gemPurchaseButton != null)
        {
            _gemPurchaseButton.interactable = GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM);
        }

        if (_vipTrans != null)
        {
            // Flipping the object when its hierarchy state disagrees with SHOP_PREMIUM brings the
            // VIP button into line with the permission.
            if (_vipTrans.activeInHierarchy != GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            {
                _vipTrans.SetActive(!_vipTrans.activeInHierarchy);
            }
        }
    }

    private void CheckStoreSlotStates()
    {
        // Chest thresholds are the highest discovered monster index plus per-currency offsets from
        // GameData. If the index were 10 with offsets -5 for gold and -2 for ads, the thresholds
        // would be gold 5 and ads 8.
        int _highestMonsterSeen = ControllerLevel._pHighestMonsterIndexSeen;

        int _levelForGold = _highestMonsterSeen + GameData._pInstance._storeLevelFromHighestDiscoveredForGold;
        int _levelForAds = _highestMonsterSeen + GameData._pInstance._storeLevelFromHighestDiscoveredForAds;
        int _levelForGems = _highestMonsterSeen + GameData._pInstance._storeLevelFromHighestDiscoveredForGems;

        //ensure wooden chest is always nested behind special chests
        if (_levelForGold < 1)
        {
            _levelForGold = 1;
        }

        //if no ads, no special chest should show ads.
        if (GameData._pInstance != null && !GameData._pInstance._storeVideoPurchase)
        {
            // With ads off, -1 puts the ads threshold below the gold threshold (at least 1), so no
            // index can satisfy both tests and there is no shimmer.
            _levelForAds = -1;
        }

        _applyStoreShimer = false;

        // The loop checks indices below the highest seen. An index shimmers when it is above the
        // gold threshold and at or below the ads threshold; with gold 5 and ads 8, indices 6, 7
        // and 8 qualify.
        for (int _i = 0; _i < _highestMonsterSeen; _i++)
        {
            if (_i == _highestMonsterSeen)
            {
                continue;
            }
            else if (_i > _levelForGold)
            {
                if (_i <= _levelForAds)
                {
                    _applyStoreShimer = true;

                    //Ensure grace time is respected before shimmer is applied.
                    string _videoTime = GameBoard._pInstance.GetShopVideoTime();
                    // With no recorded shop video time, or one that does not parse under the
                    // current culture, shimmer applies immediately. Otherwise it waits until the
                    // grace period has passed since that time.
                    DateTime _videoTimePlusGrace;
                    if (_videoTime == string.Empty || !DateTime.TryParse(_videoTime, out _videoTimePlusGrace))
                    {
                        _applyStoreShimer = true;
                    }
                    else
                    {
                        // Seconds from the recorded time to the fallback clock. If it was 90 s ago
                        // and the grace is 120, 90 < 120 and the shimmer stays off. The result is
                        // the same for every qualifying index, so the final flag means that at
                        // least one index qualifies and the grace has passed.
                        int _timeFromVideoWatchToNow = (int)(InternetTime._pFallbackNow - _videoTimePlusGrace).TotalSeconds;

                        // 120 s is used as the grace time when GameData is missing.
                        int _graceTime = GameData._pInstance != null ? GameData._pInstance._minimumShopVideoTime : 120;
                        if(_timeFromVideoWatchToNow < _graceTime)
                        {
                            _applyStoreShimer = false;
                        }
                    }
                }
            }
        }
    }

    public void OnBtnQuickPurchase()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.QUICK_PURCHASE))
            return;

        // In shop mode the press opens the shop, debounced by TIME_DEBOUNCE_QUICK_BUY. In buy mode
        // every press calls QuickPurchase with no debounce.
        if (_quickPurchaseToShop)
        {
            if(Time.time - _timeOfLastQuickBuyBtnPress > TIME_DEBOUNCE_QUICK_BUY)
            {
                if(GameFeaturePermissions.CheckPermission(eFeature.SHOP_OPEN))
                {
                    if(ScreenShop._pInstance != null)
                    {
                        Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenShop._pInstance);
                        MergeManager._pInstance?.OnVisitShop();
                        if (SoundFacade._pExists)
                        {
                            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                        }

                        if (_btnQuickPurchaseAnim != null)
                        {
                            _btnQuickPurchaseAnim.Play();
                        }

                        // No longer show new icon on shop
                        ControllerCurrency.SetShowShopNewIconState(false);

                        // _quickPurchaseCost is the cost last written to the button label. A
                        // balance below it is reported to analytics as a shortfall.
                        if (ControllerCurrency._pCoins < _quickPurchaseCost)
                        {
                            AnalyticsManager.OnCoinsLacking(_quickPurchaseCost, eEventReasonCurrencySoftSpend.NOMMIES);
                        }
                    }
                }
                    

            }
        }
        else
        {
            if (MergeManager._pInstance != null)
            {
                MergeManager._pInstance.QuickPurchase();
            }
            if (_btnQuickPurchaseAnim != null)
            {
                _btnQuickPurchaseAnim.Play();
            }
        }
        // The timestamp and the haptic apply to every press that passes the permission check, in
        // either mode.
        _timeOfLastQuickBuyBtnPress = Time.time;
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnNursery()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.NURSERY))
            return;

        bool _sendToNomDex = true;

        // During the HATCHERY FTUE stage, the button goes to the hatchery instead of the nursery.
        if(ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            _sendToNomDex = false;
        }

        // The result of the location change decides the feedback. Success plays select and raises
        // _OnNurseryButtonPressed; refusal plays decline only.
        if(ControllerLocation._pInstance.RequestChangeToLocation(_sendToNomDex ? ControllerLocation.eLocation.NURSERY : ControllerLocation.eLocation.HATCHERY))
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");

            if (_OnNurseryButtonPressed != null)
            {
                _OnNurseryButtonPressed();
            }
        }
        else
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiDecline");
        }
    }

    public void OnBtnShop()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_OPEN))
            return;

        // Presses are ignored while another screen is above the HUD, so popups do not stack from
        // HUD taps.
        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (ScreenShop._pInstance != null)
        {
            if (_btnShopAnim != null)
            {
                _btnShopAnim.Play();
            }

            // No longer show new icon on shop
            ControllerCurrency.SetShowShopNewIconState(false);

            Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenShop._pInstance);
            MergeManager._pInstance?.OnVisitShop();
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

            if (_OnShopButtonPressed != null)
            {
                _OnShopButtonPressed();
            }
        }
        // The haptic plays whenever the gates above pass, even if the shop screen instance is
        // missing.
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnSpeedBuff()
    {
        // _shouldShowGoldButton is set by UpdateGoldBuffAvailability during Update. A tap before
        // the first Update, or while the button objects are unassigned, does nothing.
        if(!_shouldShowGoldButton)
        {
            return;
        }

        if (!GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT))
        {
            return;
        }

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (Screen_SpeedMultiplierBuff._pInstance != null)
        {
            if (_btnSpeedBuffAnim != null)
            {
                _btnSpeedBuffAnim.Stop();
                _btnSpeedBuffAnim.Rewind(SPEED_BOOST_ANIM_CLICK);
                _btnSpeedBuffAnim.Play(SPEED_BOOST_ANIM_CLICK);
            }

            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_SpeedMultiplierBuff._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

            if (_OnGoldFruitButtonPressed != null)
            {
                _OnGoldFruitButtonPressed();
            }
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    /// <summary>
    /// Called when the achievements button is pressed
    /// </summary>
    public void OnBtnAchievements()
    {
        // Opens the achievements overlay. It is gated by the ACHIS permission and by the HUD being
        // on top; the haptic plays even when the screen instance is absent.
        if (!GameFeaturePermissions.CheckPermission(eFeature.ACHIS))
            return;

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (ScreenAchievements._pInstance != null)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenAchievements._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnNaturesGift()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.NATURE_GIFT_OPEN))
            return;

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (Screen_NaturesGift._pInstance != null)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NaturesGift._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

            if (_OnNaturesGiftButtonPressed != null)
            {
                _OnNaturesGiftButtonPressed();
            }
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnDailyReward()
    {
        // All three conditions must hold: the manager exists, it allows daily rewards and the HUD
        // is on top.
        if (DailyRewardManager._pInstance == null || !DailyRewardManager._pInstance._pCanShowDailyRewards || !ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (Screen_DailyReward._pInstance != null)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_DailyReward._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnVIP()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            return;

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if (Screen_PremiumShop._pInstance != null)
        {
            if (Screen_PremiumShop._OnSnapToElementIndex != null)
            {
                // Index 2 is passed to the premium shop's snap event before the overlay is shown,
                // so the shop opens at that element.
                Screen_PremiumShop._OnSnapToElementIndex(2);
            }

            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

        }

        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnGemPurchase()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            return;

        if (Screen_PremiumShop._pInstance != null)
        {
            // Returns while the premium shop is already showing, so the snap event is not raised
            // under an open shop and the overlay is not shown again.
            if (Screen_PremiumShop._pInstance._pIsShowing)
            {
                return;
            }
            if (Screen_PremiumShop._OnSnapToElementIndex != null)
            {
                Screen_PremiumShop._OnSnapToElementIndex(0);
            }

            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }

        }

        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
    }

    public void OnBtnSettingsPressed()
    {
        if (!GameFeaturePermissions.CheckPermission(eFeature.SETTINGS))
        {
            return;
        }

        if (!ScreenHelper._pHudOnTop)
        {
            return;
        }

        if(_settingsButtonAnim != null)
        {
            // The button animation is rewound before playing, so quick repeat presses restart it.
            // The select sound also plays when settings is already open.
            _settingsButtonAnim.Rewind();
            _settingsButtonAnim.Play();
        }
        

        if (Screen_Settings._pInstance != null)
        {
            if (!Screen_Settings._pInstance._pIsShowing)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_Settings._pInstance);
            }
        }
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }
    }

    public void OnCoinCollected()
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiCollectCoin");
        }

        if (_animCoinPulse != null)
        {
            _animCoinPulse.Play();
        }

        if (_fxCoinPulse != null)
        {
            // Play(true) also plays child particle systems. The object is then activated in case
            // it was left inactive.
            _fxCoinPulse.Play(true);
            _fxCoinPulse.gameObject.SetActive(true);
        }
    }

    public void OnDustCollected()
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiCollectCoin");
        }

        if (_animDustPulse != null)
        {
            _animDustPulse.Play();
        }

        if (_fxDustPulse != null)
        {
            _fxDustPulse.Play(true);
            _fxDustPulse.gameObject.SetActive(true);
        }
    }

    public void OnGemCollected()
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiCollectGem");
        }

        if (_animGemPulse != null)
        {
            _animGemPulse.Play();
        }

        if (_fxGemPulse != null)
        {
            _fxGemPulse.Play(true);
            _fxGemPulse.gameObject.SetActive(true);
        }
    }
    public void OnSoulCollected()
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiCollectSoul");
        }

        if (_animSoulPulse != null)
        {
            _animSoulPulse.Play();
        }
    }

    public void LevelPulse()
    {
        _animLevelPulse?.Play();
    }

    public RectTransform GetCollectionDestTransform(ControllerCollections.eCollectionType type)
    {
        switch(type)
        {
            // Because default shares the coin case, any collection type not listed here flies to
            // _posCoinSuck.
            default:
            case ControllerCollections.eCollectionType.COIN_GOLD:
            case ControllerCollections.eCollectionType.COIN_SILVER:
                return _posCoinSuck;

            case ControllerCollections.eCollectionType.SOUL:
                return _sliderFill.rectTransform;

            case ControllerCollections.eCollectionType.GEM:
                return _gemTransform;
            case ControllerCollections.eCollectionType.DUST:
                return _dustTransform;
        }
    }

    private void ShowInGameUI(bool isMultiPlayer)
    {
        // The multiplayer flag is not used; showing the in-game UI only enables the merge panel.
        if (_panelMerge != null) _panelMerge.SetActive(true);
    }

    /**
     * Visibility manipulation - Show/Hide
     */
    public void StartMatch()
    {
        ShowInGameUI(true);
    }

    public void EndMatch()
    {
        if (_panelMerge != null) _panelMerge.SetActive(false);
    }

    #endregion

    #region Private
    public void FlashCoin()
    {
        _coinFlash = 1.0f;
    }

    void UpdateCoins()
    {
        if (_coinsText != null)
        {
            if (ControllerCurrency._pCoins != _previousCoins)
            {
                // The double is formatted with _valueColour. Comparing against _previousCoins
                // limits the string build to frames where the balance changed.
                _coinsText.text = GameDefines.GlobalDefines.DoubleToFormattedString(ControllerCurrency._pCoins, _valueColour);
                _previousCoins = ControllerCurrency._pCoins;
            }
        }

        if (_goldPerSecondText != null)
        {
            if (_pulseGoldPerSecond)
            {
                // While pulsing, the pulse clip is restarted whenever it finishes, so it loops for
                // as long as the flag stays set.
                _goldPerSecondTextColour = _goldPerSecBoostColour;

                if (_goldPulseAnim != null)
                {
                    if (!_goldPulseAnim.isPlaying)
                    {
                        _goldPulseAnim.Rewind();
                        _goldPulseAnim.Play();
                    }
                }

                if (_goldParticles != null)
                {
                    if (!_goldParticles.activeSelf)
                    {
                        _goldParticles.SetActive(true);
                    }
                }
            }
            else
            {
                if (_goldPulseAnim.isPlaying)
                {
                    _goldPulseAnim.Stop();
                }

                if (_goldParticles != null)
                {
                    if (_goldParticles.activeSelf)
                    {
                        _goldParticles.SetActive(false);
                    }
                }

                // Leaving pulse mode restores the base colour, unit scale and fixed anchor (-42,
                // -30), and hides the shadow. The pulse clip may have left these at other values.
                _goldPerSecondTextColour = _valueColour;

                if (_goldPerSecondText.rectTransform.localScale != Vector3.one)
                {
                    _goldPerSecondText.rectTransform.localScale = Vector3.one;
                }

                if (_goldPerSecondText.rectTransform.anchoredPosition != new Vector2(-42, -30))
                {
                    _goldPerSecondText.rectTransform.anchoredPosition = new Vector2(-42, -30);
                }

                if (_goldPerSecShadowRect != null && _goldPerSecShadowRect.localScale != Vector3.zero)
                {
                    _goldPerSecShadowRect.localScale = Vector3.zero;
                }
            }
        }

        if(GameData._pInstance != null)
        {
            if (GameData._pInstance._useGoldPerSecond)
            {
                if (_goldPerSecondText != null)
                {
                    if (!_goldPerSecondText.gameObject.activeSelf)
                    {
                        _goldPerSecondText.gameObject.SetActive(true);
                    }

                    if(ControllerEarningsPerSecond._pInstance != null)
                    {
                        // The label is rebuilt only when the displayed rate changes. A colour
                        // switch from _pulseGoldPerSecond alone shows with the next change in
                        // value.
                        if(ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay != _previousGoldGatheredPerSecondBase)
                        {
                            UpdateGoldPerSecondText();
                        }

                        if(_goldPerSecShadowRect != null)
                        {
                            // The shadow text is copied every frame so that it always matches the
                            // label.
                            _goldPerSecShadowRect.GetComponent<TMP_Text>().text = _goldPerSecondText.text;
                        }
                        _previousGoldGatheredPerSecondBase = (ulong)ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay;
                    }
                }

                if (_coinsText != null)
                {
                    // With gold per second on, the coins text moves up to y 19.5 to make room for
                    // the rate line below. Without it, the coins text sits at y 0.
                    Vector2 _newPos = new Vector2(-42.8f, 19.5f);
                    if (_coinsText.rectTransform.anchoredPosition != _newPos)
                    {
                        _coinsText.rectTransform.anchoredPosition = _newPos;
                    }
                }
            }
            else
            {
                if(_goldPerSecondText.gameObject.activeSelf)
                {
                    _goldPerSecondText.gameObject.SetActive(false);
                }

                if (_coinsText != null)
                {
                    Vector2 _newPos = new Vector2(-42.8f, 0.0f);
                    if (_coinsText.rectTransform.anchoredPosition != _newPos)
                    {
                        _coinsText.rectTransform.anchoredPosition = _newPos;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reused across calls so that building the label does not allocate a new builder each time.
    /// </summary>
    private StringBuilder _goldPerSecondTextBuilder = new StringBuilder();

    public void UpdateGoldPerSecondText()
    {
        if(_goldPerSecondTextBuilder != null)
        {
            // The label is built as "<#RRGGBBAA>", then the formatted number appended by
            // DoubleToFormattedString, then the localised per-second suffix.
            // ControllerEarningsPerSecond must exist, because its instance is read without a
            // check.
            _goldPerSecondTextBuilder.Clear();

            _goldPerSecondTextBuilder.Append("<#");
            _goldPerSecondTextBuilder.Append(ColorUtility.ToHtmlStringRGBA(_goldPerSecondTextColour));
            _goldPerSecondTextBuilder.Append(">");

            GameDefines.GlobalDefines.DoubleToFormattedString(ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay, _goldPerSecondTextColour, _goldPerSecondTextBuilder);

            _goldPerSecondTextBuilder.Append(LocalisationFacade.Instance.GetString("TOURNAMENT_SEC"));
            _goldPerSecondText.text = _goldPerSecondTextBuilder.ToString();
        }
    }

    private void UpdateSpellAvailability()
    {
        if (_panelSpells == null)
        {
            return;
        }

        bool _spellsEnabled = true;

        if (!GameFeaturePermissions.CheckPermission(eFeature.SPELLS))
        {
            _spellsEnabled = false;
        }

        // SetActive is called only when the spell panel's own state differs from the SPELLS
        // permission.
        if (_panelSpells.activeSelf != _spellsEnabled)
        {
            _panelSpells.SetActive(_spellsEnabled);
        }
    }

    private void UpdateNurseryAvailability()
    {
        if(_nurseryTrans == null)
        {
            return;
        }

        // The nursery button follows the NURSERY permission each frame and undoes the hide done in
        // Start.
        bool _active = GameFeaturePermissions.CheckPermission(eFeature.NURSERY);

        if(_nurseryTrans.activeInHierarchy != _active)
        {
            _nurseryTrans.SetActive(_active);
        }
    }

    private void UpdatePlayerLevelVisibility()
    {
        if (_playerLevel == null) { return; }

        // The player level widget needs both the PLAYER_LEVELING permission and the GameData
        // feature flag. GameData must exist here, because it is read without a check.
        bool _active = GameFeaturePermissions.CheckPermission(eFeature.PLAYER_LEVELING) && GameData._pInstance._pUsePlayerLevelFeature;

        if (_playerLevel.gameObject.activeInHierarchy != _active)
        {
            _playerLevel.gameObject.SetActive(_active);
        }
    }

    private void UpdateFreeGiftBarAvailability()
    {
        if(_panelFreeGiftBar == null)
        {
            return;
        }

        bool _speedBarEnabled = true;

        // The free gift bar panel follows the FREE_GIFT_BOOST permission.
        if (!GameFeaturePermissions.CheckPermission(eFeature.FREE_GIFT_BOOST))
        {
            _speedBarEnabled = false;
        }

        if (_panelFreeGiftBar.activeSelf != _speedBarEnabled)
        {
            _panelFreeGiftBar.SetActive(_speedBarEnabled);
        }
    }

    private void UpdateShopAvailability()
    {
        if(_transShopButton == null || _shopBtnSilhouette == null)
        {
            return;
        }

        bool _setSilhouetteActive = false;

        // A locked shop shows the silhouette and also clears the shop new icon flag.
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_OPEN))
        {
            _setSilhouetteActive = true;
        }

        if(_shopBtnSilhouette.activeSelf != _setSilhouetteActive)
        {
            _shopBtnSilhouette.SetActive(_setSilhouetteActive);
        }

        // No longer show new icon on shop
        if (_setSilhouetteActive)
        {
            ControllerCurrency.SetShowShopNewIconState(false);
        }

        // A new highest monster index sets the new icon. This runs after the clear above, so in a
        // frame where both happen the icon is set and then cleared again on the next frame while
        // the shop stays locked.
        if (_oldMonsterLevelSeen != ControllerLevel._pHighestMonsterIndexSeen)
        {
            // This is for the new icon on the shop button
            ControllerCurrency.SetShowShopNewIconState(true);
        }

        // Update "new" icon on shop button
        _oldMonsterLevelSeen = ControllerLevel._pHighestMonsterIndexSeen;
        // The icon shows the flag held by ControllerCurrency, which the shop buttons clear when
        // pressed.
        bool _showNewIcon = ControllerCurrency.GetShowShopNewIconState();

        if (_shopNewIcon != null && _shopNewIcon.activeSelf != _showNewIcon)
        {
            _shopNewIcon.SetActive(_showNewIcon);
        }
    }

    private void UpdateSettingsAvailability()
    {
        if(_settingsBtnTransform != null)
        {
            if(_settingsBtnTransform.activeInHierarchy != GameFeaturePermissions.CheckPermission(eFeature.SETTINGS))
            {
                _settingsBtnTransform.SetActive(!_settingsBtnTransform.activeInHierarchy);
            }
        }

        if(_deleteBtnTransform != null)
        {
            if (_deleteBtnTransform.activeInHierarchy != GameFeaturePermissions.CheckPermission(eFeature.DELETE))
            {
                _deleteBtnTransform.SetActive(!_deleteBtnTransform.activeInHierarchy);
            }
        }
    }

    private bool _shouldShowGoldButton = false;

    private void UpdateGoldBuffAvailability()
    {
        // Reset first so that an early return leaves the gold fruit button inert for this frame.
        _shouldShowGoldButton = false;
        if (_transSpeedButton == null || _speedBtnSilhouette == null)
        {
            return;
        }

        bool _speedBuffEnabled = GameFeaturePermissions.CheckPermission(eFeature.GOLD_FRUIT);

        if (_speedBtnSilhouette != null)
        {
            // The silhouette is active exactly when GOLD_FRUIT is not permitted.
            if (_speedBtnSilhouette.activeSelf == _speedBuffEnabled)
            {
                _speedBtnSilhouette.SetActive(!_speedBuffEnabled);
            }
        }

        if(_tempSpeedBtnIcon != null)
        {
            if(_tempSpeedBtnIcon.activeSelf != _speedBuffEnabled)
            {
                _tempSpeedBtnIcon.SetActive(_speedBuffEnabled);
            }
        }

        _shouldShowGoldButton = _speedBuffEnabled;

        if (_speedBuffEnabled)
        {
            if(_btnSpeedBuffAnim != null)
            {
                // The idle clip is started once when the feature turns on and is not restarted
                // while _speedBuffAnimHasStarted stays set.
                if (!_speedBuffAnimHasStarted && !_btnSpeedBuffAnim.isPlaying)
                {
                    StartSpeedBoostIdleAnim();

                    _speedBuffAnimHasStarted = true;
                }
            }
        }
        else
        {
            if(_btnSpeedBuffAnim != null)
            {
                // Turning the feature off stops and rewinds a playing clip. Only then is the flag
                // cleared, so that the idle clip can start again later.
                if (_btnSpeedBuffAnim.isPlaying)
                {
                    _btnSpeedBuffAnim.Stop();
                    _btnSpeedBuffAnim.Rewind();

                    _speedBuffAnimHasStarted = false;
                }
            }
        }
    }

    void UpdateAchievements()
    {
        if(GameData._pInstance == null)
        {
            return;
        }

        if(_achivements == null)
        {
            return;
        }

        if(_achievementsTrans == null)
        {
            return;
        }

        // Without ACHIS, the button is hidden and the notification and tournament parts are not
        // updated.
        if (!GameFeaturePermissions.CheckPermission(eFeature.ACHIS))
        {
            if(_achievementsTrans.activeSelf)
                _achievementsTrans.SetActive(false);

            return;
        }
        else
        {
            if (!_achievementsTrans.activeSelf)
                _achievementsTrans.SetActive(true);
        }
        
        if(_achievementsNewNotification != null)
        {
            // The badge shows for an unclaimed achievement or a daily mission ready to collect.
            // ControllerAchievements must exist, because its instance is read without a check.
            if((ControllerAchievements._pInstance._pNewAchievement || ControllerDailyMissions._pNewMissionToCollect))
            {
                if(!_achievementsNewNotification.activeSelf)
                {
                    _achievementsNewNotification.SetActive(true);
                }
            }
            else
            {
                if(_achievementsNewNotification.activeSelf)
                {
                    _achievementsNewNotification.SetActive(false);
                }
            }
        }

        //do tournament achievements stuff

        bool _tournamentPositionExists = false;
        int _playerPosition = -1;

        if(MirevexMonoSingleton<TournamentManager>._pInstance != null)
        {
            if(MirevexMonoSingleton<TournamentManager>._pInstance._pTournamentActive)
            {
                _tournamentPositionExists = true;
                _playerPosition = MirevexMonoSingleton<TournamentManager>._pInstance.GetPlayerPosition();
            }
        }

        // A position of -1 means the player has no position, so the panel is hidden even while a
        // tournament is active.
        if (_playerPosition == -1)
        {
            _tournamentPositionExists = false;
        }

        if (_tournamentPositionPanel != null)
        {
            if (_tournamentPositionPanel.activeSelf != _tournamentPositionExists)
            {
                _tournamentPositionPanel.SetActive(_tournamentPositionExists);
            }
        }

        if (_tournamentPositionText != null && _tournamentPositionExists)
        {
            // The zero-based position selects the localised key, so position 0 shows the
            // TOURNAMENT_1st string.
            string _newText = LocalisationFacade.Instance?.GetString(POSITIONSTRINGS[_playerPosition]);

            if (_tournamentPositionText.text != _newText)
            {
                _tournamentPositionText.text = _newText;
            }
        }
    }

    void UpdateLevel()
    {
        // The labels are filled with current-2 to current+2. At level 7 they read 5, 6, 7, 8, 9.
        // At level 1 they are -1, 0, 1, 2, 3, and the first two stay blank because numbers below 1
        // are not shown.
        int _levelToShow = ControllerLevel._pLevelCurrent - 2;
        LevelNumberOrBossIcon(_levelToShow, _level1Text, _level1Image);
        _levelToShow++;
        LevelNumberOrBossIcon(_levelToShow, _level2Text, _level2Image);
        _levelToShow++;
        LevelNumberOrBossIcon(_levelToShow, _level3Text, _level3Image);
        _levelToShow++;
        LevelNumberOrBossIcon(_levelToShow, _level4Text, _level4Image);
        _levelToShow++;
        LevelNumberOrBossIcon(_levelToShow, _level5Text, _level5Image);
    }

     /// <summary>
     /// Whole seconds of the last nature's gift countdown written to the label.
     /// </summary>
     int _oldNaturesGiftTime = int.MinValue;

    void LevelNumberOrBossIcon(int level, TextMeshProUGUI text, Image image)
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        // Boss levels above 0 show that level's boss sprite and blank the number. Levels 0 and
        // below always take the number path, which leaves them blank.
        if (ControllerBoss._pInstance.IsBossLevel(level) && level > 0)
        {
            if (image != null)
            {
                if (!image.gameObject.activeSelf)
                {
                    image.gameObject.SetActive(true);
                }

                // The sprite comes from the boss type chosen for that level, with the second
                // GetEnemySprite argument set to true.
                int _enemyType = ControllerBoss._pInstance.FindBossTypeForLevel(level);
                Sprite _spriteContents = GameData._pInstance.GetEnemySprite(_enemyType, true);

                if (image.sprite != _spriteContents)
                {
                    image.sprite = _spriteContents;
                }
            }

            if (text != null && text.text != string.Empty)
            {
                text.text = string.Empty;
            }
        }
        else
        {
            if (image != null)
            {
                if (image.gameObject.activeSelf)
                {
                    image.gameObject.SetActive(false);
                }
            }

            if (text != null)
            {
                string _newtext = level < 1 ? string.Empty : level.ToString();
                if (text.text != _newtext)
                {
                    text.text = _newtext;
                }
            }
        }
    }

    void UpdateKills(float deltaTime)
    {
        if (_panelKills != null)
        {
            bool _panelKillsOn = false;

            if (ControllerWaves._pInstance != null)
            {
                if (ControllerWaves._pInstance._pLevelActive)
                {
                    _panelKillsOn = true;
                }
            }

            // A boss fight hides the kills panel even while a level is active.
            if (ControllerBoss._pIsBossActive)
            {
                _panelKillsOn = false;
            }

            // The panel fades in at 4 per second (0.25 s) and out at 2 per second (0.5 s), and is
            // clamped to 0..1.
            _killsAlpha += (_panelKillsOn ? deltaTime * 4.0f : deltaTime * -2.0f);
            _killsAlpha = MathProject.Clamp01(_killsAlpha);

            if (_killsCanvasGroup != null)
            {
                if (_killsCanvasGroup.alpha != _killsAlpha)
                {
                    _killsCanvasGroup.alpha = _killsAlpha;
                }
            }
        
            // The panel object is switched off once the fade is below 0.001, so a hidden panel
            // costs nothing to render.
            if (_killsAlpha > 0.001f)
            {
                if (!_panelKills.activeSelf)
                {
                    _panelKills.SetActive(true);
                }
            }
            else
            {
                if (_panelKills.activeSelf)
                {
                    _panelKills.SetActive(false);
                }
            }
        }

        if (_killsSlider != null)
        {
            float _killsNormalised = 0.0f;
            if (ControllerWaves._pInstance != null)
            {
                _killsNormalised = ControllerWaves._pInstance._pLevelProgressNormalised;
            }
            _killsNormalised = MathProject.Clamp01(_killsNormalised);

            if (_killsSlider.value != _killsNormalised)
            {
                _killsSlider.value = _killsNormalised;
            }
        }
    }    

    void UpdateNaturesGiftButton()
    {
        if (NaturesGiftManager._pInstance == null)
        {
            return;
        }

        if(_naturesSparklesObj == null || _naturesBtnObj == null || _naturesNotification == null || _naturesClaimObj == null || _naturesTimerObj == null)
        {
            return;
        }

        bool _showButton = NaturesGiftManager._pInstance._pCanShowNaturesGift && GameFeaturePermissions.CheckPermission(eFeature.NATURE_GIFT_OPEN);

        if (_naturesBtnObj.activeSelf != _showButton)
        {
            _naturesBtnObj.SetActive(_showButton);
        }

        if (_showButton)
        {
            // A free spin is available when the seconds until the next one reach zero or less.
            bool _freeSpin = NaturesGiftManager._pSecondsUntilFreeSpin <= 0f;

            if (_naturesNotification.activeSelf != _freeSpin)
            {
                _naturesNotification.SetActive(_freeSpin);
            }

            // The label is updated only when the whole-second count changes, not on every frame.
            // 59.9 s and 59.1 s both truncate to 59.
            if (!_freeSpin && (int)NaturesGiftManager._pSecondsUntilFreeSpin != _oldNaturesGiftTime)
            {
                _naturesBtnText?.SetText(NaturesGiftManager._pTimeUntilFreeSpinString);
                _oldNaturesGiftTime = (int)NaturesGiftManager._pSecondsUntilFreeSpin;
            }

            if (_naturesSparklesObj.activeSelf != _freeSpin)
            {
                _naturesSparklesObj.SetActive(_freeSpin);
            }

            // The timer object is shown while waiting. The notification, sparkles and claim
            // objects are shown only when a spin is free.
            if (_naturesTimerObj.activeSelf == _freeSpin)
            {
                _naturesTimerObj.SetActive(!_freeSpin);
            }

            if (_naturesClaimObj.activeSelf != _freeSpin)
            {
                _naturesClaimObj.SetActive(_freeSpin);
            }
        }
    }

    /// <summary>
    /// Cached values from the last UpdateQuickPurchaseButton call. OnBtnQuickPurchase also uses the
    /// cost for its shortfall report.
    /// </summary>
    double _quickPurchaseCost;
    int _previousQuickPurchaseLevel;

    public void UpdateQuickPurchaseButton(Sprite icon, double cost, int level, bool active, Color colourFg, Color colourBg, bool toShop, float canvasAlpha)
    {
        // Stored every call, so the next quick buy press uses the most recent mode.
        _quickPurchaseToShop = toShop;

        if (_quickPurchaseIcon != null)
        {
            Image _imageSprite = _quickPurchaseIcon.GetComponent<Image>();
            if (_imageSprite != null)
            {
                if (_lastQuickPurchaseIcon != icon)
                {
                    if (_imageSprite.sprite != icon)
                    {
                        _imageSprite.sprite = icon;
                    }

                    if (_lastQuickPurchaseIcon != icon)
                    {
                        _lastQuickPurchaseIcon = icon;
                    }
                }
            }
        }

        if (_quickPurchaseText != null)
        {
            // The exact double is compared, so the label is rebuilt only when the cost changes.
            if (_quickPurchaseCost != cost)
            {   
                _quickPurchaseText.text = GameDefines.GlobalDefines.DoubleToFormattedString(cost, _valueColour);
                _quickPurchaseCost = cost;
            }
        }

        if (_quickPurchaseLevelText != null)
        {
            if (_previousQuickPurchaseLevel != level)
            {
                _quickPurchaseLevelText.text = level.ToString();
                _previousQuickPurchaseLevel = level;
            }
        }

        if (_quickPurchaseCanvasGroup != null)
        {
            if (_quickPurchaseCanvasGroup.alpha != canvasAlpha)
            {
                float _curVal = _quickPurchaseCanvasGroup.alpha;

                // Each call moves alpha toward canvasAlpha by deltaTime × 3. A full change from 0
                // to 1 takes about 0.33 s of per-frame calls.
                _quickPurchaseCanvasGroup.alpha = Mathf.MoveTowards(_curVal, canvasAlpha, Time.deltaTime * 3.0f);
            }
        }

        if (_quickPurchaseDarken != null && _quickPurchaseDarkenImage != null)
        {
            Color _curColor = _quickPurchaseDarkenImage.color;
            float _wantedAlpha = _curColor.a;
            // The overlay darkens toward 0.45 when the purchase is inactive or in shop mode, and
            // clears toward 0 otherwise. From 0.45 with steps of about 0.048 at 60 fps, clearing
            // takes about 10 calls.
            if (!active || toShop)
            {
                _wantedAlpha = Mathf.MoveTowards(_wantedAlpha, 0.45f, Time.deltaTime * 3.0f);
            }
            else
            {
                _wantedAlpha = Mathf.MoveTowards(_wantedAlpha, 0.0f, Time.deltaTime * 3.0f);
            }

            _curColor.a = _wantedAlpha;

            if (_quickPurchaseDarkenImage.color != _curColor)
            {
                _quickPurchaseDarkenImage.color = _curColor;
            }

            // MoveTowards lands exactly on its target, so the overlay switches off as soon as the
            // fade-out completes.
            bool _enableObj = !(_wantedAlpha == 0.0f);
            if (_quickPurchaseDarken.activeSelf != _enableObj)
            {
                _quickPurchaseDarken.SetActive(_enableObj);
            }
        }
    }

    private void UpdateNommieButton()
    {
        bool _showLowAngle = true;
        // This uses the same grace rule as CheckStoreSlotStates. With no recorded time, an
        // unparsable one, or the grace passed, the shop icon pulses and shows the video sprite.
        string _videoTime = GameBoard._pInstance != null ? GameBoard._pInstance.GetShopVideoTime() : string.Empty;
        DateTime _lowAngleOKTime;
        if (_videoTime == string.Empty || !DateTime.TryParse(_videoTime, out _lowAngleOKTime))
        {
            _showLowAngle = true;
        }
        else
        {
            int _timeFromVideoWatchToNow = (int)(InternetTime._pFallbackNow - _lowAngleOKTime).TotalSeconds;
            int _minVideoWatchTime = GameData._pInstance != null ? GameData._pInstance._minimumShopVideoTime : 120;
            if (_timeFromVideoWatchToNow < _minVideoWatchTime)
            {
                _showLowAngle = false;
            }
        }

        _shopPulseTimer = MathProject.Repeat(_shopPulseTimer + Time.deltaTime * 8.0f, Mathf.PI * 2.0f);

        // cos + 1 runs from 0 to 2, so the pulsing scale swings between 1.0 and 1.12. Within the
        // grace time, the scale is held at 1.
        float _parabola = Mathf.Cos(_shopPulseTimer) + 1.0f;
        float _scale = _showLowAngle ? (_parabola * 0.06f) + 1.0f : 1.0f;

        if (_transShopIcon != null)
        {
            _transShopIcon.localScale = new Vector3(_scale, _scale, 1.0f);
        }

        if (_showLowAngle)
        {
            if (_imageShopIcon != null && _spriteShopVideo != null)
            {
                _imageShopIcon.sprite = _spriteShopVideo;
            }
        }
        else
        {
            if (_imageShopIcon != null && _spriteShop != null)
            {
                _imageShopIcon.sprite = _spriteShop;
            }
        }
    }

    public Vector2 GetGemScreenPoint()
    {
        // The point stays (0,0) when the camera or the gem transform is missing, so a reward would
        // fly to the screen corner.
        Vector2 _point = Vector2.zero;

        if (_uiCamera != null)
        {
            if (_gemTransform != null)
            {
                _point = RectTransformUtility.WorldToScreenPoint(_uiCamera, _gemTransform.position);
            }
        }

        return _point;
    }

    public Vector2 GetCoinScreenPoint()
    {
        Vector2 _point = Vector2.zero;

        if(_uiCamera != null)
        {
            if(_coinTransform != null)
            {
                _point = RectTransformUtility.WorldToScreenPoint(_uiCamera, _coinTransform.position);
            }
        }

        return _point;
    }

    public Vector2 GetDustScreenPoint()
    {
        Vector2 _point = Vector2.zero;

        if (_uiCamera != null)
        {
            if (_dustTransform != null)
            {
                _point = RectTransformUtility.WorldToScreenPoint(_uiCamera, _dustTransform.position);
            }
        }

        return _point;
    }

    public Vector2 GetTimedGiftScreenPoint()
    {
        Vector2 _point = Vector2.zero;

        if (_uiCamera != null)
        {
            if (_timedGiftTransform != null)
            {
                _point = RectTransformUtility.WorldToScreenPoint(_uiCamera, _timedGiftTransform.position);
            }
        }

        return _point;
    }

    public void CreateUIFastGift()
    {
        // Both transforms must be assigned, because they are read without a check. The spawn point
        // is a uniform random blend of the two screen points.
        Vector2 _pos1 = RectTransformUtility.WorldToScreenPoint(_uiCamera, _fastGift1Transform.position);
        Vector2 _pos2 = RectTransformUtility.WorldToScreenPoint(_uiCamera, _fastGift2Transform.position);

        Vector2 _pos = Vector2.Lerp(_pos1, _pos2, UnityEngine.Random.value);

        // The fast gift uses FALLGIFT movement. Its destination is set to (0,0) in CreateUIReward.
        CreateUIReward(_pos, eUIRewardType.FASTGIFT, eUIRewardMovement.FALLGIFT);
    }

    public void CreateUIReward(Vector2 pos, eUIRewardType type, eUIRewardMovement movement)
    {
        // pos is a screen point. Regular, gold, paid and fast gifts keep a destination of screen
        // (0,0); only coins, dust, gems and timed gifts get a real target.
        Vector2 _destPos = Vector2.zero;
        GameObject _prefab = null;

        switch (type)
        {
            case eUIRewardType.COINS:
                {
                    _prefab = _prefabUIRewardCoin;
                    _destPos = GetCoinScreenPoint();
                }
                break;
            case eUIRewardType.DUSTS:
                {
                    _prefab = _prefabUIRewardDust;
                    _destPos = GetDustScreenPoint();
                }
                break;
            case eUIRewardType.GEMS:
                {
                    _prefab = _prefabUIRewardGem;
                    _destPos = GetGemScreenPoint();
                }
                break;
            case eUIRewardType.REGULARGIFT:
                {
                    _prefab = _prefabUIRewardRegularGift;
                    _destPos = Vector2.zero;
                }
                break;
            case eUIRewardType.GOLDGIFT:
                {
                    _prefab = _prefabUIRewardGoldGift;
                    _destPos = Vector2.zero;
                }
                break;
            case eUIRewardType.PAIDGIFT:
                {
                    _prefab = _prefabUIRewardPaidGift;
                    _destPos = Vector2.zero;
                }
                break;
            case eUIRewardType.TIMEDGIFT:
                {
                    _prefab = _prefabUIRewardTimedGift;
                    _destPos = GetTimedGiftScreenPoint();
                }
                break;
            case eUIRewardType.FASTGIFT:
                {
                    _prefab = _prefabUIRewardFastGift;
                    _destPos = Vector2.zero;
                }
                break;
        }

        if (_prefab != null && _transRewardParent != null)
        {
            GameObject _poolObj = null;

            if ((type == eUIRewardType.GEMS))
            {
                // Pooled rewards are re-parented under _transRewardParent. Rewards of other types
                // are instantiated directly under it.
                _poolObj = ObjectPoolProject.GetObjectFromPool(ePooledObjects.UI_GEM);
                if(_poolObj != null)
                {
                    _poolObj.transform.SetParent(_transRewardParent);
                }
            }

            else if ((type == eUIRewardType.COINS))
            {
                _poolObj = ObjectPoolProject.GetObjectFromPool(ePooledObjects.UI_COIN);

                if (_poolObj != null)
                {
                    _poolObj.transform.SetParent(_transRewardParent);
                }
            }
            else if ((type == eUIRewardType.DUSTS))
            {
                _poolObj = ObjectPoolProject.GetObjectFromPool(ePooledObjects.UI_DUST);
                if (_poolObj != null)
                {
                    _poolObj.transform.SetParent(_transRewardParent);
                }
            }
            else
            {
                _poolObj = Instantiate(_prefab, _transRewardParent);
            }

            if(_poolObj != null)
            {
                // SetParent keeps the world transform by default, which can change localScale, so
                // the scale is reset to one.
                _poolObj.transform.localScale = Vector3.one;

                Vector2 _startPos = Vector2.zero;
                Vector2 _endPos = Vector2.zero;

                RectTransform _rectTransform = _transRewardParent;
                if(_rectTransform != null)
                {
                    // The start and end screen points are converted into local points of the
                    // parent rectangle through the UI camera. Initialise then receives positions
                    // in the reward's own space.
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, pos, _uiCamera, out _startPos);
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, _destPos, _uiCamera, out _endPos);

                    AchievementReward _reward = _poolObj.GetComponent<AchievementReward>();
                    if (_reward != null)
                    {
                        // Without an AchievementReward component, the object is placed under the
                        // parent but never animated.
                        _reward.Initialise(_startPos, _endPos, type);

                        if (movement == eUIRewardMovement.EXPLODE)
                        {
                            _reward.InitialiseExplode();
                        }
                        else if (movement == eUIRewardMovement.GIFT)
                        {
                            _reward.InitialiseExplodeGift();
                        }
                        else if (movement == eUIRewardMovement.TIMEDGIFT)
                        {
                            _reward.InitialiseTimedGift();
                        }
                        else if (movement == eUIRewardMovement.FALLGIFT)
                        {
                            _reward.InitialiseFallGift();
                        }
                    }
                }
            }
        }
    }

    public void CreateUIRewardFX(Vector2 pos, eUIRewardType type, float scale = 1f)
    {
        if (_prefabUIRewardCollectFX != null && _transRewardParent != null)
        {
            RectTransform _rectTransform = _transRewardParent;
            if (_rectTransform != null)
            {
                Vector2 _localPos = Vector2.zero;

                // An effect is spawned only when the screen point projects onto the parent's
                // plane.
                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, pos, _uiCamera, out _localPos))
                {
                    GameObject _poolObj = ObjectPoolProject.GetObjectFromPool(ePooledObjects.UI_CLAIM_REWARD);
                    if(_poolObj != null)
                    {
                        _poolObj.transform.SetParent(_transRewardParent);
                        _poolObj.transform.localPosition = _localPos;
                        _poolObj.transform.localScale = new Vector3(scale, scale, scale);

                        ParticleSystem _fx = _poolObj.GetComponent<ParticleSystem>();
                        if (_fx != null)
                        {
                            var main = _fx.main;

                            // The particle start colour is tinted per reward type. Coins, dust and
                            // gold gifts are tinted gold; gems purple; regular and paid gifts
                            // green; timed gifts cyan. Fast gifts fall to the white default.
                            switch (type)
                            {
                                case eUIRewardType.COINS:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.8f, 0.2f), new Color(1f, 1f, 0.7f));
                                    break;
                                case eUIRewardType.GEMS:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.8f, 0.2f, 1f), new Color(1f, 0.7f, 1f));
                                    break;
                                case eUIRewardType.DUSTS:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.8f, 0.2f), new Color(1f, 1f, 0.7f));
                                    break;
                                case eUIRewardType.REGULARGIFT:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.2f, 1f, 0.2f), new Color(0.7f, 1f, 0.7f));
                                    break;
                                case eUIRewardType.PAIDGIFT:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.2f, 1f, 0.2f), new Color(0.7f, 1f, 0.7f));
                                    break;
                                case eUIRewardType.GOLDGIFT:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.8f, 0.2f), new Color(1f, 1f, 0.7f));
                                    break;
                                case eUIRewardType.TIMEDGIFT:
                                    main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.2f, 0.8f, 1f), new Color(0.7f, 1f, 1f));
                                    break;
                                default:
                                    main.startColor = new ParticleSystem.MinMaxGradient(Color.white, Color.white);
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }

    public void UpdateCurrentTheme(eEnviroTheme theme)
    {
        // Setting the same theme again returns early, so backgrounds are not re-targeted every
        // call.
        if(_currentTheme == theme)
        {
            return;
        }

        _currentTheme = theme;

        if(_mergeBackgrounds != null)
        {
            foreach (MergePanelBackground _merge in _mergeBackgrounds)
            {
                _merge._pWantedAlpha = _merge._pTheme == _currentTheme ? 1.0f : 0.0f;
            }
        }
    }

    #region ad gift

    public void ShowFreeGiftAwardedEffect()
    {
        // The explode particles are not restarted while already playing. The wobble clip is always
        // restarted from its first frame.
        if(_adGiftExplodeParticles != null && !_adGiftExplodeParticles.isPlaying)
        {
            _adGiftExplodeParticles.Play();
        }

        if (_adGiftAnimation != null)
        {
            _adGiftAnimation?.Stop();
            _adGiftAnimation?.Rewind(AD_GIFT_WOBBLE_ANIMATION);
            _adGiftAnimation?.Play(AD_GIFT_WOBBLE_ANIMATION);
        }
    }

    /// <summary>
    /// Adds effect to the ad gift icon on the progress bar to show it is ready to be claimed.
    /// </summary>
    public void ShowFreeGiftReadyEffect()
    {
        if (_adGiftAnimation != null)
        {
            // Checked first so that repeated calls do not reset a clip that is already running.
            if(!_adGiftAnimation.IsPlaying(AD_GIFT_READY_ANIMATION))
            {
                _adGiftAnimation.Play(AD_GIFT_READY_ANIMATION);
            }
        }
    }

    /// <summary>
    /// Removes the ad gift ready effect from the ad gift icon if it is displayed.
    /// </summary>
    public void StopFreeGiftReadyEffect()
    {
        // Stops the ready clip only if it is running. Stop halts every clip on the component.
        if (_adGiftAnimation != null)
        {
            if (_adGiftAnimation.IsPlaying(AD_GIFT_READY_ANIMATION))
            {
                _adGiftAnimation.Stop();
            }
        }
    }

    #endregion

    #region Rewards Timer Code
    public void UpdateRewardTimer()
    {
        // Progress is gift counter divided by its maximum. Any value at or below zero writes 0 to
        // the slider.
        float _progress = MergeManager._pInstance._giftCounter / MergeManager._pInstance._giftCounterMax;

        if (_progress > 0)
        {
            _rewardTimerSlider.value = _progress;
        }
        else
        {
            _rewardTimerSlider.value = 0;
        }

        if (MergeManager._pInstance._rewardDoubleAds)
        {
            // Held at 20 while the reward runs, so that the first prompt after it ends waits 20 s.
            _fastGiftPromptCount = 20;

            if (_rewardDoubleAdTimer > 0)
            {   
                _rewardDoubleAdTimer -= Time.deltaTime;
                // The remaining time is truncated to whole seconds for display. The text is
                // assigned only when it changes.
                string _txt = GameDefines.GlobalDefines.TimeSpanToFormattedString(new TimeSpan(0, 0, (int)_rewardDoubleAdTimer));
                if (_rewardTimerText.text != _txt)
                    _rewardTimerText.text = _txt;
            }
            else
            {
                // On expiry only the MergeManager flag is cleared. The next frame takes the else
                // branch, which restores the widgets and re-arms _doubleRewardTimerReady.
                MergeManager._pInstance._rewardDoubleAds = false;
            }

        }
        else
        {

            if (_fastGiftPrompt)
            {
                _fastGiftPromptCount -= Time.deltaTime;

                // The first wobble comes after the starting countdown (20, or 15 after
                // EnableFastGiftPrompt). Later wobbles repeat every 6 s while the prompt stays
                // enabled.
                if (_fastGiftPromptCount <= 0)
                {
                    Animation _adBtnAnim = _adBtn?.GetComponent<Animation>();
                    _adBtnAnim?.Play();
                    _fastGiftPromptCount = 6;
                }
            }

            Color32 _col = new Color32(255, 255, 255, 255);
            // _adBtn must be assigned, because GetComponent is called on it without a check. The
            // button is restored to full white after the grey set by ActivateDoubleRewards.
            Image _adBtnImage = _adBtn.GetComponent<Image>();

            if (_adBtnImage != null)
            {
                if(_adBtnImage.color != _col)
                {
                    _adBtnImage.color = _col;
                }
            }

            if (_adTimerText != null)
            {
                if (_adTimerText.activeSelf)
                {
                    _adTimerText.SetActive(false);
                }
            }

            if (_adGiftsText != null)
            {
                if (!_adGiftsText.activeSelf)
                {
                    _adGiftsText.SetActive(true);
                }
            }

            if (_adIcon != null)
            {
                if (!_adIcon.activeSelf)
                {
                    _adIcon.SetActive(true);
                }
            }

            if (_adIcon2 != null)
            {
                if (!_adIcon2.activeSelf)
                {
                    _adIcon2.SetActive(true);
                }
            }

            if (_adTimerBarSparkleFX != null)
            {
                if (_adTimerBarSparkleFX.activeSelf)
                {
                    _adTimerBarSparkleFX.SetActive(false);
                }
            }

            if (_adBarPulse != null)
            {
                if (_adBarPulse.activeSelf)
                {
                    _adBarPulse.SetActive(false);
                }
            }

            _doubleRewardTimerReady = true;
        }
    }

    public void DoubleRewardTimer_OnClick()
    {
        // Taps are ignored while a double reward is running.
        if(!_doubleRewardTimerReady)
        {
            return;
        }

        if (Screen_FastGifts._pInstance != null)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_FastGifts._pInstance);
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        // Opening the fast gifts popup turns the wobble prompt off.
        EnableFastGiftPrompt(false);
    }
    #endregion

    private float _adGiftWobbleTimer = 0.0f;
    private float _adGiftScaleX = 1.0f;
    private float _adGiftScaleY = 1.0f;
    private float _fastGiftPromptCount;
    private bool _fastGiftPrompt;

    public void EnableFastGiftPrompt(bool enable)
    {
        // The countdown resets to 15 in both cases, so re-enabling gives a 15 s wait before the
        // first wobble.
        _fastGiftPromptCount = 15;
        _fastGiftPrompt = enable;
    }

    /// <summary>
    /// Updates the state of the speed boost button to show id it has been activated
    /// </summary>
    public void ActivateDoubleRewards(float? duration = null)
    {
        if (duration == null)
        {
            // With no duration given, the length is GameData's gift double speed time, or 60 s
            // when GameData is missing. A restored PlayerPrefs value is passed in instead.
            duration = GameData._pInstance == null ? 60.0f : GameData._pInstance._pGiftDoubleSpeedTime;
        }

        _showScreen = false;
        // The ad button is greyed to 170/255 to show the reward is active; UpdateRewardTimer sets
        // it back to white.
        Color32 _col = new Color32(170, 170, 170, 255);

        Image _adBtnImage = _adBtn.GetComponent<Image>();
        if (_adBtnImage != null)
        {
            if (_adBtnImage.color != _col)
            {
                _adBtnImage.color = _col;
            }
        }

        if (MergeManager._pInstance != null)
        {
            MergeManager._pInstance._rewardDoubleAds = true;
            // Sets the double-ads flag that UpdateRewardTimer checks each frame, and sets
            // MergeManager's fast gift timer to 4.
            MergeManager._pInstance._fastGiftTimer = 4f;
        }

        _doubleRewardTimerReady = false;

        // The widget changes below are the reverse of UpdateRewardTimer's else branch.
        if (_adTimerText != null)
        {
            if (!_adTimerText.activeSelf)
            {
                _adTimerText.SetActive(true);
            }
        }

        if (_adGiftsText != null)
        {
            if (_adGiftsText.activeSelf)
            {
                _adGiftsText.SetActive(false);
            }
        }

        if (_adIcon != null)
        {
            if (_adIcon.activeSelf)
            {
                _adIcon.SetActive(false);
            }
        }

        if (_adIcon2 != null)
        {
            if (_adIcon2.activeSelf)
            {
                _adIcon2.SetActive(false);
            }
        }

        if (_adTimerBarSparkleFX != null)
        {
            if (!_adTimerBarSparkleFX.activeSelf)
            {
                _adTimerBarSparkleFX.SetActive(true);
            }
        }

        if (_adBarPulse != null)
        {
            if (!_adBarPulse.activeSelf)
            {
                _adBarPulse.SetActive(true);
            }
        }

        // Set last; from here, UpdateRewardTimer counts this value down each frame.
        _rewardDoubleAdTimer = duration.Value;
    }

    #endregion

    private void UpdateSpellBarPosition()
    {
        if (MergeManager._pInstance == null)
        {
            return;
        }

        int _mergeSlotSize = MergeManager._pInstance._pMergeSlotCount;

        Vector3 _spellsTargPos = _spellsPosition;
        Vector3 _spellsOldTargPos = _spellsOldPosition;
        Vector2 _gameSlotOffMinTargPos = _gameSlotOffsetMin;

        // The spell bar and the bottom of the game slot are moved by merge slot count from their
        // saved positions. Up to 5 slots moves them down 380, 6 to 10 slots 190, and 11 to 15
        // slots not at all. With 8 slots the offset is -190; above 15 the base layout is kept.
        if (_mergeSlotSize <= 5)
        {
            _spellsTargPos += new Vector3(0.0f, -380.0f, 0.0f);
            _spellsOldTargPos += new Vector3(0.0f, -380.0f, 0.0f);
            _gameSlotOffMinTargPos += new Vector2(0.0f, -380.0f);
        }
        else if (_mergeSlotSize <= 10)
        {
            _spellsTargPos += new Vector3(0.0f, -190.0f, 0.0f);
            _spellsOldTargPos += new Vector3(0.0f, -190.0f, 0.0f);
            _gameSlotOffMinTargPos += new Vector2(0.0f, -190.0f);
        }
        else if (_mergeSlotSize <= 15)
        {
            _spellsTargPos += new Vector3(0.0f, 0f, 0.0f);
            _spellsOldTargPos += new Vector3(0.0f, 0f, 0.0f);
            _gameSlotOffMinTargPos += new Vector2(0.0f, 0f);
        }

        if(_rectTransSpells != null && _rectTransSpells.localPosition != _spellsTargPos)
        {
            _rectTransSpells.localPosition = _spellsTargPos;
        }

        if(_rectTransSpellsOld != null && _rectTransSpellsOld.localPosition != _spellsOldTargPos)
        {
            _rectTransSpellsOld.localPosition = _spellsOldTargPos;
        }

        if(_rectTransGameSlot != null && _rectTransGameSlot.offsetMin != _gameSlotOffMinTargPos)
        {
            _rectTransGameSlot.offsetMin = _gameSlotOffMinTargPos;
        }
    }

    /// <summary>Deal with pressing the ANDROID back button to close this screen</summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        // isHandled is set before any check, so every press counts as handled here, even during
        // the FTUE or under a popup.
        isHandled = true;

        if (ControllerFtue._pFtueActive)
            return;

        // The quit popup and the back sound play only while the HUD is on top.
        if (ScreenHelper._pHudOnTop)
        {
            if (Screen_QuitGame._pInstance != null)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_QuitGame._pInstance);
            }

            SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
        }
    }
}
