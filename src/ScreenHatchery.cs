/*
 * Runs the hatchery screen over the nest carousel. Each frame it fades the whole screen in and
 * decides which of four state panels to show: buy nest, create egg, grow egg or hatched result.
 * When the selected nest changes, the current panel fades out and fades back in, and that state is
 * chosen from the nest's unlock flag and its egg's state. Button handlers spend gems or dust and
 * act on the selected nest or egg, then call SwitchPanel, so the next fully faded frame re-reads
 * the nest and shows the matching panel. Input counts only while both fades are at full alpha, and
 * tutorial checks can block many actions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using PrinoLix.Ads;
using GameDefines;
using Hatchery;

public class ScreenHatchery : ScreenBaseProject
{
    /// <summary>
    /// State values double as indexes into the panel arrays. UNDEFINED is -1, so BUY_NEST is 0 and
    /// HATCHED is 3, and the index checks elsewhere test for &gt;= 0.
    /// </summary>
    public enum HatcheryUIState
    {
        UNDEFINED = -1,

        BUY_NEST,
        CREATE_EGG,
        GROW_EGG,
        HATCHED,

        MAX,
    }

    //----------------------------------------------------------------------------------------------------
    const string ANALYTICS_AD_PLACEMENT_HATCH = "hatchery_hatch_egg";
    /// <summary>
    /// Placement and location names passed to analytics and to the rewarded video call for the two
    /// ad-backed actions.
    /// </summary>
    const string ANALYTICS_AD_PLACEMENT_BUY = "hatchery_buy_egg";
    const string ANALYTICS_AD_LOCATION = "hatchery_screen";

    const double TEMP_FLAT_RATE_EGG_COST = 1000d;

    //----------------------------------------------------------------------------------------------------
    public static ScreenHatchery _pInstance { get { return _instance; } }
    /// <summary>
    /// Set in Awake, so _pInstance is null until this screen has awoken.
    /// </summary>
    static ScreenHatchery _instance;

    /// <summary>
    /// Whole-screen fade value, exposed read-only so other code can follow the screen's fade.
    /// </summary>
    public float _pAlpha { get { return _alpha; } }

    //----------------------------------------------------------------------------------------------------
    [SerializeField] Animation _animBtnNurture;
    [SerializeField] Animation _animBtnHatch;
    [SerializeField] Animation _animBtnHatchFromAd;
    [SerializeField] Animation _animBtnHatchFinal;
    [SerializeField] Animation _animBtnBuyNest;
    [SerializeField] Animation _animBtnCreateEgg;
    [SerializeField] Animation _animBtnSendToNursery;
    [SerializeField] Animation _animBtnCollectShards;
    //
    [SerializeField] Button _btnNurture;
    [SerializeField] Button _btnHatchFromAd;
    [SerializeField] Button _btnHatch;
    [SerializeField] Button _btnHatchFinal;
    [SerializeField] Button _btnBuyNest;
    [SerializeField] Button _btnCreateEgg;
    //
    [SerializeField] Slider _sliderNurture;
    [SerializeField] TextMeshProUGUI _txtNurtureTime;
    [SerializeField] TextMeshProUGUI _txtHatchCost;
    [SerializeField] TextMeshProUGUI _txtHatchTimeReduction;
    /// <summary>
    /// One tag object per egg rarity. The entry whose index equals the rarity's integer value is
    /// the only one shown.
    /// </summary>
    [SerializeField] GameObject[] _gameObjectTag;
    [SerializeField] GameObject[] _gameObjectTag_Hatched;
    //
    [SerializeField] Slider _sliderTimer;
    [SerializeField] TextMeshProUGUI _txtTimer;
    //
    [SerializeField] TextMeshProUGUI _txtBuyNestCost;
    //
    [SerializeField] Image _imgArrowL;
    [SerializeField] Image _imgArrowR;
    [SerializeField] Image _imgIndicatorArrowL;
    [SerializeField] Image _imgIndicatorArrowR;
    //
    [SerializeField] TextMeshProUGUI _txtCollectNomball;
    //
    [SerializeField] GameObject[] _gameObjectUIPanel;
    /// <summary>
    /// Must line up with _gameObjectUIPanel, one entry per HatcheryUIState index. OnShowScreen
    /// reads both arrays with the same loop index.
    /// </summary>
    [SerializeField] CanvasGroup[] _canvasGroupUIPanel;
    [SerializeField] CanvasGroup _canvasGroup;

    // New Items attribbutes
    [SerializeField] ItemWithNewContent _nurseryContent;

    // hatched nomball attributes
    [SerializeField] Transform _transDuplicate;
    [SerializeField] TextMeshProUGUI _txtNomballName;
    [SerializeField] TextMeshProUGUI _txtNomballDescription;

    // crafting egg attributes
    [SerializeField] TextMeshProUGUI _txtCostEggBtn;

    [SerializeField] TextMeshProUGUI _txtCostEgg;

    //not hatched nomball attributes
    [SerializeField] Button _btnSendToNursery;
    [SerializeField] Button _btnCollectShards;

    /// <summary>
    /// The hatched progress bar's fill width is interpolated between these two widths by the shard
    /// ratio.
    /// </summary>
    [SerializeField] float _barWidthMin;
    [SerializeField] float _barWidthMax;
    [SerializeField] TextMeshProUGUI _txtBarProgress;
    [SerializeField] Transform _transBarProgress;
    [SerializeField] Image _imgNomballBarProgress;
    [SerializeField] Image _imgNomballCollectBtn;
    [SerializeField] RectTransform _transBarFill;

    //----------------------------------------------------------------------------------------------------
    [SerializeField]
    private LimitedAdPips _limitedAdPipsHatchEgg;

    [SerializeField]
    private LimitedAdPips _limitedAdPipsBuyEgg;

    [SerializeField]
    private GameObject _goCreateEggFromDust;

    [SerializeField]
    private GameObject _goCreateEggFromAd;

    //----------------------------------------------------------------------------------------------------
    bool _pIsScrollingAllowed
    {
        // Swiping and arrow buttons need the full fade-in finished, a non-hatched panel and no
        // active tutorial.
        get
        {
            return _interactable
                && _currentState != HatcheryUIState.HATCHED
                && !ControllerFtue._pFtueActive;
        }
    }

    //----------------------------------------------------------------------------------------------------
    HatcheryUIState _currentState;
    /// <summary>
    /// The nest the visible panel describes. It only changes when the panel has fully faded out.
    /// </summary>
    Nest _currentNest;
    /// <summary>
    /// Target nest set by SwitchPanel. It becomes _currentNest at the next frame where the panel
    /// alpha reaches 0.
    /// </summary>
    Nest _nextNest;

    /// <summary>
    /// Whole-screen alpha, stepped by 4 per second, so a full fade takes about 0.25 seconds.
    /// </summary>
    float _alpha;
    /// <summary>
    /// Seconds to wait before the exit fade starts, while _exit is set.
    /// </summary>
    float _fadeDelay;
    /// <summary>
    /// When set, UpdateMainPanel fades the screen out and then opens the egg maker screen.
    /// </summary>
    bool _exit;
    /// <summary>
    /// Recomputed every Update as both fades being exactly 1. Mathf.Clamp01 makes that exact value
    /// reachable.
    /// </summary>
    bool _interactable;

    // fade display state panels
    float _alphaPanel;
    /// <summary>
    /// Direction of the state panel fade. SwitchPanel clears it to start a fade-out, and the swap
    /// in UpdateSubPanels sets it back.
    /// </summary>
    bool _alphaPanelFadeIn;
    /// <summary>
    /// Seconds the state panel waits before it fades. Handlers load it from PlayButtonAnimation so
    /// the button animation plays before the panel changes.
    /// </summary>
    float _panelFadeDelay;

    // Arrow attributes
    bool _showArrowL;
    float _alphaArrowL;
    bool _showArrowR;
    float _alphaArrowR;
    bool _showIndicatorArrowL;
    float _alphaIndicatorArrowL;
    bool _showIndicatorArrowR;
    float _alphaIndicatorArrowR;

    /// <summary>
    /// Fill height is cached once, so later size changes only alter the width.
    /// </summary>
    float _barHeight;

    bool _createFromAdd;

    //----------------------------------------------------------------------------------------------------
    // Use this for initialization
    protected override void Awake()
    {
        // Set before base.Awake so anything the base class triggers can already reach the
        // instance.
        _instance = this;
        base.Awake();

        if (_transBarFill != null)
        {
            _barHeight = _transBarFill.sizeDelta.y;
        }
    }

    //----------------------------------------------------------------------------------------------------
    void Start()
    {
        // Registers the debug egg-crafting buttons once, when the screen starts.
        AddDebugMenu();
    }

    //----------------------------------------------------------------------------------------------------
    // Update is called once per frame
    protected override void Update()
    {
        base.Update();

        // Handlers check this flag, so taps during any fade, in or out, are ignored.
        _interactable = _alphaPanel == 1f && _alpha == 1f;

        UpdateMainPanel();
        UpdateSubPanels();
        UpdateArrows();
    }

    //----------------------------------------------------------------------------------------------------
    void FixedUpdate()
    {
        // Ad cooldown spans are advanced on the fixed timestep, separate from the per-frame fades.
        if (_limitedAdPipsBuyEgg != null) _limitedAdPipsBuyEgg.UpdateTimeSpans();
        if (_limitedAdPipsHatchEgg != null) _limitedAdPipsHatchEgg.UpdateTimeSpans();
    }

    //----------------------------------------------------------------------------------------------------
    public override void OnNewScreensRegistered()
    {
        base.OnNewScreensRegistered();

        // Lets the tutorial layer draw over this screen.
        AddLayer(ScreenLayerFtue2._pInstance);
    }

    //----------------------------------------------------------------------------------------------------
    private bool _createEggPressed = true;     // Stops 2 eggs being crafted if the craft button is pressed twice really quickly.

    //----------------------------------------------------------------------------------------------------
    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // initialize
        _currentState = HatcheryUIState.BUY_NEST;
        // Clearing both nests and setting the panel alpha to 0 means the first UpdateSubPanels
        // call below runs the swap. That swap takes _nextNest from SwitchPanel and picks the real
        // starting state.
        _currentNest = null;
        _nextNest = null;

        // Starts fully transparent and fading in, so the first chosen panel fades up from 0.
        _alphaPanel = 0f;
        _alphaPanelFadeIn = true;

        _alpha = 0f;
        _exit = false;
        _interactable = false;

        _createEggPressed = false;

        // hide sub panels
        for (int i = 0; i < _gameObjectUIPanel.Length; i++)
        {
            // Every state panel starts hidden. The swap later activates only the one for the
            // chosen state.
            _gameObjectUIPanel[i]?.SetActive(false);

            // Each panel's alpha is set to 0 here, so a panel is never briefly visible at full
            // alpha when it is activated.
            if (_canvasGroupUIPanel[i] != null)
            {
                // set the alpha of each sub panel to match state fading
                _canvasGroupUIPanel[i].alpha = _alphaPanel;
            }
        }

        // check if the nest carousel initialized
        if (Hatchery.NestCarousel._pInstance != null)
        {
            // Queues the carousel's selected nest as the nest to show once the panel is at alpha
            // 0.
            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);
        }

        // arrows
        _alphaArrowL = 0f;
        _alphaArrowR = 0f;
        _showArrowL = false;
        _showArrowR = false;
        _alphaIndicatorArrowL = 0f;
        _alphaIndicatorArrowR = 0f;
        _showIndicatorArrowL = false;
        _showIndicatorArrowR = false;

        // logic
        UpdateMainPanel();
        UpdateSubPanels();
        UpdateArrows();

        // Refreshes the new-content marker on the nursery button from the nomball controller.
        _nurseryContent._pNewContent = ControllerNomballs._pHasNewContent;

        if (_txtCostEgg != null) _txtCostEgg.text = GameData._pInstance._pDustCostEggStandard.ToString("N0");
        if (_txtCostEggBtn != null)
        {
            // During the hatchery tutorial stage the dust cost label on the create button is
            // hidden. Otherwise it shows the standard cost with digit grouping, for example 1,500.
            if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
            {
                _txtCostEggBtn.gameObject.SetActive(false);
            }
            else
            {
                _txtCostEggBtn.gameObject.SetActive(true);
                _txtCostEggBtn.text = GameData._pInstance._pDustCostEggStandard.ToString("N0");
            }
        }

        // Tells both ad pip widgets the screen is visible again, so they can refresh their ad
        // availability.
        if (_limitedAdPipsBuyEgg != null) _limitedAdPipsBuyEgg.OnScreenShown();
        if (_limitedAdPipsHatchEgg != null) _limitedAdPipsHatchEgg.OnScreenShown();
    }

    //----------------------------------------------------------------------------------------------------
    protected override void OnExitScreen()
    {
        base.OnExitScreen();
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateMainPanel()
    {
        // update alpha fade
        if (_exit)
        {
            // On exit, the delay counts down to exactly 0. Mathf.Max stops it from going negative,
            // which the equality check below depends on.
            _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0f);

            if (_fadeDelay == 0f)
            {
                // Fades out at 4 per second. Once alpha hits 0, the code below runs on each later
                // frame while _exit stays set.
                _alpha = Mathf.Clamp01(_alpha - Time.deltaTime * 4f);
                if (_alpha <= 0f)
                {
                    // Marks the selected nest as crafting before handing its egg to the egg maker
                    // screen.
                    if (Hatchery.NestCarousel._pInstance != null && Hatchery.NestCarousel._pInstance._pSelectedNest != null)
                    {
                        Hatchery.NestCarousel._pInstance._pSelectedNest._pIsInCraftingMode = true;
                    }

                    if (Facades<ScreenFacade>.Instance != null && ScreenEggMaker._pInstance != null)
                    {
                        // Passes the selected nest's egg to the egg maker and shows that screen.
                        ScreenEggMaker._pInstance._pEgg = Hatchery.NestCarousel._pInstance._pSelectedNest._pEgg;
                        Facades<ScreenFacade>.Instance.ShowScreen(ScreenEggMaker._pInstance);
                    }
                }
            }
        }
        else
        {
            // fade in panel
            _alpha = Mathf.Clamp01(_alpha + Time.deltaTime * 4f);
        }

        // Writes the canvas alpha only when it differs, so a settled fade does no per-frame
        // assignment.
        if (_canvasGroup != null && _canvasGroup.alpha != _alpha)
        {
            _canvasGroup.alpha = _alpha;
        }
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateSubPanels()
    {
        // fade delay
        _panelFadeDelay = Mathf.Max(_panelFadeDelay - Time.deltaTime, 0f);

        // update alpha fade
        if (_panelFadeDelay == 0f)
        {
            if (_alphaPanelFadeIn)
            {
                // After any delay, the panel alpha moves by 4 per second toward 1 or 0, depending
                // on _alphaPanelFadeIn.
                _alphaPanel = Mathf.Clamp01(_alphaPanel + Time.deltaTime * 4f);
            }
            else
            {
                _alphaPanel = Mathf.Clamp01(_alphaPanel - Time.deltaTime * 4f);
            }
        }

        // Only the active state's panel gets the fading alpha. The bounds checks skip UNDEFINED
        // and any state without an array slot.
        if (_canvasGroupUIPanel != null
            && (int)_currentState >= 0
                && (int)_currentState < _canvasGroupUIPanel.Length
                && _canvasGroupUIPanel[(int)_currentState] != null
                && _canvasGroupUIPanel[(int)_currentState].alpha != _alphaPanel)
        {
            _canvasGroupUIPanel[(int)_currentState].alpha = _alphaPanel;
        }

        // check when panel has fully faded out
        if (_alphaPanel == 0f)
        {
            // A fully faded panel re-enables egg crafting. This is the point where the double-tap
            // guard set by CreateEgg is released.
            _createEggPressed = false;

            // Hides the outgoing state's panel before the state is re-derived from the new nest.
            if ((int)_currentState >= 0 && (int)_currentState < _gameObjectUIPanel.Length)
            {
                _gameObjectUIPanel[(int)_currentState]?.SetActive(false);
            }

            // The nest swap happens only at alpha 0, so the panel never shows one nest's content
            // while it is visible for another.
            _currentNest = _nextNest;

            // safety checks

            if (!_currentNest._pIsUnlocked)
            {
                // State is chosen in order. A locked nest means buy, no egg or an unfinished egg
                // means create, a hatched egg means the result panel, and anything else means the
                // grow panel.
                _currentState = HatcheryUIState.BUY_NEST;
            }
            else if (_currentNest._pEgg == null)
            {
                // An unlocked nest with no egg yet shows the create-egg panel.
                _currentState = HatcheryUIState.CREATE_EGG;
            }
            else if (_currentNest._pEgg._pState == Egg.eState.UNDEFINED || _currentNest._pEgg._pState == Egg.eState.CRAFTING)
            {
                // A half-made egg from the egg maker: creating the egg finishes it (Nest.CreateEggInstantly).
                _currentState = HatcheryUIState.CREATE_EGG;
            }
            else if (_currentNest._pEgg._pState == Egg.eState.HATCHED)
            {
                // The 5 second hold is set only on entering HATCHED. Otherwise each frame at alpha
                // 0 would reset it and the panel would never fade in.
                if (_currentState != HatcheryUIState.HATCHED)
                {
                    _currentState = HatcheryUIState.HATCHED;
                    _panelFadeDelay = 5f;//just in case hatching reaction times out, need to give crack a sec to run before panel fades (PlayButtonAnimation in OnBtnHatchFinal)
                }
            }
            else
            {
                // Growing eggs and eggs ready to hatch share this panel. UpdateGrowEggPanel
                // switches between the hatch, nurture and final-hatch buttons.
                _currentState = HatcheryUIState.GROW_EGG;
            }

            if ((int)_currentState >= 0 && (int)_currentState < _gameObjectUIPanel.Length)
            {
                // Activates the incoming panel at alpha 0. The fade-in then brings it up.
                _gameObjectUIPanel[(int)_currentState]?.SetActive(true);
            }

            // Setting this to fade-in ends the swap. On the next frame the alpha rises above 0, so
            // the swap does not run again until a later SwitchPanel.
            _alphaPanelFadeIn = true;
        }

        // update panel content

        switch (_currentState)
        {
            // Refreshes only the visible state's content each frame. UNDEFINED and MAX fall
            // through and refresh nothing.
            default: break;

            case HatcheryUIState.BUY_NEST: UpdateBuyNestPanel(); break;
            case HatcheryUIState.CREATE_EGG: UpdateCreateEggPanel(); break;
            case HatcheryUIState.GROW_EGG: UpdateGrowEggPanel(); break;
            case HatcheryUIState.HATCHED: UpdateHatchedPanel(); break;
        }
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateArrows()
    {
        // update arrow visibility

        if (Hatchery.NestCarousel._pInstance != null)
        {

            // An arrow shows only when a neighbour nest exists on that side. For example, index 0
            // of 5 nests hides the left arrow and shows the right one. Arrows are also hidden on
            // the hatched panel and during the tutorial.
            _showArrowL = _currentState != HatcheryUIState.HATCHED
                    && !ControllerFtue._pFtueActive
                    && (Hatchery.NestCarousel._pInstance._pSelectedNestIndex > 0);

            _showArrowR = _currentState != HatcheryUIState.HATCHED
                    && !ControllerFtue._pFtueActive
                    && (Hatchery.NestCarousel._pInstance._pSelectedNestIndex < Hatchery.NestCarousel._pInstance._pNumberOfNests - 1);
        }


        // Arrow alphas move by 3 per second toward shown or hidden, about a third of a second for
        // a full fade.
        _alphaArrowL = Mathf.Clamp01(_alphaArrowL + (_showArrowL ? Time.deltaTime * 3f : Time.deltaTime * -3f));
        _alphaArrowR = Mathf.Clamp01(_alphaArrowR + (_showArrowR ? Time.deltaTime * 3f : Time.deltaTime * -3f));

        if (_imgArrowL != null)
        {
            Color col = _imgArrowL.color;
            col.a = _alphaArrowL;
            // Assigns the colour only when its alpha actually changed, so a settled arrow is not
            // re-assigned every frame.
            if (_imgArrowL.color != col) _imgArrowL.color = col;
        }

        if (_imgArrowR != null)
        {
            Color col = _imgArrowR.color;
            col.a = _alphaArrowR;
            if (_imgArrowR.color != col) _imgArrowR.color = col;
        }

        // indicator arrows

        if (Hatchery.NestCarousel._pInstance != null)
        {
            // The carousel decides whether the extra indicator arrows should draw attention to
            // either side.
            _showIndicatorArrowL = Hatchery.NestCarousel._pInstance._pShouldIndicateLeft;
            _showIndicatorArrowR = Hatchery.NestCarousel._pInstance._pShouldIndicateRight;
        }

        _alphaIndicatorArrowL = Mathf.Clamp01(_alphaIndicatorArrowL + (_showIndicatorArrowL ? Time.deltaTime * 3f : Time.deltaTime * -3f));
        _alphaIndicatorArrowR = Mathf.Clamp01(_alphaIndicatorArrowR + (_showIndicatorArrowR ? Time.deltaTime * 3f : Time.deltaTime * -3f));

        if (_imgIndicatorArrowL != null)
        {
            Color col = _imgIndicatorArrowL.color;
            col.a = _alphaIndicatorArrowL;
            if (_imgIndicatorArrowL.color != col) _imgIndicatorArrowL.color = col;
        }

        if (_imgIndicatorArrowR != null)
        {
            Color col = _imgIndicatorArrowR.color;
            col.a = _alphaIndicatorArrowR;
            if (_imgIndicatorArrowR.color != col) _imgIndicatorArrowR.color = col;
        }
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateBuyNestPanel()
    {
        // calc cost to buy
        ulong cost = (ulong)_currentNest._pID * GameData._pInstance._pGemsCostToUnlockNest;

        // Cost scales with nest ID. For example, ID 3 with a per-nest gem cost of 50 gives 150
        // gems. The button stays tappable without enough gems when the premium shop is permitted,
        // so the tap can still reach the gem purchase check in OnBtnBuyNest.
        bool interactable = ControllerCurrency._pGems >= cost;
        if (_btnBuyNest != null) _btnBuyNest.interactable = ControllerCurrency._pGems >= cost;

        if (_btnBuyNest != null)
        {
            if (interactable || GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            {
                _btnBuyNest.interactable = true;
            }
            else
            {

                _btnBuyNest.interactable = false;
            }
        }


        // set ui info
        _txtBuyNestCost?.SetText(cost.ToString());
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateCreateEggPanel()
    {

        // The button is needed to compare and set interactability, so the panel is left untouched
        // without it.
        if (_btnCreateEgg == null)
        {
            return;
        }

        _createFromAdd = false;

        // The button is tappable when the player's dust covers the standard egg cost. For example,
        // 500 dust against a cost of 300 enables it.
        bool shouldInteract = _createFromAdd
                           || ControllerCurrency._pDusts >= (ulong)GameData._pInstance._pDustCostEggStandard;

        if (_btnCreateEgg.interactable != shouldInteract)
        {
            _btnCreateEgg.interactable = shouldInteract;
        }

        _goCreateEggFromAd.SetActive(false);

        // Switches the dust group only when its active state disagrees with the ad flag, which
        // avoids a SetActive call every frame.
        if (_goCreateEggFromDust != null && (_goCreateEggFromDust.activeInHierarchy == _createFromAdd))
        {
            _goCreateEggFromDust.SetActive(!_createFromAdd);
        }


    }

    //----------------------------------------------------------------------------------------------------
    void UpdateGrowEggPanel()
    {
        // While the panel fades out, its content is frozen rather than refreshed for an egg that
        // may be leaving.
        if (!_alphaPanelFadeIn)
        {
            return;
        }

        Egg egg = GetValidatedEgg();

        if (egg == null)
        {
            return;
        }


        // hatch countdown timer text


        string formattedHatchCountdown = egg._pHatchTimerSeconds == 0f
                                            ? LocalisationFacade.Instance.GetString("NURSERY_READY")
                                            : GlobalDefines.TimeSpanToFormattedString(TimeSpan.FromSeconds(egg._pHatchTimerSeconds), new Color(0.75f, 1f, 0.5f));

        // A hatch timer of exactly 0 shows the localised ready text instead of a countdown.
        _txtTimer?.SetText(formattedHatchCountdown);
        // nurture countdown timer text
        string formattedNurtureCountdown = GlobalDefines.TimeSpanToFormattedString(TimeSpan.FromSeconds(egg._pNurtureTimerSeconds), new Color(1f, 0.75f, 0.5f));
        _txtNurtureTime?.SetText(formattedNurtureCountdown);

        // hatch countdown timer slider
        if (_sliderTimer != null)
        {
            // The hatch slider uses the egg's own normalised progress. The nurture slider below
            // divides the remaining seconds by the configured maximum: 30 of 120 seconds gives
            // 0.25.
            _sliderTimer.value = egg._pHatchTimerNormalised;
        }
        // nurture countdown timer slider
        if (_sliderNurture != null)
        {
            float currentValue = egg._pNurtureTimerSeconds / GameData._pInstance._pNurtureTimerMaxSeconds;

            _sliderNurture.value = currentValue;
        }
        // hatch cost text

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            // During the hatchery tutorial stage the instant hatch is shown as free, which matches
            // OnBtnHatch skipping the gem charge in that stage.
            _txtHatchCost?.SetText(LocalisationFacade.Instance.GetString("FREE_TEXT"));
        }
        else
        {
            _txtHatchCost?.SetText(egg.GetHatchCost().ToString("N0"));
        }

        // hatch button closeable

        if (_btnHatch != null)
        {
            // The instant-hatch button appears only while the egg is still growing and reports
            // that it can hatch. A ready egg gets the final hatch button instead.
            _btnHatch.gameObject.SetActive(egg._pState != Egg.eState.READY_TO_HATCH
                                            && egg._pCanHatch);
        }

        // nurture button closeable

        if (_btnNurture != null)
        {


            if (_limitedAdPipsHatchEgg != null)
            {
                // With ad pips present, nurture is shown only when no hatch ad is offered, so
                // the two options replace each other; the hatch ad button is kept hidden below, so
                // nurture then shows.
                _btnNurture.gameObject.SetActive(egg._pState != Egg.eState.READY_TO_HATCH
                                            && !(_limitedAdPipsHatchEgg._pCanWatchAd && _btnHatchFromAd != null && _btnHatchFromAd.gameObject.activeSelf));
            }
            else
            {
                // Without ad pips, nurture shows whenever the egg is not yet ready to hatch.
                _btnNurture.gameObject.SetActive(egg._pState != Egg.eState.READY_TO_HATCH);
            }
        }

        // hatch from ad button closeable

        if (_btnHatchFromAd != null)
        {
            _btnHatchFromAd.gameObject.SetActive(false);
        }

        // hatch final button close

        if (_btnHatchFinal != null)
        {
            // The final hatch button is the only hatch option once the egg is ready.
            _btnHatchFinal.gameObject.SetActive(egg._pState == Egg.eState.READY_TO_HATCH);
        }

        // object tags visibility

        for (int i = 0; i < _gameObjectTag.Length; i++)
        {
            if (_gameObjectTag[i] != null)
            {
                // Shows only the tag whose index equals the egg's rarity value.
                _gameObjectTag[i].SetActive(i == (int)egg._pRarity);
            }
        }

        // The hatch cost is compared against the player's current gems each frame, so the button
        // state follows gem changes live.
        bool canAffordInstaHatch = ControllerCurrency._pGems >= egg.GetHatchCost();

        if (_btnHatch != null)
        {
            // An affordable or tutorial hatch is fully shown and tappable.
            if (canAffordInstaHatch || ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
            {
                _btnHatch.gameObject.GetComponent<CanvasGroup>().alpha = 1f;
                _btnHatch.gameObject.GetComponent<Button>().interactable = true;
            }
            else
            {
                // When unaffordable, the button is dimmed and disabled only if the premium shop is
                // not permitted. Otherwise it keeps its last state, so a tap can lead into the gem
                // purchase check.
                if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
                {
                    _btnHatch.gameObject.GetComponent<CanvasGroup>().alpha = 0.5f;
                    _btnHatch.gameObject.GetComponent<Button>().interactable = false;
                }
            }
        }
    }

    //----------------------------------------------------------------------------------------------------
    void UpdateHatchedPanel()
    {
        // Does nothing when the carousel, selected nest or egg is missing.
        Egg egg = GetValidatedEgg();

        if (egg == null)
        {
            return;
        }

        // Name and description come from localisation keys on the hatched nomball's data.
        _txtNomballName.text = LocalisationFacade.Instance.GetString(egg._pNomballData._pDisplayNameNode);

        for (int i = 0; i < _gameObjectTag_Hatched.Length; i++)
        {
            if (_gameObjectTag_Hatched[i] != null)
            {
                // Rarity tags here follow the nomball's reward rarity, not the egg's rarity used
                // on the grow panel.
                _gameObjectTag_Hatched[i].SetActive(i == (int)egg._pNomballData._pRewardRarity);
            }
        }



        _txtNomballDescription.text = LocalisationFacade.Instance.GetString(egg._pNomballData._pDescriptionNode);
        // The duplicate flag chooses between the two results. A new nomball offers send to
        // nursery, and a duplicate shows the shard bar and the collect shards button.
        _transDuplicate.gameObject.SetActive(ControllerHatchery._pInstance._pWasLastNomballAwardedDuplicate);
        _btnSendToNursery.gameObject.SetActive(!ControllerHatchery._pInstance._pWasLastNomballAwardedDuplicate);
        _btnCollectShards.gameObject.SetActive(ControllerHatchery._pInstance._pWasLastNomballAwardedDuplicate);



        // The shard progress bar appears only for duplicates.
        _transBarProgress.gameObject.SetActive(ControllerHatchery._pInstance._pWasLastNomballAwardedDuplicate);

        if (ControllerHatchery._pInstance._pWasLastNomballAwardedDuplicate)
        {
            if (_imgNomballBarProgress != null)
            {
                // Both the bar icon and the collect button use the nomball's ball-state sprite.
                _imgNomballBarProgress.sprite = egg._pNomballData.GetSpriteForState(GameDefines.eNomballState.BALL);
            }


            if (_imgNomballCollectBtn != null)
            {
                _imgNomballCollectBtn.sprite = egg._pNomballData.GetSpriteForState(GameDefines.eNomballState.BALL);
            }

            // Shard counts are read from the player's inventory entry for this nomball. No entry
            // means the label and bar are left as they were.
            NomballInventory nomballInventoryInstance = ControllerNomballs._pInstance.GetNomballInventroyInstance(egg._pNomballID);

            if (nomballInventoryInstance != null)
            {
                if (_txtBarProgress != null)
                {
                    // The label shows current shards over the shards needed for the next level,
                    // for example 3/12.
                    _txtBarProgress.text = nomballInventoryInstance._shards + "/" + nomballInventoryInstance.CalculateShardsForNextLevel();
                }


                // Width is interpolated between the min and max widths. With a min of 20, a max of
                // 220 and 3/12 shards, the width is 20 + 200 × 0.25 = 70.
                float barLength = _barWidthMin + (_barWidthMax - _barWidthMin) * ((float)nomballInventoryInstance._shards / (float)nomballInventoryInstance.CalculateShardsForNextLevel());

                if (_transBarFill != null)
                {
                    // Only the width changes. The height cached in Awake is kept.
                    _transBarFill.sizeDelta = new Vector2(barLength, _barHeight);
                }

            }
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void SwitchPanel(Nest nest)
    {

        // Refreshes the nursery new-content marker whenever the shown nest changes.
        _nurseryContent._pNewContent = ControllerNomballs._pHasNewContent;

        // Starts the panel fade-out and records the target. UpdateSubPanels performs the actual
        // nest and state swap once the alpha reaches 0.
        _alphaPanelFadeIn = false;
        _nextNest = nest;
    }

    //----------------------------------------------------------------------------------------------------
    void ScrollLeft()
    {
        // Scrolling is refused during the tutorial and at the carousel's first nest.
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (Hatchery.NestCarousel._pInstance == null)
        {
            return;
        }

        if (Hatchery.NestCarousel._pInstance._pSelectedNestIndex <= 0)
        {
            return;
        }

        // Moves the carousel selection first, then queues the panel switch to the newly selected
        // nest.
        Hatchery.NestCarousel._pInstance._pSelectedNestIndex--;

        SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);
    }

    //----------------------------------------------------------------------------------------------------
    void ScrollRight()
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (Hatchery.NestCarousel._pInstance == null)
        {
            return;
        }

        if (Hatchery.NestCarousel._pInstance._pSelectedNestIndex >= Hatchery.NestCarousel._pInstance._pNumberOfNests - 1)
        {
            return;
        }

        Hatchery.NestCarousel._pInstance._pSelectedNestIndex++;

        SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnNurture()
    {
        // Ignores taps while the hatchery controller is still loading saved data.
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        Egg egg = GetValidatedEgg();

        // Nurturing works only on the grow panel with an egg present and both fades complete.
        if (egg != null && _interactable && _currentState == HatcheryUIState.GROW_EGG)
        {
            _animBtnNurture?.Play();

            if (GameData._pInstance != null)
            {
                // Each tap adds the configured nurture amount to the egg's nurture timer.
                egg.AddToNurtureTimer(GameData._pInstance._pNurtureTimerClickAmount);
            }
        }
    }

    //----------------------------------------------------------------------------------------------------
    public static System.Action _OnBtnHatchEggPressed;

    public void OnBtnHatch()
    {
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        // During the hatchery tutorial stage the hatch is free. The tutorial step can still refuse
        // it through _pCanHatch.
        bool isOffer = false;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            FtueModHatchery mod = ControllerFtue._pInstance._pCurrentMod as FtueModHatchery;

            if (mod != null && !mod._pCanHatch)
            {
                return;
            }


            isOffer = true;
        }


        Egg egg = GetValidatedEgg();

        // The same conditions that show the instant-hatch button must still hold at tap time.
        if (egg != null && egg._pCanHatch && _interactable && _currentState == HatcheryUIState.GROW_EGG)
        {
            // Outside the tutorial the hatch cost is removed only when the gem purchase check
            // reports it can be afforded. Otherwise the shortfall is reported to analytics and the
            // hatch is abandoned.
            if (!isOffer
                && Screen_GemPurchasePopup.CheckIfCanAffordGemPurchase(egg.GetHatchCost()))
            {
                ControllerCurrency.GemsRemove(egg.GetHatchCost(), eEventReasonCurrencyHardSpend.EGG_HATCH_SPEEDUP);
            }
            else if (!isOffer)
            {
                AnalyticsManager.OnGemsLacking((int)egg.GetHatchCost(), eEventReasonCurrencyHardSpend.EGG_HATCH_SPEEDUP);
                return;
            }


            // The egg is hatched before the panel switch, so the swap after the fade-out sees the
            // HATCHED state and shows the result panel.
            egg.Hatch();

            // The returned value holds the panel before it starts fading, so the hatch button
            // animation can play first.
            _panelFadeDelay = PlayButtonAnimation(_animBtnHatch);

            // Re-selects the same nest. The fade-out then re-reads its egg and moves the panel to
            // the hatched state.
            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);

            // Static hook fired after every successful hatch. The ad and final-hatch paths fire it
            // too.
            _OnBtnHatchEggPressed?.Invoke();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnHatchFromAd()
    {
        // An ad hatch needs ad pips with an ad currently available, no pending load and no
        // tutorial stage.
        if (_limitedAdPipsHatchEgg == null)
        {
            return;
        }

        if (!_limitedAdPipsHatchEgg._pCanWatchAd)
        {
            return;
        }

        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            return;
        }


        Egg egg = GetValidatedEgg();

        // Same eligibility as the paid hatch: a hatchable egg, full fades and the grow panel.
        if (egg == null || !egg._pCanHatch || !_interactable || _currentState != HatcheryUIState.GROW_EGG)
        {
            return;
        }

        // The click is logged before the ad readiness check, so a click that ends at the no-advert
        // popup is also counted.
        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT_HATCH, "watch_ad");

        if (PrinoLix.Ads.AdFacade._pInstance != null)
        {
            // With no reward video ready, or the no-ad path forced in game data, the no-advert
            // popup is shown at most once and the hatch is abandoned.
            if (!PrinoLix.Ads.AdFacade._pInstance._pRewardVideoReady
                || GameData._pInstance._forceNoAdFoundProcedure)
            {
                if (Screen_NoAdvert._pInstance != null
                    && !Screen_NoAdvert._pInstance._pIsShowing)
                {
                    Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                }

                return;
            }
        }

        // Blocks further taps until the next Update recomputes the flag from the fades.
        _interactable = false;

        // The outcome arrives in OnRewardVideoHatchContinue with a rewarded flag.
        ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoHatchContinue, ANALYTICS_AD_PLACEMENT_HATCH, ANALYTICS_AD_LOCATION);
    }

    //----------------------------------------------------------------------------------------------------
    void OnRewardVideoHatchContinue(bool rewarded)
    {
        // A video that was not rewarded leaves the egg and the ad pips unchanged.
        if (rewarded)
        {
            // Uses up one ad pip before the free hatch is granted.
            _limitedAdPipsHatchEgg.OnAdWatched();

            // The egg is fetched again at callback time, from whichever nest is selected then.
            GetValidatedEgg().Hatch();

            _panelFadeDelay = PlayButtonAnimation(_animBtnHatchFromAd);

            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);

            _OnBtnHatchEggPressed?.Invoke();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnHatchFinal()
    {
        // The final hatch is free and is not gated by gems. Only loading and the tutorial step's
        // _pCanHatch can refuse it.
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            FtueModHatchery mod = ControllerFtue._pInstance._pCurrentMod as FtueModHatchery;

            if (mod != null && !mod._pCanHatch)
            {
                return;
            }
        }

        GetValidatedEgg();
        Egg egg = GetValidatedEgg();

        // The state must be GROW_EGG because ready eggs stay on the grow panel until this hatch
        // moves them to HATCHED.
        if (egg != null && egg._pCanHatch && _interactable && _currentState == HatcheryUIState.GROW_EGG)
        {
            egg.Hatch();

            _panelFadeDelay = PlayButtonAnimation(_animBtnHatchFinal);

            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);

            _OnBtnHatchEggPressed?.Invoke();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnBuyNest()
    {
        // Buying nests is blocked during loading and during any tutorial.
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Recomputes the same ID-scaled cost that the buy panel displays.
        ulong cost = (ulong)_currentNest._pID * GameData._pInstance._pGemsCostToUnlockNest;

        if (_interactable && _currentState == HatcheryUIState.BUY_NEST)
        {
            // Gems are removed only when the gem purchase check reports them affordable. Otherwise
            // the shortfall is reported to analytics and nothing is unlocked.
            if (Screen_GemPurchasePopup.CheckIfCanAffordGemPurchase(cost))
            {
                ControllerCurrency.GemsRemove(cost, eEventReasonCurrencyHardSpend.HATCHERY_NEST_PURCHASE);

                // Unlocks the carousel's selected nest. Buying requires the BUY_NEST state, so
                // this is the nest the panel shows.
                Hatchery.NestCarousel._pInstance._pSelectedNest.Unlock();

                _panelFadeDelay = PlayButtonAnimation(_animBtnBuyNest);

                // The fade-out re-reads the now unlocked nest, so the panel leaves BUY_NEST.
                SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);
            }
            else
            {
                AnalyticsManager.OnGemsLacking((int)cost, eEventReasonCurrencyHardSpend.HATCHERY_NEST_PURCHASE);
            }
        }
    }

    //----------------------------------------------------------------------------------------------------

    public static System.Action _OnBtnCreateEggPressed;

    //----------------------------------------------------------------------------------------------------
    public void OnBtnCreateEgg()
    {
        // Ignores taps while saved hatchery data is still loading.
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        // The ad branch mirrors the ad hatch: log the click, fall back to the no-advert popup if
        // no video is ready, otherwise play the reward video.
        if (_createFromAdd && _limitedAdPipsBuyEgg != null)
        {
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT_BUY, "watch_ad");

            if (PrinoLix.Ads.AdFacade._pInstance != null)
            {
                if (!PrinoLix.Ads.AdFacade._pInstance._pRewardVideoReady
                    || GameData._pInstance._forceNoAdFoundProcedure)
                {
                    if (Screen_NoAdvert._pInstance != null
                        && !Screen_NoAdvert._pInstance._pIsShowing)
                    {
                        Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                    }

                    return;
                }
            }

            _interactable = false;

            ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoCreateEggContinue, ANALYTICS_AD_PLACEMENT_BUY, ANALYTICS_AD_LOCATION);
        }
        else
        {
            // The guard flag stops a second tap from crafting again before the panel has faded.
            if (ControllerCurrency._pDusts >= (ulong)GameData._pInstance._pDustCostEggStandard && !_createEggPressed)
            {
                // CreateEgg can still refuse because of the tutorial step, the fades or the panel
                // state. It sets _createEggPressed only when an egg is actually made.
                CreateEgg();
                // Dust is charged only if an egg was actually made. For example, 500 dust and a
                // cost of 300 leaves 200.
                if (_createEggPressed)
                {
                    ControllerCurrency.DustsRemove((ulong)GameData._pInstance._pDustCostEggStandard, eEventReasonCurrencySoftSpend.EGG_CREATE);
                }
            }
        }
    }

    //----------------------------------------------------------------------------------------------------
    void OnRewardVideoCreateEggContinue(bool rewarded)
    {
        // A rewarded video uses up a buy-egg pip and creates the egg without charging dust.
        if (rewarded)
        {
            // Uses up one buy-egg ad pip before creating the egg.
            _limitedAdPipsBuyEgg.OnAdWatched();

            CreateEgg();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void CreateEgg(GameDefines.eRarity debugRarity = GameDefines.eRarity.NONE)
    {
        // The tutorial step can forbid crafting through _pCanCraft.
        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            FtueModHatchery mod = ControllerFtue._pInstance._pCurrentMod as FtueModHatchery;

            if (mod != null && !mod._pCanCraft)
            {
                return;
            }
        }

        // Crafting needs the create-egg panel, full fades and no craft already made since the
        // panel last faded.
        if (_interactable && _currentState == HatcheryUIState.CREATE_EGG && !_createEggPressed)
        {
            if (Hatchery.NestCarousel._pInstance != null && Hatchery.NestCarousel._pInstance._pSelectedNest != null)
            {
                // debugRarity defaults to NONE and is passed through to the selected nest's egg
                // creation.
                Hatchery.NestCarousel._pInstance._pSelectedNest.CreateEggInstantly(debugRarity);
            }

            // Holds the panel for the create button animation before the switch fades it out.
            _panelFadeDelay = PlayButtonAnimation(_animBtnCreateEgg);

            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);


            // Set after the switch and cleared when the panel reaches alpha 0. OnBtnCreateEgg also
            // reads it to decide whether to charge dust.
            _createEggPressed = true;

            _OnBtnCreateEggPressed?.Invoke();
        }
    }

    //----------------------------------------------------------------------------------------------------
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        // Does nothing if another handler has already taken the back press.
        if (isHandled)
        {
            return;
        }

        // Back acts like the forest button and always claims the press, even when the tutorial
        // stops the location change.
        OnBtnForest();
        isHandled = true;
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnForest()
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Requests a move to the merge game location and passes a callback that reports leaving
        // the nursery to the earnings controller.
        ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.MERGE_GAME, () => ControllerEarningsPerSecond.OnExitNursery());
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnHatchery()
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Requests a change to the hatchery location unless a tutorial is active.
        ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.HATCHERY);
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnEggMaker()
    {
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Opens the egg maker location, blocked during loading and during any tutorial.
        ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.EGG_MAKER);
    }

    //----------------------------------------------------------------------------------------------------
    public static System.Action _OnBtnGoToNursery;

    public void OnBtnNursery()
    {
        // During the hatchery tutorial stage the step can forbid leaving for the nursery.
        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            FtueModHatchery mod = ControllerFtue._pInstance._pCurrentMod as FtueModHatchery;

            if (mod != null && !mod._pCanGoToNursery)
            {
                return;
            }
        }

        // Listeners are notified before the location change is requested.
        _OnBtnGoToNursery?.Invoke();
        ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.NURSERY);
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnLeft()
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Scrolling by button follows the same rules as swiping.
        if (_pIsScrollingAllowed)
        {
            ScrollLeft();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnRight()
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (_pIsScrollingAllowed)
        {
            ScrollRight();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnEndDrag(BaseEventData eventData)
    {
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (_pIsScrollingAllowed)
        {
            // The cast assumes the drag comes from the pointer event system.
            PointerEventData newEventData = (PointerEventData)eventData;

            // Only the direction counts, not the distance. For example, a drag of (120, -40)
            // normalises to about (0.95, -0.32).
            Vector2 dragDirection = (newEventData.position - newEventData.pressPosition).normalized;

            // Mostly vertical drags are ignored. A zero-length drag normalises to zero, fails this
            // test and scrolls nothing.
            if (Mathf.Abs(dragDirection.x) > Mathf.Abs(dragDirection.y))
            {
                // Dragging right reveals the previous nest, dragging left the next.
                if (dragDirection.x > 0f)
                {
                    ScrollLeft();
                }
                else
                {
                    ScrollRight();
                }
            }
        }
    }

    //----------------------------------------------------------------------------------------------------
    public static System.Action _OnBtnSendEggPressed;

    public void OnBtnSendToNursery()
    {
        // Loading state and the tutorial step's _pCanSendToNursery gate sending the nomball on.
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.HATCHERY)
        {
            FtueModHatchery mod = ControllerFtue._pInstance._pCurrentMod as FtueModHatchery;

            if (mod != null && !mod._pCanSendToNursery)
            {
                return;
            }
        }

        // Only valid on the hatched result panel with both fades complete.
        if (_interactable && _currentState == HatcheryUIState.HATCHED)
        {
            // Cleans up the hatched egg. The switch then re-reads the nest, and a nest without an
            // egg shows the create-egg panel.
            GetValidatedEgg()?.CleanUp();

            _panelFadeDelay = PlayButtonAnimation(_animBtnSendToNursery);

            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);

            _OnBtnSendEggPressed?.Invoke();
        }
    }

    //----------------------------------------------------------------------------------------------------
    public void OnBtnCollectShards()
    {
        if (ControllerHatchery._pInstance._pIsLoadingFromPlayerPrefs) return;

        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        // Same flow as sending to the nursery, but blocked during any tutorial and with no static
        // hook fired.
        if (_interactable && _currentState == HatcheryUIState.HATCHED)
        {
            // Cleans up the hatched egg, then switches the panel so the nest is re-read after the
            // fade-out.
            GetValidatedEgg()?.CleanUp();

            _panelFadeDelay = PlayButtonAnimation(_animBtnCollectShards);

            SwitchPanel(Hatchery.NestCarousel._pInstance._pSelectedNest);
        }
    }

    //----------------------------------------------------------------------------------------------------
    Egg GetValidatedEgg()
    {
        // Each missing link gives null, so callers only need one null check on the result.
        if (Hatchery.NestCarousel._pInstance == null)
        {
            return null;
        }

        if (Hatchery.NestCarousel._pInstance._pSelectedNest == null)
        {
            return null;
        }

        if (Hatchery.NestCarousel._pInstance._pSelectedNest._pEgg == null)
        {
            return null;
        }

        // Always the carousel's current selection, which a scroll can make differ from
        // _currentNest until the panel swap runs.
        return Hatchery.NestCarousel._pInstance._pSelectedNest._pEgg;
    }

    //----------------------------------------------------------------------------------------------------
    void AddDebugMenu()
    {
        // Debug buttons call CreateEgg with a fixed rarity. They pass the same tutorial, fade and
        // state checks but charge no dust.
        MirevexDebugMenu hatcheryDebugMenu = new MirevexDebugMenu("HATCHERY");

        // One button per rarity from common to legendary, each passing that rarity to CreateEgg.
        hatcheryDebugMenu.AddButton(new MirevexDebugMenuButton(hatcheryDebugMenu, "CRAFT COMMON EGG", () => CreateEgg(GameDefines.eRarity.COMMON)));

        hatcheryDebugMenu.AddButton(new MirevexDebugMenuButton(hatcheryDebugMenu, "CRAFT UNCOMMON EGG", () => CreateEgg(GameDefines.eRarity.UNCOMMON)));

        hatcheryDebugMenu.AddButton(new MirevexDebugMenuButton(hatcheryDebugMenu, "CRAFT RARE EGG", () => CreateEgg(GameDefines.eRarity.RARE)));

        hatcheryDebugMenu.AddButton(new MirevexDebugMenuButton(hatcheryDebugMenu, "CRAFT EPIC EGG", () => CreateEgg(GameDefines.eRarity.EPIC)));

        hatcheryDebugMenu.AddButton(new MirevexDebugMenuButton(hatcheryDebugMenu, "CRAFT LEGENDARY EGG", () => CreateEgg(GameDefines.eRarity.LEGENDARY)));

        // Registers the hatchery menu as a root debug menu.
        MirevexDebugMenuManager.RegisterRootDebugMenu(hatcheryDebugMenu);
    }
}
