/*
 * Shows one of three popup panels (a "having fun" question, a rate request or a thank-you) and
 * reports the player's answer. The static Show call stores the requested content in a static field
 * and asks the screen facade to show this instance as an overlay. OnShowScreen then activates and
 * plays the matching panel. The first button press, or the device back button, raises the matching
 * static callback and starts a fade-out of the canvas group. Update calls EndFlow once the alpha
 * reaches zero. Awake registers the single instance, and Show does nothing until it exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenRateApp : ScreenBaseProject
{
	#region Constants
	private const float TIME_BUTTONDELAY = 1.5f;

    #endregion

    #region Types declarations
    /// <summary>
    /// Selects the panel to show, and also which answer the device back button gives.
    /// </summary>
    public enum eContent
    {
        HAVING_FUN = 0,
        RATE,
        THANK
    }
    #endregion

    #region Static functions
    /// <summary>
    /// A request made while the popup is already showing is dropped, not queued, as is one made
    /// before the facade or instance exists.
    /// </summary>
    public static void Show(eContent contentType)
	{
        if(Facades<ScreenFacade>.Instance == null)
            return;

        if(_instance == null)
            return;

        if(_pIsShown)
            return;

        // Static, so it can be set before the overlay opens; OnShowScreen and the back button
        // handler both read it.
        _contentToShow = contentType;
        
        Facades<ScreenFacade>.Instance.ShowPopupOverlay(_instance);

		if(contentType == eContent.RATE)
		{
			AnalyticsManager.OnRateMeShown();
		}

        // Restarts the fade-in from zero; at 4 units per second the popup is fully opaque after
        // about 0.25 s.
        _instance._exit = false;
        _instance._alpha = 0;
	}
	#endregion

	#region Static properties
    /// <summary>
    /// False whenever no instance is registered, so callers need not check _instance themselves.
    /// </summary>
    public static bool _pIsShown
    {
        get { return (_instance == null) ? false : _instance._pIsShowing; }
    }
	#endregion

	#region serialized Fields
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only when it still points at the object being
    /// destroyed.
    /// </summary>
    public static ScreenRateApp _instance;

    private static eContent _contentToShow;
    public GameObject       _transPrePopUp;
    public GameObject       _transRatePopUp;

    public GameObject       _transThankPopUp;
    public Button           _btnEnjoyYes;
    public Button           _btnEnjoyNo;
    public Button           _btnRateYes;
    public Button           _btnRateNo;
    public Button           _btnThankOk;

    public RectTransform    _transCoinHavingFun;
    public RectTransform    _transCoin;
    public RectTransform    _transGem;

    public Animation        _animPrePopUp;
    public Animation        _animRatePopUp;
    public Animation        _animThanksPopUp;
    public CanvasGroup      _canvasGroup;
	#endregion

	#region Private Members
    private float           _timeSinceShown = 0;
    /// <summary>
    /// Animation of the last pressed button, or null; _pAnimPlaying reports whether it is still
    /// running.
    /// </summary>
    private Animation       _anim           = null;
    private float           _alpha          = 0.0f;
    private bool            _exit           = false;

    private bool _pAnimPlaying
    {
        get { return (_anim != null && _anim.isPlaying); }
    }

    /// <summary>
    /// Cleared on each show and set by the first button callback, so double taps or a later back
    /// press are ignored until the popup is shown again.
    /// </summary>
    private bool _buttonPressed;

    private Camera          _uiCamera;
    #endregion

    #region Public Members
    /// <summary>
    /// Subscribers get true for the positive button and false for the negative one (or the back
    /// button).
    /// </summary>
    public static System.Action<bool>   _OnHavingFunAnswered;
    public static System.Action<bool>   _OnRateAnswered;
    public static System.Action         _OnAcceptedThanks;
	#endregion

	#region MonoBehaviour Functions

	/// <summary>
	/// The scene must contain an object named "UICamera" with a Camera component, because the
	/// lookup below is not null-checked.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

        //Init
        if (_btnEnjoyYes != null)
            _btnEnjoyYes.onClick.AddListener(OnBtnEnjoyYes);

        if (_btnEnjoyNo != null)
            _btnEnjoyNo.onClick.AddListener(OnBtnEnjoyNo);

        if (_btnRateYes != null)
            _btnRateYes.onClick.AddListener(OnBtnRateYes);

        if (_btnRateNo != null)
            _btnRateNo.onClick.AddListener(OnBtnRateNo);

        if (_btnThankOk != null)
            _btnThankOk.onClick.AddListener(OnBtnThankOk);
		
        // Hides every panel so that none is visible until OnShowScreen activates the requested
        // one.
        HideAllContent();

        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _instance   = this;
        _exit       = false;
        _alpha      = 0;
	}

    private void Start()
    {
        
    }

    protected override void Update()
	{
		base.Update();
    
        // Alpha moves 4 units per second, towards 1 while showing and towards 0 once _exit is set,
        // clamped to 0..1. At 60 fps each frame adds about 0.067.
        _alpha = MathProject.Clamp01(_alpha + (_exit ? -Time.deltaTime * 4 : Time.deltaTime * 4));
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = _alpha;
        }

        // Hands off to EndFlow only after the fade-out has fully reached zero.
        if (_exit && _alpha == 0)
        {
            EndFlow();
        }
    }

    /// <summary>
    /// The check stops a second, destroyed copy from clearing the reference to the live instance.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }
	#endregion

	#region Button Callbacks
    public void OnBtnEnjoyYes()
    {
        // The same guard-callback-close pattern is used by all five button handlers.
        if (_buttonPressed)
            return;
        
        _buttonPressed = true;
        
        if (_OnHavingFunAnswered != null)
        {
            _OnHavingFunAnswered(true);
        }

        PlayButtonAnimOrClosePopUp(_btnEnjoyYes);
    }

    public void OnBtnEnjoyNo()
    {
        if (_buttonPressed)
            return;
        
        _buttonPressed = true;
        
        if (_OnHavingFunAnswered != null)
        {
            _OnHavingFunAnswered(false);
        }

        PlayButtonAnimOrClosePopUp(_btnEnjoyNo);
    }

    public void OnBtnRateYes()
    {
        if (_buttonPressed)
            return;
        
        _buttonPressed = true;
        
        if (_OnRateAnswered != null)
        {
            _OnRateAnswered(true);
        }

        // Reports to analytics whether the player accepted the rate request.
        AnalyticsManager.OnRateMeClosed(true);

        PlayButtonAnimOrClosePopUp(_btnRateYes);
    }

    public void OnBtnRateNo()
    {
        if (_buttonPressed)
            return;
        
        _buttonPressed = true;
        
        if (_OnRateAnswered != null)
        {
            _OnRateAnswered(false);
        }

        AnalyticsManager.OnRateMeClosed(false);

        PlayButtonAnimOrClosePopUp(_btnRateNo);
    }

    public void OnBtnThankOk()
    {
        if (_buttonPressed)
            return;
        
        _buttonPressed = true;
        
        if (_OnAcceptedThanks != null)
        {
            _OnAcceptedThanks();
        }

        PlayButtonAnimOrClosePopUp(_btnThankOk);
    }
	#endregion

	#region Private Functions
    /// <summary>
    /// Resets the per-show state and activates and plays only the panel named by _contentToShow;
    /// the other panels stay hidden from Awake or OnExitScreen.
    /// </summary>
    protected override void OnShowScreen()
    {
        base.OnShowScreen();
        
        _timeSinceShown = 0;
        _anim = null;
        _buttonPressed = false;

        switch (_contentToShow)
        {
            case eContent.HAVING_FUN:
                if (_transPrePopUp != null)
                    _transPrePopUp.SetActive(true);

                if (_animPrePopUp != null)
                    _animPrePopUp.Play();
            break;

            case eContent.RATE:
                if (_transRatePopUp != null)
                    _transRatePopUp.SetActive(true);

                if (_animRatePopUp != null)
                    _animRatePopUp.Play();
            break;

            case eContent.THANK:
                if (_transThankPopUp != null)
                    _transThankPopUp.SetActive(true);

                if (_animThanksPopUp != null)
                    _animThanksPopUp.Play();
            break;
        }
    }

    protected override void OnExitScreen()
    {
        base.OnExitScreen();

        HideAllContent();
    }

    /// <summary>
    /// Maps the back button to the negative or acknowledging answer, going through the normal
    /// callbacks so the single-press guard applies.
    /// </summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled)
            return;

        switch (_contentToShow)
        {
            case eContent.HAVING_FUN:
                OnBtnEnjoyNo();
                isHandled = true;
            break;
            case eContent.RATE:
                OnBtnRateNo();
                isHandled = true;
            break;
            case eContent.THANK:
                OnBtnThankOk();
                isHandled = true;
            break;
        }
    }

    /// <summary>
    /// Starts the fade-out in every case. It also plays the pressed button's Animation when it has
    /// one, but the fade does not wait for that animation.
    /// </summary>
    private void PlayButtonAnimOrClosePopUp(Button button)
    {
        _exit = true;
        if (button != null)
        {
            _anim = button.GetComponent<Animation>();
            if (_anim != null)
            {
                _anim.Play();
            }
        }
    }
    
    private void HideAllContent()
    {
        if (_transPrePopUp != null)
        {
            _transPrePopUp.SetActive(false);
        }

        if(_transRatePopUp != null)
        {
            _transRatePopUp.SetActive(false);
        }

        if (_transThankPopUp != null)
        {
            _transThankPopUp.SetActive(false);
        }
    }
	#endregion

	#region Public Functions
    /// <summary>
    /// Picks an on-screen anchor by reward type (coins use a separate anchor for the having-fun
    /// panel) and converts its world position to screen space. It spawns count exploding rewards
    /// plus one effect there, then hides the anchor. Other reward types give no anchor and do
    /// nothing. A count of zero still plays the effect and hides the anchor.
    /// </summary>
    public void CreateUIRewards(ScreenInRoom.eUIRewardType type, int count, bool havingFun)
    {
        if (ScreenInRoom._pInstance != null)
        {
            RectTransform rewardTransform = null;
            if (type == ScreenInRoom.eUIRewardType.COINS)
            {
                if (havingFun)
                {
                    rewardTransform = _transCoinHavingFun;
                }
                else
                {
                    rewardTransform = _transCoin;
                }
            }
            else if (type == ScreenInRoom.eUIRewardType.GEMS)
            {
                rewardTransform = _transGem;
            }

            if (_uiCamera != null && rewardTransform != null)
            {
                Vector2 originPoint = RectTransformUtility.WorldToScreenPoint(_uiCamera, rewardTransform.position);

                ScreenInRoom.eUIRewardMovement movement = ScreenInRoom.eUIRewardMovement.EXPLODE;

                int numRewardsToSpawn = count;
                for (int i = 0; i < numRewardsToSpawn; i++)
                {
                    ScreenInRoom._pInstance.CreateUIReward(originPoint, type, movement);
                }

                ScreenInRoom._pInstance.CreateUIRewardFX(originPoint, type, 0.8f);

                rewardTransform.gameObject.SetActive(false);
            }
        }
    }
	#endregion
}
