/*
 * Runs a one-time consent sequence as a state machine that Update steps once per frame. The
 * background fades in, then an age gate waits until the player picks an age with the slider and
 * confirms it. When ProjectAdFacade asks for it, an ad-permission panel is shown and answered
 * next, and finally the background fades out. Button and hyperlink handlers only move the flow on
 * from their matching waiting state, and they set _fadeDelay so a button animation can finish
 * before its panel fades. Reaching EXIT stores a PlayerPrefs key and starts loading the game; if
 * OnShowScreen finds that key already present, it jumps straight to EXIT and skips every panel.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Screen_TermsOfServiceNew : ScreenBaseProject
{
    private const string DEBUG_LOG_PREFIX = "[Screen_TermsOfService] ";
    /// <summary>
    /// Only the presence of this PlayerPrefs key is checked, never its stored value.
    /// </summary>
    private const string PREFS_KEY_HAS_ACCEPTED_TOS = "HATOS";

    /// <summary>
    /// Set by the first instance to wake, cleared in OnDestroy, and read through _pInstance.
    /// </summary>
    private static Screen_TermsOfServiceNew _instance;

    //##################################################
    // SERIALIZED FIELDS

    [SerializeField]
    private Transform _transformSwirl;
    
    [SerializeField]
    private CanvasGroup _canvasGroupBg;

    [SerializeField]
    private CanvasGroup _canvasGroupAgeGate;

    [SerializeField]
    private CanvasGroup _canvasGroupAds;

    [SerializeField]
    private GameObject _panelAgeGate;

    [SerializeField]
    private GameObject _panelAds;
    
    [SerializeField]
    private Animation _animationAgeGate;

    [SerializeField]
    private Animation _animationAds;
    
    [SerializeField]
    private Button _buttonAgeGateOk;

    [SerializeField]
    private Animation _animationBtnPrivacyPolicy;
    
    [SerializeField]
    private Animation _animationBtnAcceptAge;

    [SerializeField]
    private Animation _animationBtnDenyAds;

    [SerializeField]
    private Animation _animationBtnAcceptAds;

    [SerializeField]
    private Slider _sliderAge;

    [SerializeField]
    private TextMeshProUGUI _textAge;

    [SerializeField]
    private GameObject _gameObjectShine;

    [SerializeField]
    private PrinoLix.HyperlinkHandler _txtBodyLinkHandler;

    //##################################################
    // PRIVATE FIELDS

    private eConsentFlow _consentFlow;

    /// <summary>
    /// Seconds left before the current panel starts fading out; the button handlers set it from
    /// PlayButtonAnimation, and it is counted down only in FADEOUT_AGE_GATE and FADEOUT_ADS.
    /// </summary>
    private float _fadeDelay;
    
    /// <summary>
    /// Slider value seen on the previous frame; UpdateAgeSlider compares against it to detect that
    /// the player moved the slider.
    /// </summary>
    private float _oldAgeSliderValue;

    /// <summary>
    /// -1 until the slider is first moved, then an age from 1 to 99.
    /// </summary>
    private int _selectedAge;

    /// <summary>
    /// Stays true once set, so the OK button remains enabled even if the slider goes back to its
    /// starting value.
    /// </summary>
    private bool _ageSliderMoved;

    /// <summary>
    /// Phase of the OK button's pulse, kept between 0 and pi.
    /// </summary>
    private float _buttonPulse;

    //##################################################
    // PROPERTIES

    public static Screen_TermsOfServiceNew _pInstance
    {
        get { return _instance; }
    }

    public int _pSelectedAge
    {
        get { return _selectedAge; }
    }

    //##################################################
    // PUBLIC EVENTS

    public static Action _OnAcceptedAds;

    //##################################################
    // PROTECTED / MONOBEHAVIOUR METHODS

    protected override void Awake()
    {
        base.Awake();

        if (_instance == null)
        {
            _instance = this;
        }

        if (_txtBodyLinkHandler != null)
        {
            // Link clicks in the body text are routed through HandleHyperLink to the same handlers
            // as the buttons, so the same state checks apply.
            _txtBodyLinkHandler._OnHandleLink += HandleHyperLink;
        }
    }

    /// <summary>
    /// Resets every panel, the slider and the state to the start of the flow each time the screen
    /// is shown, then skips to EXIT if consent was stored on an earlier run.
    /// </summary>
    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        if (_canvasGroupBg != null)
        {
            _canvasGroupBg.alpha = 0.0f;
        }

        if (_canvasGroupAgeGate != null)
        {
            _canvasGroupAgeGate.alpha = 1.0f;
        }
        
        if (_panelAgeGate != null)
        {
            _panelAgeGate.SetActive(false);
        }

        if (_buttonAgeGateOk != null)
        {
            // The OK button stays disabled until UpdateAgeSlider sees the slider move.
            _buttonAgeGateOk.interactable = false;
        }

        _consentFlow = eConsentFlow.FADEIN_BG;

        _fadeDelay = 0.0f;

        _selectedAge = -1;

        _buttonPulse = 0.0f;

        if (_textAge != null)
        {
            _textAge.SetText("--");
        }

        if (_gameObjectShine != null)
        {
            _gameObjectShine.SetActive(false);
        }

        if (_sliderAge != null)
        {
            // Recording the reset value as the old value means the reset itself is not counted as
            // a player move.
            _sliderAge.normalizedValue = 0.0f;
            _oldAgeSliderValue = _sliderAge.normalizedValue;
        }

        _ageSliderMoved = false;

        bool hasAcceptedTos = false;
        if (PlayerPrefs.HasKey(PREFS_KEY_HAS_ACCEPTED_TOS))
        {
            hasAcceptedTos = true;
        }

        if (hasAcceptedTos)
        {
            // The next Update then writes the key again and continues loading without showing any
            // panel.
            _consentFlow = eConsentFlow.EXIT;
        }
    }

    /// <summary>
    /// Advances the consent state machine by one frame; each state waits for a fade, an animation
    /// or a button press before switching, and the swirl rotates in every state.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        switch (_consentFlow)
        {
            case eConsentFlow.FADEIN_BG:
                {
                    if (_canvasGroupBg != null)
                    {
                        // Alpha rises at 2 per second, so the background goes from 0 to 1 in about
                        // half a second; the clamp makes it land on exactly 1, which the equality
                        // test relies on.
                        _canvasGroupBg.alpha = Mathf.Clamp01(_canvasGroupBg.alpha + Time.deltaTime * 2.0f);
                        if (_canvasGroupBg.alpha == 1.0f)
                        {
                            _consentFlow = eConsentFlow.FADEIN_AGE_GATE;

                            if (_panelAgeGate != null)
                            {
                                _panelAgeGate.SetActive(true);
                            }

                            if (_animationAgeGate != null)
                            {
                                _animationAgeGate.Play();
                            }

                            AnalyticsManager.OnAgeGateShown();
                        }
                    }
                    break;
                }
            // Waits for the age gate's intro animation to stop before the slider and buttons
            // respond.
            case eConsentFlow.FADEIN_AGE_GATE:
                {
                    if (_animationAgeGate != null)
                    {
                        if (!_animationAgeGate.isPlaying)
                        {
                            _consentFlow = eConsentFlow.UPDATE_AGE_GATE;
                        }
                    }
                    break;
                }
            case eConsentFlow.UPDATE_AGE_GATE:
                {
                    // UPDATE THE AGE SLIDER

                    UpdateAgeSlider();
                    break;
                }
            // Waits out _fadeDelay, then fades the age gate at 4 alpha per second (about a quarter
            // second); once it is hidden, the flow either opens the ad panel or goes straight to
            // fading the background.
            case eConsentFlow.FADEOUT_AGE_GATE:
                {
                    if (_canvasGroupAgeGate != null)
                    {
                        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                        if (_fadeDelay == 0.0f)
                        {
                            _canvasGroupAgeGate.alpha = Mathf.Clamp01(_canvasGroupAgeGate.alpha - Time.deltaTime * 4.0f);
                        }
                    }
                    
                    if (_canvasGroupAgeGate.alpha == 0.0f)
                    {
                        if (_panelAgeGate != null)
                        {
                            _panelAgeGate.SetActive(false);
                        }

                        if (ProjectAdFacade._pShouldAskAdPermission)
                        {
                            _consentFlow = eConsentFlow.FADEIN_ADS;

                            if (_panelAds != null)
                            {
                                _panelAds.SetActive(true);
                            }

                            if (_animationAds != null)
                            {
                                _animationAds.Play();
                            }

                            AnalyticsManager.OnGdprShown();
                        }
                        else
                        {
                            _consentFlow = eConsentFlow.FADEOUT_BG;
                        }
                    }

                    break;
                }
            case eConsentFlow.FADEIN_ADS:
                {
                    if (_animationAds != null)
                    {
                        if (!_animationAds.isPlaying)
                        {
                            _consentFlow = eConsentFlow.UPDATE_ADS;
                        }
                    }
                    break;
                }
            // Same delayed fade as the age gate, after which the flow always moves to FADEOUT_BG.
            case eConsentFlow.FADEOUT_ADS:
                {
                    if (_canvasGroupAds != null)
                    {
                        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                        if (_fadeDelay == 0.0f)
                        {
                            _canvasGroupAds.alpha = Mathf.Clamp01(_canvasGroupAds.alpha - Time.deltaTime * 4.0f);
                        }
                    }

                    if (_canvasGroupAds.alpha == 0.0f)
                    {
                        if (_panelAds != null)
                        {
                            _panelAds.SetActive(false);
                        }

                        _consentFlow = eConsentFlow.FADEOUT_BG;
                    }
                        
                    break;
                }
            case eConsentFlow.FADEOUT_BG:
                {
                    if (_canvasGroupBg != null)
                    {
                        _canvasGroupBg.alpha = Mathf.Clamp01(_canvasGroupBg.alpha - Time.deltaTime * 2.0f);
                    }

                    if (_canvasGroupBg.alpha == 0.0f)
                    {
                        _consentFlow = eConsentFlow.EXIT;
                    }

                    break;
                }
            // Runs for a single frame: the key is written and the state moves to FINISHED before
            // loading starts, so ContinueLoadingGame is called once.
            case eConsentFlow.EXIT:
                {
                    PlayerPrefs.SetInt(PREFS_KEY_HAS_ACCEPTED_TOS, 1);
                    _consentFlow = eConsentFlow.FINISHED;
                    ContinueLoadingGame();
                    break;
                }
            case eConsentFlow.FINISHED:
                {
                    break;
                }
        }

        if (_transformSwirl != null)
        {
            // Rotates the swirl clockwise at 60 degrees per second, whatever the consent state.
            _transformSwirl.Rotate(0.0f, 0.0f, Time.deltaTime * -60.0f);
        }
    }

    /// <summary>
    /// Clears the static reference so _pInstance does not return a destroyed screen.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance != null)
        {
            _instance = null;
        }
    }

    //##################################################
    // CALLBACKS

    private void ContinueLoadingGame()
    {
        // Shows the ScreenLoadingInitial screen and passes a callback that loads the Loading level
        // when ScreenFacade invokes it.
        Debug.Log(DEBUG_LOG_PREFIX + "ContinueLoadingGame");

        // THEN CONTINUE LOADING
        
        Facades<ScreenFacade>.Instance.ShowScreen("ScreenLoadingInitial", true, false
            , delegate ()
            {
                DefaultSceneLoader.LoadLevel("Loading");
            }
        );
    }

    //##################################################
    // BUTTON CALLBACKS

    public void BtnAcceptAge()
    {
        // Ignored unless the age gate is waiting for input, so repeat taps during the fade-out do
        // nothing.
        if (_consentFlow != eConsentFlow.UPDATE_AGE_GATE)
        {
            return;
        }

        ProjectAdFacade.SetAge(_selectedAge);

        // Analytics receive the chosen age only when ProjectAdFacade reports an adult player after
        // SetAge; otherwise -1 is sent instead.
        AnalyticsManager.OnAgeGateChosen((ProjectAdFacade._pIsPlayerAdultAge) ? _selectedAge : -1);

        MelsaliaAnalyticsGlobals.OnUserAgeSet((ProjectAdFacade._pIsPlayerAdultAge) ? _selectedAge : -1);

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");

        // The fade-out in Update waits for this delay, so the button's press animation plays fully
        // before the gate fades.
        _consentFlow = eConsentFlow.FADEOUT_AGE_GATE;
        _fadeDelay = PlayButtonAnimation(_animationBtnAcceptAge);
    }

    /// <summary>
    /// Opens the localised terms URL; acts only while the age gate waits for input, including when
    /// reached from a hyperlink.
    /// </summary>
    public void BtnTermsOfService()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "BtnTermsOfService");

        if (_consentFlow != eConsentFlow.UPDATE_AGE_GATE)
        {
            return;
        }

        Application.OpenURL(LocalisationFacade.Instance.GetString("TOS_URL"));

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
        
        AnalyticsManager.OnTermsOfServiceRead();
    }

    public void BtnPrivacyPolicy()
    {
        Debug.Log(DEBUG_LOG_PREFIX + "BtnPrivacyPolicy");

        if (_consentFlow != eConsentFlow.UPDATE_AGE_GATE)
        {
            return;
        }

        Application.OpenURL(LocalisationFacade.Instance.GetString("PRIVACY_URL"));

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");

        AnalyticsManager.OnPrivacyPolicyRead();
        
        _fadeDelay = PlayButtonAnimation(_animationBtnPrivacyPolicy);
    }

    /// <summary>
    /// Records ad permission as granted, notifies _OnAcceptedAds subscribers and starts the ad
    /// panel's delayed fade-out; ignored outside UPDATE_ADS.
    /// </summary>
    public void BtnAcceptAds()
    {
        if (_consentFlow != eConsentFlow.UPDATE_ADS)
        {
            return;
        }

        ProjectAdFacade.SetAdPermission(true);

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");

        _consentFlow = eConsentFlow.FADEOUT_ADS;

        AnalyticsManager.OnGdprClosed(true);

        // CALLBACK
        
        if (_OnAcceptedAds != null)
        {
            _OnAcceptedAds();
        }

        _fadeDelay = PlayButtonAnimation(_animationBtnAcceptAds);
    }

    /// <summary>
    /// Same as BtnAcceptAds but with permission false and no _OnAcceptedAds call.
    /// </summary>
    public void BtnDenyAds()
    {
        if (_consentFlow != eConsentFlow.UPDATE_ADS)
        {
            return;
        }

        ProjectAdFacade.SetAdPermission(false);
        
        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");

        _consentFlow = eConsentFlow.FADEOUT_ADS;

        AnalyticsManager.OnGdprClosed(false);
        
        _fadeDelay = PlayButtonAnimation(_animationBtnDenyAds);
    }

    //##################################################
    // PRIVATE METHODS

    private void UpdateAgeSlider()
    {
        // Called every frame in UPDATE_AGE_GATE; recomputes the age only on frames where the
        // slider value differs from the last one.
        if (_sliderAge != null)
        {
            if (_oldAgeSliderValue != _sliderAge.normalizedValue)
            {
                _oldAgeSliderValue = _sliderAge.normalizedValue;

                _ageSliderMoved = true;

                // Maps the 0 to 1 slider onto ages 1 to 99: 0 gives 1, 0.5 gives (int)49 + 1 = 50,
                // and 1 gives 99.
                _selectedAge = (int)(_sliderAge.normalizedValue * 98.0f) + 1;

                if (_textAge != null)
                {
                    // The mspace tag makes TextMeshPro draw characters at a fixed width, so the
                    // label does not shift as the number changes.
                    _textAge.SetText("<mspace=1.75em>" + _selectedAge);
                }

                if (_gameObjectShine != null)
                {
                    _gameObjectShine.SetActive(true);
                }
            }
        }

        if (_buttonAgeGateOk != null)
        {
            _buttonAgeGateOk.interactable = _ageSliderMoved;

            // PULSE IT
            if (_ageSliderMoved)
            {
                // Repeat wraps the phase at pi, so the sine runs from 0 up to 1 and back to 0; at
                // 4 radians per second one pulse lasts about 0.79 seconds, and the scale swings
                // between 1.0 and 1.1.
                _buttonPulse = Mathf.Repeat(_buttonPulse + Time.deltaTime * 4.0f, 3.14159265f);
                float buttonPulseValue = Mathf.Sin(_buttonPulse) * 0.1f + 1.0f;
                _buttonAgeGateOk.transform.localScale = new Vector3(buttonPulseValue, buttonPulseValue, 1.0f);
            }
        }
    }

    /// <summary>
    /// Maps link ids from the body text to the button handlers; any other id is only logged.
    /// </summary>
    private void HandleHyperLink(string link)
    {
        Debug.Log(DEBUG_LOG_PREFIX + "HandleHyperLink: " + link);

        if (link == "TOS_URL")
        {
            BtnTermsOfService();
        }
        else if (link == "PRIVACY_URL")
        {
            BtnPrivacyPolicy();
        }
    }

    //##################################################
    // ENUMS

    private enum eConsentFlow
    {
        /// <summary>
        /// Values follow the order in which the flow passes through them; FINISHED does nothing in
        /// Update.
        /// </summary>
        FADEIN_BG = 0,
        FADEIN_AGE_GATE = 1,
        UPDATE_AGE_GATE = 2,
        FADEOUT_AGE_GATE = 3,
        FADEIN_ADS = 4,
        UPDATE_ADS = 5,
        FADEOUT_ADS = 6,
        FADEOUT_BG = 7,
        EXIT = 8,
        FINISHED = 9,
    }
}
