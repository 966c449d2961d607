/*
 * Runs a one-time consent sequence before the game loads: a terms panel, an age picker and, when
 * the ad facade asks for it, an ad-permission panel, all over a background that fades in first and
 * out last. Update advances a single state value each frame, fading panels and swapping which one
 * is active. Button handlers act only while the state matches their panel; they save the answer in
 * PlayerPrefs, take a fade delay from the button animation and move the state on. OnShowScreen
 * resets everything and jumps to EXIT when saved answers show the sequence is done, so the screen
 * goes straight to loading.
 */
using UnityEngine;
using UnityEngine.UI;

public class Screen_TermsOfService : ScreenBaseProject
{
    // DEBUG
    private const string DEBUG_LOG_PREFIX = "[Screen_TermsOfService] ";

    // ENUMS
    private enum eConsentFlow
    {
        /// <summary>
        /// States in their normal order; FADEIN_TOS and FADEIN_ADS have no Update case, so the flow
        /// waits in them until BtnAcceptTerms, BtnAcceptAds or BtnDenyAds moves it on.
        /// </summary>
        FADEIN_BG, FADEIN_TOS, FADEOUT_TOS,
        FADEIN_AGE_GATE, UPDATE_AGE_GATE, FADEOUT_AGE_GATE,
        FADEIN_ADS, FADEOUT_ADS,
        FADEOUT_BG, EXIT, FINISHED
    }

    // PREFS KEYS
    private const string PREFS_KEY_HAS_ACCEPTED_TOS = "HATOS";
    /// <summary>
    /// Holds the chosen age, not a flag, though OnShowScreen only checks that the key exists.
    /// </summary>
    private const string PREFS_KEY_HAS_FINISHED_AGE_GATE = "HFAG";
    /// <summary>
    /// Written with 1 on both accept and deny, so it records that the question was answered, not
    /// the answer.
    /// </summary>
    private const string PREFS_KEY_HAS_ACCEPTED_ADS = "HAADS";

    // STATICS
    private static Screen_TermsOfService _instance;

    // REFERENCES
    [SerializeField]
    private Transform _transformSwirl = null;
    [SerializeField]
    private CanvasGroup _canvasGroupBg = null;
    [SerializeField]
    private CanvasGroup _canvasGroupTerms = null;
    [SerializeField]
    private CanvasGroup _canvasGroupAgeGate = null;
    [SerializeField]
    private CanvasGroup _canvasGroupAds = null;
    [SerializeField]
    private GameObject _panelTerms = null;
    [SerializeField]
    private GameObject _panelAgeGate = null;
    [SerializeField]
    private GameObject _panelAds = null;
    [SerializeField]
    private Animation _animationTerms = null;
    [SerializeField]
    private Animation _animationAgeGate = null;
    [SerializeField]
    private Animation _animationAds = null;
    [SerializeField]
    private ScrollRect _scrollRectAges = null;
    [SerializeField]
    private Button _buttonAgeGateOk = null;
    [SerializeField]
    private Animation _animationBtnTermsOfService = null;
    [SerializeField]
    private Animation _animationBtnAcceptTerms = null;
    [SerializeField]
    private Animation _animationBtnPrivacyPolicy = null;
    [SerializeField]
    private Animation _animationBtnAcceptAge = null;
    [SerializeField]
    private Animation _animationBtnDenyAds = null;
    [SerializeField]
    private Animation _animationBtnAcceptAds = null;

    // PROPERTIES
    public static Screen_TermsOfService _pInstance
    {
        get { return _instance; }
    }

    /// <summary>
    /// Stays -1 until the age list has settled exactly on an entry.
    /// </summary>
    public int _pSelectedAge
    {
        get { return _selectedAge; }
    }

    // MEMBERS
    private eConsentFlow _consentFlow = eConsentFlow.FADEIN_BG;
    /// <summary>
    /// Seconds to wait after a button press, counted down in the fade-out states before the panel's
    /// alpha starts dropping.
    /// </summary>
    private float _fadeDelay = 0.0f;

    private bool _dragging = false;
    /// <summary>
    /// Set when the first drag ends and cleared only in OnShowScreen; age snapping does not run
    /// before the user has scrolled once.
    /// </summary>
    private bool _firstDrag = false;
    /// <summary>
    /// Normalized vertical scroll position for each age index, built by InitAgeScrollRect.
    /// </summary>
    private float[] _agePositions = null;
    private int _selectedAge = -1;

    /// <summary>
    /// Invoked only by BtnAcceptAds, not when ads are denied.
    /// </summary>
    public static System.Action _OnAcceptedAds;

    protected override void Awake()
    {
        base.Awake();

        // Only the first instance becomes _pInstance; a later Awake leaves it in place.
        if (_instance == null)
        {
            _instance = this;
        }
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // Reset canvases (set to 0 alpha and active).
        if (_canvasGroupBg != null) { _canvasGroupBg.alpha = 0.0f; }
        if (_canvasGroupTerms != null) { _canvasGroupTerms.alpha = 0.0f; }
        if (_canvasGroupAgeGate != null) { _canvasGroupAgeGate.alpha = 0.0f; }
        if (_canvasGroupAds != null) { _canvasGroupAds.alpha = 0.0f; }
        _panelTerms?.SetActive(false);
        _panelAgeGate?.SetActive(false);
        _panelAds?.SetActive(false);

        if (_buttonAgeGateOk != null)
        {
            _buttonAgeGateOk.interactable = false;
        }

        _consentFlow = eConsentFlow.FADEIN_BG;
        _fadeDelay = 0.0f;

        _dragging = false;
        _firstDrag = false;
        _selectedAge = -1;

        // The sequence is skipped when the ad question was answered, or when the age gate was
        // finished and the facade no longer needs ad permission; with the age key saved but ad
        // permission still needed, the whole sequence is shown again from the terms panel.
        bool shouldSkipTermsOfServiceAndAgeGate = false;
        bool hasSeenAccountAgeConsent = PlayerPrefs.HasKey(PREFS_KEY_HAS_ACCEPTED_ADS);
        if (hasSeenAccountAgeConsent)
        {
            shouldSkipTermsOfServiceAndAgeGate = true;
        }
        if (PlayerPrefs.HasKey(PREFS_KEY_HAS_FINISHED_AGE_GATE) && (ProjectAdFacade._pShouldAskAdPermission == false))
        {
            shouldSkipTermsOfServiceAndAgeGate = true;
        }

        // If we don't need to ask for account age data, just skip to the exit flow.
        if (shouldSkipTermsOfServiceAndAgeGate == true)
        {
            // The next Update then requests loading once via the EXIT case.
            _consentFlow = eConsentFlow.EXIT;
        }
    }

    protected override void Update()
    {
        base.Update();

        switch (_consentFlow)
        {
            case eConsentFlow.FADEIN_BG:
                {
                    if (_canvasGroupBg != null)
                    {
                        // Alpha rises 2 per second, so about half a second; Clamp01 lets it land
                        // on exactly 1.0 so the equality check can fire.
                        _canvasGroupBg.alpha = Mathf.Clamp01(_canvasGroupBg.alpha + (Time.deltaTime * 2.0f));
                        if (_canvasGroupBg.alpha == 1.0f)
                        {
                            _consentFlow = eConsentFlow.FADEIN_TOS;
                            _panelTerms?.SetActive(true);
                            _animationTerms?.Play();
                        }
                    }
                }
                break;

            case eConsentFlow.FADEOUT_TOS:
                {
                    if (_canvasGroupTerms != null)
                    {
                        // The delay counts down first, then alpha drops 4 per second, about a
                        // quarter second.
                        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                        if (_fadeDelay == 0.0f)
                        {
                            _canvasGroupTerms.alpha = Mathf.Clamp01(_canvasGroupTerms.alpha - (Time.deltaTime * 4.0f));
                        }
                    }

                    // Once the terms panel is fully transparent it is swapped for the age gate.
                    if (_canvasGroupTerms.alpha == 0.0f)
                    {
                        _consentFlow = eConsentFlow.FADEIN_AGE_GATE;
                        _panelTerms?.SetActive(false);
                        _panelAgeGate?.SetActive(true);
                        _animationAgeGate?.Play();
                        // Analytics
                        AnalyticsManager.OnAgeGateShown();
                    }
                }
                break;

            case eConsentFlow.FADEIN_AGE_GATE:
                {
                    // The state holds until the age gate animation stops; until then
                    // InitAgeScrollRect runs every frame, pinning the list at the top.
                    if ((_animationAgeGate != null) && !_animationAgeGate.isPlaying)
                    {
                        _consentFlow = eConsentFlow.UPDATE_AGE_GATE;
                    }
                    InitAgeScrollRect();
                }
                break;

            case eConsentFlow.UPDATE_AGE_GATE:
                {
                    UpdateAgeScrollRect();
                }
                break;

            case eConsentFlow.FADEOUT_AGE_GATE:
                {
                    if (_canvasGroupAgeGate != null)
                    {
                        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                        if (_fadeDelay == 0.0f)
                        {
                            _canvasGroupAgeGate.alpha = Mathf.Clamp01(_canvasGroupAgeGate.alpha - (Time.deltaTime * 4.0f));
                        }
                    }

                    // After the age gate fades, the ad panel is shown only if the facade still
                    // asks for permission; otherwise the background fades straight out.
                    if (_canvasGroupAgeGate.alpha == 0.0f)
                    {
                        _panelAgeGate?.SetActive(false);

                        if (ProjectAdFacade._pShouldAskAdPermission)
                        {
                            _consentFlow = eConsentFlow.FADEIN_ADS;
                            _panelAds?.SetActive(true);
                            _animationAds?.Play();
                            // Analytics
                            AnalyticsManager.OnGdprShown();
                        }
                        else
                        {
                            _consentFlow = eConsentFlow.FADEOUT_BG;
                        }
                    }
                }
                break;

            case eConsentFlow.FADEOUT_ADS:
                {
                    if (_canvasGroupAds != null)
                    {
                        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                        if (_fadeDelay == 0.0f)
                        {
                            _canvasGroupAds.alpha = Mathf.Clamp01(_canvasGroupAds.alpha - (Time.deltaTime * 4.0f));
                        }
                    }
                    
                    if (_canvasGroupAds.alpha == 0.0f)
                    {
                        _consentFlow = eConsentFlow.FADEOUT_BG;
                        _panelAds?.SetActive(false);
                    }
                }
                break;

            case eConsentFlow.FADEOUT_BG:
                {
                    if (_canvasGroupBg != null)
                    {
                        // Background fades out at 2 per second, mirroring FADEIN_BG.
                        _canvasGroupBg.alpha = Mathf.Clamp01(_canvasGroupBg.alpha - (Time.deltaTime * 2.0f));
                    }
                    if (_canvasGroupBg.alpha == 0.0f)
                    {
                        _consentFlow = eConsentFlow.EXIT;
                    }
                }
                break;

            case eConsentFlow.EXIT:
                {
                    // FINISHED is set before the call so loading is requested only once.
                    _consentFlow = eConsentFlow.FINISHED;
                    ContinueLoadingGame();
                }
                break;

            case eConsentFlow.FINISHED:
                {
                }
                break;
        }

        if (_transformSwirl != null)
        {
            // The swirl turns 60 degrees per second about z in every state, including FINISHED.
            _transformSwirl.Rotate(0.0f, 0.0f, -(Time.deltaTime * 60.0f));
        }
    }

    void OnDestroy()
    {
        // Clears the static reference when this screen is destroyed, so _pInstance then returns
        // null.
        if (_instance != null)
        {
            _instance = null;
        }
    }

    private void ContinueLoadingGame()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "ContinueLoadingGame");
        // Fades to black onto the initial loading screen, and once that is shown loads the
        // "Loading" scene.
        Facades<ScreenFacade>.Instance.ShowScreen("ScreenLoadingInitial", fadeToBlack: true, fromUpdate: false, delegate
        {
            DefaultSceneLoader.LoadLevel("Loading", unloadUnused: true, unloadResources: false);
        });
    }

    // BUTTONS
    public void BtnTermsOfService()
    {
        // Each handler returns early unless the flow is in its panel's state, so presses during
        // fades or after moving on do nothing.
        if (_consentFlow != eConsentFlow.FADEIN_TOS) { return; }

        Application.OpenURL(LocalisationFacade.Instance.GetString("TOS_URL"));
        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        AnalyticsManager.OnTermsOfServiceRead();

        // The state stays FADEIN_TOS, so this delay is only used if a later press doesn't
        // overwrite it first.
        _fadeDelay = PlayButtonAnimation(_animationBtnTermsOfService);
    }

    public void BtnAcceptTerms()
    {
        if (_consentFlow != eConsentFlow.FADEIN_TOS) { return; }

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        _consentFlow = eConsentFlow.FADEOUT_TOS;
        PlayerPrefs.SetInt(PREFS_KEY_HAS_ACCEPTED_TOS, 1);

        _fadeDelay = PlayButtonAnimation(_animationBtnAcceptTerms);
    }

    public void BtnAcceptAge()
    {
        if (_consentFlow != eConsentFlow.UPDATE_AGE_GATE) { return; }

        // age
        ProjectAdFacade.SetAge(_selectedAge);
        // Analytics gets the real age only when the facade treats it as adult; otherwise -1.
        int userAge = ProjectAdFacade._pIsPlayerAdultAge ? _selectedAge : -1;
        // analytics
        MelsaliaAnalyticsGlobals.OnUserAgeSet(userAge);

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        _consentFlow = eConsentFlow.FADEOUT_AGE_GATE;
        PlayerPrefs.SetInt(PREFS_KEY_HAS_FINISHED_AGE_GATE, _selectedAge);

        _fadeDelay = PlayButtonAnimation(_animationBtnAcceptAge);
    }

    public void BtnPrivacyPolicy()
    {
        if (_consentFlow != eConsentFlow.UPDATE_AGE_GATE) { return; }

        Application.OpenURL(LocalisationFacade.Instance.GetString("PRIVACY_URL"));
        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        AnalyticsManager.OnPrivacyPolicyRead();

        // Opening the policy leaves the state on UPDATE_AGE_GATE, so the user can still pick an
        // age.
        _fadeDelay = PlayButtonAnimation(_animationBtnPrivacyPolicy);
    }

    public void BtnAcceptAds()
    {
        if (_consentFlow != eConsentFlow.FADEIN_ADS) { return; }

        ProjectAdFacade.SetAdPermission(true);

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        _consentFlow = eConsentFlow.FADEOUT_ADS;
        // Saving this key makes the next OnShowScreen skip the whole sequence.
        PlayerPrefs.SetInt(PREFS_KEY_HAS_ACCEPTED_ADS, 1);
        AnalyticsManager.OnGdprClosed(true);

        _OnAcceptedAds?.Invoke();

        _fadeDelay = PlayButtonAnimation(_animationBtnAcceptAds);
    }

    public void BtnDenyAds()
    {
        if (_consentFlow != eConsentFlow.FADEIN_ADS) { return; }

        ProjectAdFacade.SetAdPermission(false);

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        _consentFlow = eConsentFlow.FADEOUT_ADS;
        // Denial writes the same key and value as acceptance, so the question is not asked again.
        PlayerPrefs.SetInt(PREFS_KEY_HAS_ACCEPTED_ADS, 1);
        AnalyticsManager.OnGdprClosed(false);

        _fadeDelay = PlayButtonAnimation(_animationBtnDenyAds);
    }

    // AGE SCROLL
    private void InitAgeScrollRect()
    {
        _dragging = false;
        // Index i maps to 1 - i/99: age 0 is 1.0 (top), age 99 is 0.0 (bottom), age 30 is about
        // 0.697, with a step of about 0.0101.
        _agePositions = new float[100];
        for (int i = 0; i < 100; i++)
        {
            float val = (float)i / 99.0f;
            val = Mathf.Clamp01(val);
            val = 1.0f - val;
            _agePositions[i] = val;
        }

        if (_scrollRectAges != null)
        {
            float normalizedPosition = _agePositions[0];
            _scrollRectAges.verticalNormalizedPosition = normalizedPosition;
            _scrollRectAges.normalizedPosition = new Vector2(0.0f, normalizedPosition);
        }

        // After scrolling to the top, index 0 is set far out of range so the nearest-entry search
        // can never pick age 0.
        _agePositions[0] = -1000.0f;
    }

    private void UpdateAgeScrollRect()
    {
        bool isAgeSelectable = false;

        if (_scrollRectAges != null)
        {
            // Once an age is selected the list cannot rise above index 1 (about 0.9899); vertical
            // velocity is zeroed so inertia doesn't push it back.
            if (_firstDrag && (_selectedAge != -1) && (_scrollRectAges.verticalNormalizedPosition > _agePositions[1]))
            {
                _scrollRectAges.verticalNormalizedPosition = _agePositions[1];
                Vector2 velocity = _scrollRectAges.velocity;
                velocity.y = 0.0f;
                _scrollRectAges.velocity = velocity;
            }
            // Snapping runs only after the first drag, while not dragging, and once vertical speed
            // is under 200.
            if ((Mathf.Abs(_scrollRectAges.velocity.y) < 200.0f) && !_dragging && _firstDrag)
            {
                int posIndex = -1;
                float posDiff = float.MaxValue;
                // Linear search for the closest position; on a tie the lower index wins, since
                // only a strictly smaller difference replaces it.
                for (int i = 0; i < 100; i++)
                {
                    float diff = Mathf.Abs(_agePositions[i] - _scrollRectAges.verticalNormalizedPosition);
                    if (diff < posDiff)
                    {
                        posIndex = i;
                        posDiff = diff;
                    }
                }
                if (posIndex != -1)
                {
                    float normalizedPosition = _scrollRectAges.verticalNormalizedPosition;
                    // Moves at most 0.04 per second, so closing half a step (about 0.005) takes
                    // about an eighth of a second; once exact, MoveTowards keeps returning the
                    // target and the age stays selected.
                    normalizedPosition = Mathf.MoveTowards(normalizedPosition, _agePositions[posIndex], 0.04f * Time.deltaTime);
                    if (normalizedPosition == _agePositions[posIndex])
                    {
                        _selectedAge = posIndex;
                        isAgeSelectable = true;
                    }
                    _scrollRectAges.verticalNormalizedPosition = normalizedPosition;
                }
            }
        }

        if (_buttonAgeGateOk != null)
        {
            // The OK button is enabled only on frames where the list sits exactly on an entry, so
            // scrolling again disables it.
            _buttonAgeGateOk.interactable = isAgeSelectable;
        }
    }

    // DRAG
    public void OnDrag()
    {
        // Blocks snapping while the finger or mouse is still moving the list.
        _dragging = true;
    }

    public void OnEndDrag()
    {
        _dragging = false;
        // Ending a drag allows snapping to begin on the next Update once the list slows.
        _firstDrag = true;
    }
}
