using UnityEngine;
using UnityEngine.UI;
using _ContentAssets.Project.Scripts.Common;

/// <summary>
/// Popup that asks and allows the player to quit the game
/// </summary>
public class Screen_QuitGame : ScreenBaseProject
{
  private const string DEBUG_LOG_PREFIX = "[Screen_QuitGame] ";

  private static Screen_QuitGame _instance;

  [SerializeField]
  private CanvasGroup _canvasGroup;

  /// <summary>
  /// True if the player has selected to quit in the menu.
  /// </summary>
  private bool _exiting;

  /// <summary>
  /// True if we are in the process of quitting the app.
  /// </summary>
  private bool _quitting;

  public static Screen_QuitGame _pInstance
  {
    get { return _instance; }
  }

  #region MonoBehaviour functions

  protected override void Awake()
  {
    base.Awake();

    // Only the first instance registers as the shared instance.
    if (_instance == null)
    {
      _instance = this;
    }
  }

  protected override void OnShowScreen()
  {
    base.OnShowScreen();

    if (_canvasGroup != null)
    {
      _canvasGroup.alpha = 0.0f;
    }

    // Start screen fading in, and reset all state
    _exiting = false;
    _quitting = false;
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
    if (_canvasGroup != null)
    {
      if (_exiting == false)
      {
        // Fades in at 4 alpha per second, about a quarter of a second from 0 to 1.
        _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
      }
      else
      {
        // When selected to quit, fade out on canvas
        _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

        // Uses an approximate check because MoveTowards ends on exactly zero, but the check stays
        // tolerant of float error; EndFlow is called on every frame this holds.
        if (MathProject.Approximately(_canvasGroup.alpha, 0.0f) == true)
        {
          // When faded out, end the flow
          EndFlow();
        }
      }
    }
  }

  protected override void OnDeviceBackButtonPressed(ref bool isHandled)
  {
    // If this popup has already been handled, bail out
    if (isHandled == true)
    {
      return;
    }

    // Flag privately that this popup has been handled, and exit the screen
    isHandled = true;
    // The back button behaves like the No button: it starts the fade out and ends the flow.
    _exiting = true;

    SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
  }

  #endregion

  #region Public functions

  public void BtnYes()
  {
    // If we selected yes once, don't allow to press again
    if (_quitting == true)
    {
      return;
    }

    // Set before Application.Quit so repeated presses during shutdown are ignored.
    _quitting = true;
    SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");

    Application.Quit();
  }

  public void BtnNo()
  {
    if (_exiting == true)
    {
      return;
    }

    _exiting = true;
    SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
  }

  #endregion
}
