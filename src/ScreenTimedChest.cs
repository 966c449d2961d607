/*
 * Runs a timed chest popup through one static instance, and Show asks the ScreenFacade to overlay
 * it only when that instance exists and is not already showing. Each showing fades the canvas
 * group in and reveals the OK button after TIME_BUTTONDELAY seconds. While showing, FixedUpdate
 * copies the countdown text from ControllerTimedChest. Accepting through OnBtnOk or the device
 * back button fires _OnAccepted and sends the gift reward to ScreenInRoom. It then waits out the
 * button animation, fades out, ends the flow and requests an interstitial ad.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix.Ads;
using GameDefines;

public class ScreenTimedChest : ScreenBaseProject {
    const float TIME_BUTTONDELAY = 1.5f;
    static ScreenTimedChest _instance;
    public static ScreenTimedChest _pInstance {
        get {
            return _instance;
        }
    }
    public static bool _pIsShown {
        get {
            if( _instance == null )
                return false;
            return _instance._pIsShowing;
        }
    }

    public bool _pScreenShowing {
        get {
            return _screenShowing;
        }
    }

    public static void Show() {
        if( Facades<ScreenFacade>.Instance == null)
            return;
            
        if( _instance == null )
            return;
            
        if( _pIsShown )
            return;
            
        Facades<ScreenFacade>.Instance.ShowPopupOverlay( _instance );
    }

    public Button _btnOK;
    public TextMeshProUGUI _txtTime;
	public CanvasGroup _canvasGroup;
	public RectTransform _transGift;
	public Animation _animation;

    public static System.Action _OnAccepted;
    float _timeSinceShown;
    float _alpha;
    bool _exit;
    float _fadeDelay;
    bool _screenShowing = false;
    Camera _uiCamera;

    protected override void Awake() {
        base.Awake();

        if( _btnOK != null )
            _btnOK.onClick.AddListener( OnBtnOk );

        // The last instance to wake takes the static slot; OnDestroy clears it only if it still
        // points here.
        _instance = this;
        _alpha = 0;
        _exit = false;
        // Kept for converting the gift's world position to a screen point in CreateUIRewards.
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
    }

    void Start() {
    }

    protected override void Update() {
        base.Update();

        // Alpha changes by 4 per second, so a full fade in or out takes about 0.25 seconds.
        if(!_exit) {
            _alpha = MathProject.Clamp01( _alpha + Time.deltaTime * 4f );
        }
        else {
            // After OK, the fade-out waits until _fadeDelay, the value PlayButtonAnimation
            // returned, has counted down to zero.
            _fadeDelay = Mathf.Max( _fadeDelay - Time.deltaTime, 0f );
            if( _fadeDelay == 0f ) {
                _alpha = MathProject.Clamp01( _alpha - Time.deltaTime * 4f );
                if( _alpha == 0f ) {
                    EndFlow( null );
                    ProjectAdFacade._pInstance?.ShowInterstitial(() => { AnalyticsManager.OnInterstitialWatched ("popup_closed", "timed_chest");},null);
                }
            }
        }
        
        if( _canvasGroup != null )
            _canvasGroup.alpha = _alpha;

        if(_pIsShowing)
        {
            // The OK button stays hidden from OnShowScreen until 1.5 seconds of showing have
            // accumulated, then is activated once; _timeSinceShown stops growing after that.
            if(_timeSinceShown< TIME_BUTTONDELAY)
            {
                _timeSinceShown += Time.deltaTime;
                if(_timeSinceShown>=TIME_BUTTONDELAY)
                {
                    if(_btnOK!=null)
                    {
                        _btnOK.gameObject.SetActive(true);
                    }
                }
            }
        }
    }

    void FixedUpdate() {
        base.Update();

        if (!_pIsShowing)
            return;

        if( _txtTime != null )
            _txtTime.text = ControllerTimedChest._pTimeTillOpenString;
    }

    void OnDestroy() {
        if( _instance == this )
            _instance = null;
    }

    public void OnBtnOk() {
        // _exit lets the button act only once per showing; OnShowScreen clears it again.
        if (_exit)
            return;
            
        if( _OnAccepted != null ) {
            _OnAccepted();
        }
        
        CreateUIRewards();
        // The delay is stored before _exit is set, so the next Update counts down from it.
        _fadeDelay = PlayButtonAnimation(_btnOK?.GetComponent<Animation>());
        _exit = true;

        _screenShowing = false;
    }
    protected override void OnShowScreen() {
        base.OnShowScreen();

        _timeSinceShown= 0;
        if(_btnOK!=null)
        {
            _btnOK.gameObject.SetActive(false);
        }

        // These resets make every showing start invisible with a fresh fade-in, even if an earlier
        // exit fade did not finish.
        _exit = false;
        _screenShowing = true;
        _alpha = 0f;

        if( _canvasGroup != null )
            _canvasGroup.alpha = 0f;

		if( _animation != null )
        	_animation.Play();
    }
    
    protected override void OnExitScreen() {
        base.OnExitScreen();
    }
    
    protected override void OnDeviceBackButtonPressed(ref bool isHandled) {
        // During the exit fade the press is left unhandled. Otherwise it is consumed, and in the
        // TIMED_GIFT tutorial stage it is swallowed without accepting.
        if(_exit)
            return;
            
        isHandled = true;
        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.TIMED_GIFT)
            return;

        OnBtnOk();
    }

    public void CreateUIRewards() {
        // Does nothing unless ScreenInRoom, the UI camera and _transGift all exist.
        if( ScreenInRoom._pInstance != null )
        {
            RectTransform preFrom = _transGift;
            if( _uiCamera != null && preFrom != null )
            {
                // The gift's world position, projected through the UI camera, is the start point
                // for both the reward and its effect. The gift is then hidden.
                Vector2 originPosition = RectTransformUtility.WorldToScreenPoint( _uiCamera, preFrom.position );
                ScreenInRoom._pInstance.CreateUIReward( originPosition, ScreenInRoom.eUIRewardType.TIMEDGIFT, ScreenInRoom.eUIRewardMovement.TIMEDGIFT );
                ScreenInRoom._pInstance.CreateUIRewardFX( originPosition, ScreenInRoom.eUIRewardType.TIMEDGIFT, 1f );
                preFrom.gameObject.SetActive( false );
            }
        }
    }
}
