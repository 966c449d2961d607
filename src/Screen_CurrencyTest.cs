/*
 * Fades a canvas group in from zero each time the screen is shown and, once an exit is requested,
 * fades it back out and ends the flow. The device back button and the exit button both only set
 * the shared _exiting flag and play a sound. Update reads that flag each frame to pick the fade
 * direction. OnShowScreen clears the flag, so an exit is only possible again after the next
 * showing.
 */
using UnityEngine;

public class Screen_CurrencyTest : ScreenBaseProject
{
    private const string DEBUG_LOG_PREFIX = "[Screen_CurrencyTest] ";

    private static Screen_CurrencyTest _instance = null;

    [SerializeField]
    private CanvasGroup _canvasGroup = null;

    private bool _exiting = false;

    public static Screen_CurrencyTest _pInstance
    {
        get { return _instance; }
    }

    protected override void Awake()
    {
        base.Awake();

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
            _canvasGroup.alpha = 0;
        }

        _exiting = false;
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
                // MoveTowards at 4 units per second makes a full fade take about 0.25 s; at 60 fps
                // each frame adds roughly 0.067 to alpha.
                _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                // EndFlow runs only once the fade-out has brought alpha to about zero, so the
                // screen closes after it has gone invisible.
                if (MathProject.Approximately(_canvasGroup.alpha, 0.0f) == true)
                {
                    EndFlow();
                }
            }
        }
    }

    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled == true)
        {
            return;
        }

        // Marking the press as handled makes later handlers return early at the check above.
        isHandled = true;

        _exiting = true;

        SoundFacade._pInstance?.PlayOneShotSFX("GuiBack");
    }

    public void BtnExit()
    {
        // Returns early when an exit is already under way, so the select sound plays at most once
        // per showing.
        if (_exiting == true)
        {
            return;
        }

        _exiting = true;

        SoundFacade._pInstance?.PlayOneShotSFX("GuiSelect");
    }
}
