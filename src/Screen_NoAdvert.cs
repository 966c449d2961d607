/*
 * Runs a panel that fades in when shown and, after the claim button or device back button is
 * pressed, waits out the button animation's delay, fades out and calls EndFlow once. OnShowScreen,
 * Update and BtnClaimPressed share the fade fields, and Update writes alpha to the CanvasGroup
 * each frame.
 */
using UnityEngine;

public class Screen_NoAdvert : ScreenBaseProject
{
    private static Screen_NoAdvert _instance = null;

    [SerializeField]
    private CanvasGroup _canvasGroup = null;
    [SerializeField]
    private Animation _animation = null;
    [SerializeField]
    private Animation _btnClaimAnim = null;

    private bool _hasClaimedReward = false;

    private float _screenAlpha = 0f;
    private bool _finished = false;
    private bool _exit = false;
    private float _fadeDelay = 0f;

    public static Screen_NoAdvert _pInstance
    {
        get
        {
            return _instance;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }
    protected override void Update()
    {
        base.Update();

        if (!_exit)
        {
            // A rate of 4 per second makes a full fade take 0.25 seconds.
            _screenAlpha = Mathf.Clamp01(_screenAlpha + Time.deltaTime * 4);
        }
        else
        {
            _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0);
            // Max stops the delay at exactly zero, so this test is reached and fading out can
            // begin.
            if (_fadeDelay == 0f)
            {
                _screenAlpha = Mathf.Clamp01(_screenAlpha - Time.deltaTime * 4);
                // _finished keeps EndFlow from running again while alpha stays at zero.
                if (_screenAlpha == 0f && !_finished)
                {
                    EndFlow();
                    _finished = true;
                }
            }
        }

        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = _screenAlpha;
        }
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // These resets let the screen fade in again each time it is shown.
        _hasClaimedReward = false;
        _screenAlpha = 0f;
        _exit = false;
        _finished = false;

        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = 0f;
        }

        _animation?.Stop();
        _animation?.Rewind();
        _animation?.Play();
    }

    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled)
        {
            return;
        }
        // The back button claims just like the on-screen button.
        BtnClaimPressed();
        isHandled = true;
    }

    public void BtnClaimPressed()
    {
        // Later presses are ignored, so the delay is not restarted.
        if (!_exit)
        {
            _exit = true;
            _fadeDelay = PlayButtonAnimation(_btnClaimAnim);
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
            }
        }
    }
}
