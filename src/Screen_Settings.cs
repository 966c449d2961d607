/*
 * Settings popup that fades in when shown and lets the player set music and effects volume and
 * toggle vibration. It can also switch to language or about panels and trigger restore purchases,
 * ads permission, terms, intro video and more games actions. OnShowScreen resets state and loads
 * current values from the sound and haptic systems. Update drives the fade and refreshes the
 * language highlight and logo each frame. Close and back requests set _exiting, and Update ends
 * the flow once _fadeDelay has run out and the canvas has faded to zero.
 */
using UnityEngine;
using UnityEngine.UI;
using _ContentAssets.Project.Scripts.Common;

public class Screen_Settings : ScreenBaseProject
{
  private const string DEBUG_LOG_PREFIX = "[Screen_Settings] ";

  private static Screen_Settings _instance;

  [SerializeField]
  private CanvasGroup _canvasGroup;

  [SerializeField]
  private Slider _musicVolumeSlider;

  [SerializeField]
  private Slider _sfxVolumeSlider;

  [SerializeField]
  private CanvasGroup _vibrateIconCanvasGroup;

  [SerializeField]
  private GameObject _vibrateCrossIcon;

  [SerializeField]
  private Animation _closeBtnAnim;

  [SerializeField]
  private Animation _vibrateBtnAnim;

  [SerializeField]
  private Animation _moreGamesBtnAnim;

  [SerializeField]
  private GameObject _panelSettings;

  [SerializeField]
  private GameObject _panelLanguages;

  [SerializeField]
  private GameObject _panelAbout;

  [SerializeField]
  private TMPro.TextMeshProUGUI _textVersion;

  [SerializeField]
  private GameObject _gameObjectAdsButton;

  [SerializeField]
  private Image[] _imageLanguageButtons;

  [SerializeField]
  private Sprite _spriteRedButton;

  [SerializeField]
  private Sprite _spriteYellowButton;

  [SerializeField]
  private GameObject _moreAppsButtonObj;

  [SerializeField]
  private GameObject _vibrateButtonObj;

  /// <summary>
  /// The Image to be replaced for RU version.
  /// </summary>
  [SerializeField]
  private Image _imgLogo;
  /// <summary>
  /// The logo sprite to be used for non-RU version.
  /// </summary>
  [SerializeField]
  private Sprite _spriteLogo;
  /// <summary>
  /// The logo sprite to be used for RU version.
  /// </summary>
  [SerializeField]
  private Sprite _spriteLogoRU;

  /// <summary>
  /// True if we are currently exiting.
  /// Used to prevent exiting multiple times.
  /// </summary>
  private bool _exiting;

  /// <summary>
  /// Time until the screen will fade out. Used for animating button being pressed before fading.
  /// </summary>
  private float _fadeDelay;

  public static Screen_Settings _pInstance
  {
    get { return _instance; }
  }

  #region MonoBehaviour functions

  /// <summary>
  /// Only the first instance becomes _pInstance. The vibrate button is hidden on tablets, and this
  /// is decided once here rather than on each show.
  /// </summary>
  protected override void Awake()
  {
    base.Awake();

    if (_instance == null)
    {
      _instance = this;
    }
    if (_vibrateButtonObj != null)
    {
      _vibrateButtonObj.SetActive(DeviceInfoFacade._pIsTablet == false);
    }
  }

  /// <summary>
  /// Every show starts fully transparent with the settings panel in front. The sliders, vibrate
  /// icon, version text and optional buttons are refreshed, so state from an earlier visit does not
  /// carry over.
  /// </summary>
  protected override void OnShowScreen()
  {
    base.OnShowScreen();

    if (_canvasGroup != null)
    {
      _canvasGroup.alpha = 0.0f;
    }

    _exiting = false;

    SetVibrateButtonState();

    if (SoundVolumeHandler._pInstance != null)
    {
      float musicVolume, sfxVolume;
      SoundVolumeHandler._pInstance.GetVolumeSliderValues(out musicVolume, out sfxVolume);

      if (_musicVolumeSlider != null)
      {
        // Max is set before value because a Slider clamps its value to its range; with the order
        // reversed, a volume above the old max would be cut down.
        _musicVolumeSlider.maxValue = SoundVolumeHandler._pInstance._pMusicMaxVolume;
        _musicVolumeSlider.value = musicVolume;
      }

      if (_sfxVolumeSlider != null)
      {
        _sfxVolumeSlider.maxValue =SoundVolumeHandler._pInstance._pSfxMaxVolume;
        _sfxVolumeSlider.value = sfxVolume;
      }
    }

    _panelSettings?.SetActive(true);
    _panelLanguages?.SetActive(false);
    _panelAbout?.SetActive(false);

    _textVersion?.SetText("v." + AnvilBuildInfo._pBundleVersion);
    // The ads button appears only when ProjectAdFacade reports that ad permission should be asked.
    _gameObjectAdsButton?.SetActive(ProjectAdFacade._pShouldAskAdPermission);

    if (_moreAppsButtonObj != null)
    {
      // More apps needs both GameData to exist and its flag to be set; with no GameData the button
      // stays hidden.
      _moreAppsButtonObj.SetActive(GameData._pInstance != null && GameData._pInstance._pIsMoreAppsEnabled);
    }
  }

  private void OnDestroy()
  {
    if (_instance != null)
    {
      _instance = null;
    }
  }

  protected override void Update()
  {
    // Fading moves alpha by 4 units per second, so a full fade in or out takes 0.25 seconds.
    if (_canvasGroup != null)
    {
      if (_exiting == false)
      {
        // Fade in on canvas
        _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
      }
      else
      {
        // When selected to exit, fade out on canvas
        // Except for the button being pushed first
        _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);

        // Example: with _fadeDelay at 0.3, the canvas stays opaque for 0.3 seconds while the close
        // button animates, then fades to zero in 0.25 seconds.
        if (_fadeDelay == 0.0f)
        {
          _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

          if (MathProject.Approximately(_canvasGroup.alpha, 0.0f) == true)
          {
            // When faded out, end the flow
            EndFlow();
          }
        }
      }
    }
    // Maps the current language code to an index into _imageLanguageButtons, so the inspector
    // order of that array must follow this list. A code not listed leaves -1, and no button is
    // highlighted.
    int currentLanguageIndex = -1;
    switch(LocalisationFacade.Instance.language)
    {
            case "EN":
                currentLanguageIndex = 0;
                break;
            case "FR":
                currentLanguageIndex = 1;
                break;
            case "IT":
                currentLanguageIndex = 2;
                break;
            case "DE":
                currentLanguageIndex = 3;
                break;
            case "ES":
                currentLanguageIndex = 4;
                break;
            case "PTBR":
                currentLanguageIndex = 5;
                break;
            case "TR":
                currentLanguageIndex = 6;
                break;
            case "RU":
                currentLanguageIndex = 7;
                break;
            case "KO":
                currentLanguageIndex = 8;
                break;
            case "JA":
                currentLanguageIndex = 9;
                break;
            case "ZHHANS":
                currentLanguageIndex = 10;
                break;
            case "ZHHANT":
                currentLanguageIndex = 11;
                break;
        }
    // This runs every frame, so after ForceLanguage the highlight moves with no extra refresh
    // call. For example, FR gives index 1, making button 1 yellow and the rest red.
    for (int i = 0; i < _imageLanguageButtons.Length; i++)
    {
            if (i == currentLanguageIndex)
            {
                _imageLanguageButtons[i].sprite = _spriteYellowButton;
            }
            else
            {
                _imageLanguageButtons[i].sprite = _spriteRedButton;
            }
        }
    // Only RU gets the alternate logo; every other language shows _spriteLogo.
    if (_imgLogo != null)
        {
            if (LocalisationFacade.Instance.language == "RU")
            {
                _imgLogo.sprite = _spriteLogoRU;
            }
            else
            {
                _imgLogo.sprite = _spriteLogo;
            }
        }

    }

  #endregion

  #region Public functions

  /// <summary>
  /// The _exiting guard ignores repeated presses. The delay returned by PlayButtonAnimation holds
  /// back the fade until Update has counted it down.
  /// </summary>
  public void BtnOnClose()
  {
    if (_exiting == false)
    {
      _fadeDelay = PlayButtonAnimation(_closeBtnAnim);
      _exiting = true;

      if (SoundFacade._pExists)
        SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
    }
  }

  /// <summary>
  /// Ends the flow at once, skipping the fade out done in Update.
  /// </summary>
  private void CloseScreen()
  {
    EndFlow();
  }

  public void BtnOnVibrate()
  {
    // Toggle first, then read the new state back into the icon so the display matches
    // HapticManager.
    HapticManager.ToggleVibrate();
    SetVibrateButtonState();
    PlayButtonAnimation(_vibrateBtnAnim);

    if (SoundFacade._pExists)
      SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }

  public void BtnIntroVid()
  {
    CloseScreen();
    // The static flag is set before the location change is requested, so it is already true when
    // that request is made.
    ScreenIntroVid._playingByRequest = true;
    ControllerLocation._pInstance.RequestChangeToLocation(ControllerLocation.eLocation.INTRO_VIDEO);

    if (SoundFacade._pExists)
      SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }

  private void SetVibrateButtonState()
  {
    // With vibration off, the icon is dimmed to half alpha and the cross is shown over it.
    if (_vibrateIconCanvasGroup != null)
      _vibrateIconCanvasGroup.alpha = HapticManager.IsActive ? 1.0f : 0.5f;

    _vibrateCrossIcon?.SetActive(!HapticManager.IsActive);
  }

  public void BtnOnRestorePurchases()
  {
    ControllerIAP._pInstance?.RestorePurchases();

    if (SoundFacade._pExists)
      SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }

  /// <summary>
  /// Slider callbacks pass the slider value straight on; its range comes from the max volumes set
  /// in OnShowScreen.
  /// </summary>
  public void OnChangeValueMusicSlider()
  {
    SoundVolumeHandler._pInstance?.SetMusicVolume(_musicVolumeSlider.value);
  }

  public void OnChangeValueSFXSlider()
  {
    SoundVolumeHandler._pInstance?.SetSFXVolume(_sfxVolumeSlider.value);
  }

  public void BtnLanguages()
  {
    // Only one of the three panels is active at a time, and each panel button sets all three.
    _panelSettings?.SetActive(false);
    _panelLanguages?.SetActive(true);
    _panelAbout?.SetActive(false);

    if (SoundFacade._pExists)
        SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }
  /// <summary>
  /// clicked on about button
  /// </summary>
  public void BtnAbout()
  {
    _panelSettings?.SetActive(false);
    _panelLanguages?.SetActive(false);
    _panelAbout?.SetActive(true);
    if (SoundFacade._pExists)
        SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }
  /// <summary>
  /// update in game language
  /// </summary>
    /// <param name="languageCode">code of the language to use</param>
  public void BtnLanguage(string languageCode)
  {
    // After the language changes, the gold per second text and cached time strings are rebuilt
    // only while the in-room screen exists. The view then returns to the settings panel.
    LocalisationFacade.Instance.ForceLanguage(languageCode);

    if (SoundFacade._pExists)
        SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");

    if (ScreenInRoom._pInstance != null)
    {
      ScreenInRoom._pInstance.UpdateGoldPerSecondText();
      GameDefines.GlobalDefines.NullCachedTimeStrings();
    }

    BtnLanguagesClose();
  }


  public void BtnPersonalisedAds()
  {
    if (Screen_PersonalisedAds._pInstance != null)
    {
      // Shows the personalised ads screen as an overlay, only when that screen has an instance.
      Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PersonalisedAds._pInstance, null, null);
    }

    if (SoundFacade._pExists)
      SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }

  public void BtnLanguagesClose()
  {
    _panelSettings?.SetActive(true);
    _panelLanguages?.SetActive(false);
    _panelAbout?.SetActive(false);

    if (SoundFacade._pExists)
      SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
  }

  public void BtnAboutClose()
  {
    _panelSettings?.SetActive(true);
    _panelLanguages?.SetActive(false);
    _panelAbout?.SetActive(false);

    if (SoundFacade._pExists)
      SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
  }

  public void BtnTermsOfService()
  {
    // The terms link comes from the localised TOS_URL string, so each language can open its own
    // page.
    Application.OpenURL(LocalisationFacade.Instance.GetString("TOS_URL"));

    if (SoundFacade._pExists)
      SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
  }

  public void BtnMoreGames_OnClick()
  {
    ProjectAdFacade._pInstance.ShowMoreGames(null);
    PlayButtonAnimation(_moreGamesBtnAnim);

    if (SoundFacade._pExists)
      SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
  }

  /// <summary>
  /// Back closes the innermost view first: the about panel, then the languages panel, and only
  /// after that does it start fading out the whole popup.
  /// </summary>
  protected override void OnDeviceBackButtonPressed(ref bool isHandled)
  {
    if (isHandled)
      return;
    isHandled = true;

    if (_panelAbout.activeSelf)
    {
      BtnAboutClose();
      SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
    }
    else if (_panelLanguages.activeSelf)
    {
      BtnLanguagesClose();
      SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
    }
    else if (_exiting == false)
    {
      // No button animation is played here. Update begins fading once _fadeDelay is zero.
      _exiting = true;

      SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
    }
  }
  #endregion
}
