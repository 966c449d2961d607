/*
 * Shows the reward held by the active treasure chest and lets the player claim it by watching a
 * rewarded video, by paying gems, or decline it with the close button. OnShowScreen resets the
 * per-show state, fills the reward visuals through SetUpScreen and picks either the normal video
 * path or a tutorial path whose video button grants the reward without an ad. Update fades the
 * container in while _showScreen is true, then fades it out and calls EndFlow once it is cleared,
 * and drives the intro and idle animations every frame. A finished video or the tutorial press
 * swaps the buttons for a collect button, and collecting or paying gems hands the reward to
 * TreasureChestController._OnGiveReward and spawns flying UI rewards. _screenIsInteractable and
 * _isWaitingForFtue gate every button handler.
 */
using UnityEngine;
using UnityEngine.UI;
using GameDefines;
using TMPro;

/// <summary>
/// Chest reward screen offering a bonus for watching an ad or spending gems.
/// </summary>
public class Screen_ChestNothingFree : ScreenBaseProject
{
	/// <summary>
	/// Analytics placement for the normal path, also passed to ShowRewardVideo; the tutorial path
	/// reports the literal "chest_bonus_tutorial" instead.
	/// </summary>
	private const string ANALYTICS_AD_PLACEMENT		= "chest_bonus";
	private const string ANALYTICS_AD_LOCATION		= "main_screen";

	/// <summary>
	/// Assigned in Awake, so it refers to whichever instance woke most recently.
	/// </summary>
	static private Screen_ChestNothingFree _instance;
	static public Screen_ChestNothingFree _pInstance
	{
		get{ return _instance; }
	}

	[SerializeField]
	private GameObject _adFreeObj;
	[SerializeField]
	private GameObject _adWatchObj;
	[SerializeField]
	private Button _watchVideoButton;
	[SerializeField]
	private TMP_Text _gemButtonText;
	[SerializeField]
	private Image _itemImage;
	[SerializeField]
	private TMP_Text _itemAmountText;
	[SerializeField]
	private Sprite _gemsSprite;
	[SerializeField]
	private Sprite _coinsSprite;
	[SerializeField]
	private Sprite _dustSprite;
	[SerializeField]
	private Sprite _cratesSprite;
	[SerializeField]
	private GameObject _crateStarObj;
	[SerializeField]
	private TMP_Text _crateStarText;
	/// <summary>
	/// Intro length in seconds; UpdateAnimations divides by it to get the curve input, so it must
	/// stay above zero.
	/// </summary>
	[SerializeField]
	private float _screenAnimLength			= 1.0f;
	[SerializeField]
	private RectTransform _rays1Trans;
	[SerializeField]
	private RectTransform _rays2Trans;
	[SerializeField]
	private Image _rays1Image;
	[SerializeField]
	private Image _rays2Image;
	[SerializeField]
	private Image _colourGlow;
	[SerializeField]
	private Image _whiteGlow;
	private float _rotateSpeed				= 50.0f;
	[SerializeField]
	private Animation _btnVideoAnim;
	[SerializeField]
	private Animation _btnGemsAnim;
	[SerializeField]
	private Animation _btnCollectAnim;
	[SerializeField]
	private CanvasGroup	_containerCanvasGroup;
	[SerializeField]
	private CanvasGroup _btnGemsCanvasGroup;
    //Banner
    [SerializeField]
    private RectTransform _bannerTrans;
    [SerializeField]
    private Image _bannerImage;
    //Banner text
    [SerializeField]
    private RectTransform _bannerTextTrans;
    [SerializeField]
    private TMP_Text _bannerTextText;
    //Reward
    [SerializeField]
    private RectTransform _rewardTrans;
    [SerializeField]
    private Image _rewardImage;
    [SerializeField]
    private TMP_Text _rewardAmountText;
    [SerializeField]
    private RectTransform _rewardAmountTrans;
    //Banner
    [SerializeField]
    private AnimationCurve _bannerScaleAnim;
    [SerializeField]
    private AnimationCurve _bannerAlphaAnim;
    //Banner text
    [SerializeField]
    private AnimationCurve _bannerTextScaleAnim;
    [SerializeField]
    private AnimationCurve _bannerTextAlphaAnim;
    //Reward
    [SerializeField]
    private AnimationCurve _rewardScaleAnim;
    [SerializeField]
    private AnimationCurve _rewardAlphaAnim;
    [SerializeField]
    private AnimationCurve _rewardPulseAnim;
    //Close text
    [SerializeField]
    private TMP_Text _closeText;
    [SerializeField]
    private ShineController _btnVideoShine;
    [SerializeField]
    private ShineController _btnGemsShine;

    [SerializeField]
    private GameObject _gameObjectVideoButton;
    [SerializeField]
    private GameObject _gameObjectGemsButton;
    [SerializeField]
    private GameObject _gameObjectCollectButton;
    [SerializeField]
    private GameObject _gameObjectCloseText;
    [SerializeField]
    private GameObject _gameObjectRewardImage;
    [SerializeField]
    private GameObject _gameObjectRewardText;
    [SerializeField]
    private CanvasGroup _videoButtonCanvas;

    [SerializeField]
	private Sprite _gemsRays1;
	[SerializeField]
	private Sprite _gemsRays2;
	[SerializeField]
	private Sprite _goldRays1;
	[SerializeField]
	private Sprite _goldRays2;
	[SerializeField]
	private Sprite _goldenRays1;
	[SerializeField]
	private Sprite _goldenRays2;
	[SerializeField]
	private Sprite _gemsGlow;
	[SerializeField]
	private Sprite _goldGlow;
	[SerializeField]
	private Sprite _goldenGlow;

	/// <summary>
	/// Gates the collect, close and video-or-gem handlers; cleared while a video plays and once a
	/// claim or close has started the fade-out.
	/// </summary>
	private bool _screenIsInteractable		= true;
	/// <summary>
	/// Set by EnableCloseScreen 0.9 s after the screen opens; until then OnClosePressed does
	/// nothing and the close text stays transparent.
	/// </summary>
	private bool _canCloseScreen			= false;
	/// <summary>
	/// True on the tutorial path, where the video button skips the ad and goes straight to the
	/// collect state; it also picks the tutorial analytics placement.
	/// </summary>
	private bool _giveRewardWithoutWatchingAd = false;
	/// <summary>
	/// Direction of the container fade in Update: true fades in, false waits out _fadeDelay, fades
	/// out and then ends the flow.
	/// </summary>
	private bool _showScreen				= false;
	/// <summary>
	/// True once SwitchToCollect has run; the back button then collects instead of closing, and
	/// OnClosePressed refuses to act.
	/// </summary>
	private bool _showingCollect			= false;
	/// <summary>
	/// Lets OnCollectPressed give the reward only once per showing, even if it is called again.
	/// </summary>
	private bool _collected					= false;

	private Camera _uiCamera;

	/// <summary>
	/// Set by SetUpScreen; CreateUIRewards truncates it to an int to count gem and crate sprites.
	/// </summary>
	private double _rewardAmount			= 0.0;

	/// <summary>
	/// Raw intro time in seconds, clamped to 0.._screenAnimLength each frame after the curves are
	/// sampled.
	/// </summary>
	private float _screenAnimTime			= 0.0f;
	/// <summary>
	/// Phase of the reward pulse in 0..1, advancing at 0.25 per second, so one pulse cycle lasts 4
	/// s.
	/// </summary>
	private float _rewardImagePulseAnimTime = 0.0f;

	/// <summary>
	/// Static so other code can ask through _pIsAdShowing whether a rewarded video is running; true
	/// from ShowRewardVideo until OnRewardVideoContinue.
	/// </summary>
	static private bool _isAdShowing		= false;
	static public bool _pIsAdShowing
	{
		get
		{
			return _isAdShowing;
		}
	}

	private bool _hasInternet				= true;

	/// <summary>
	/// True from OnShowScreen until ShowFtue runs 1.8 s later on the tutorial path; the video, gem
	/// and close handlers return early meanwhile.
	/// </summary>
	private bool _isWaitingForFtue			= false;
	/// <summary>
	/// Seconds Update waits before fading out; set from PlayButtonAnimation for the pressed button
	/// and counted down to zero.
	/// </summary>
	private float _fadeDelay				= 0.0f;
	/// <summary>
	/// Records that the video button was pressed with no rewarded video available; cleared on each
	/// showing.
	/// </summary>
	private bool _hasRVNotReady				= false;

	protected override void Awake()
	{
		base.Awake();

		_instance = this;

		// The UI camera is found by name once; CreateUIRewards needs it to turn the reward's world
		// position into a screen point.
		_uiCamera = GameObject.Find( "UICamera" ).GetComponent<Camera>();
	}

    protected override void Update()
    {
        base.Update();

        // Without the verifier, _hasInternet keeps its last value, initially true.
        if( InternetReachabilityVerifier.Instance != null )
        {
            _hasInternet = ( InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified );
        }

        // Only the ad-watch variant depends on connectivity: offline, the video button is hidden
        // by alpha 0 and made non-interactable rather than removed.
        if( _adWatchObj != null && _adWatchObj.activeInHierarchy )
        {
            if( _videoButtonCanvas != null && _watchVideoButton != null )
            {
                _videoButtonCanvas.alpha            = _hasInternet ? 1.0f : 0.0f;
                _watchVideoButton.interactable      = _hasInternet;
            }
        }

		//Sort out canvas group
		if( _containerCanvasGroup != null )
		{
            // Both fades run at 4 alpha per second, so a full fade in or out takes 0.25 s.
            if( _showScreen == true )
			{
				//Move towards full alpha
				_containerCanvasGroup.alpha = Mathf.MoveTowards( _containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime );
			}
			else
			{
                // The fade-out waits for the button animation; e.g. a _fadeDelay of 0.5 delays it
                // 0.5 s, after which alpha reaches 0 in another 0.25 s.
                _fadeDelay                  = Mathf.Max( _fadeDelay - Time.deltaTime, 0.0f );
                if( _fadeDelay == 0.0f )
                {
                    //Move towards nothing
                    _containerCanvasGroup.alpha = Mathf.MoveTowards( _containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime );

                    //See if we have reached 0 alpha
                    if( Mathf.Approximately( _containerCanvasGroup.alpha, 0.0f ) )
                    {
                        // Reaching zero alpha is the only place this screen calls EndFlow, so
                        // every exit path works by clearing _showScreen.
                        EndFlow();
                    }
                }
            }
		}

		//Move close text alpha toward max
		if( _canCloseScreen == true )
		{
			// Close text fades in at 2 alpha per second, taking 0.5 s once closing is allowed.
			if( _closeText != null )
			{
				Color closeTextColour		= _closeText.color;
				closeTextColour.a			= Mathf.MoveTowards( closeTextColour.a, 1.0f, 2.0f * Time.deltaTime );
				_closeText.color			= closeTextColour;
			}
		}

		// Runs every frame, whether the screen is fading in, fading out or idle.
		UpdateAnimations();
    }

	private void UpdateAnimations()
	{
		//Update anim time
		float screenAnimTime				= _screenAnimTime / _screenAnimLength;
		// The curves below use the normalised time from before this advance; after OnShowScreen
		// sets -0.2, the first frame samples -0.2 / _screenAnimLength and the clamp then lifts the
		// time to at least 0.
		_screenAnimTime						= Mathf.Clamp( _screenAnimTime + Time.deltaTime, 0.0f, _screenAnimLength );

		//Banner
		if( _bannerTrans != null )
		{
			// All intro curves take the normalised 0..1 time, so their shapes are independent of
			// _screenAnimLength.
			float scale						= _bannerScaleAnim.Evaluate( screenAnimTime );
			_bannerTrans.localScale			= new Vector3( scale, scale, scale );
		}
		if( _bannerImage != null )
		{
			Color bannerColour				= _bannerImage.color;
			bannerColour.a					= _bannerAlphaAnim.Evaluate( screenAnimTime );
			_bannerImage.color				= bannerColour;
		}

		//Banner text
		if( _bannerTextTrans != null )
		{
			float scale						= _bannerTextScaleAnim.Evaluate( screenAnimTime );
			_bannerTextTrans.localScale		= new Vector3( scale, scale, scale );
		}
		if( _bannerTextText != null )
		{
			Color bannerTextColour			= _bannerTextText.color;
			bannerTextColour.a				= _bannerTextAlphaAnim.Evaluate( screenAnimTime );
			_bannerTextText.color			= bannerTextColour;
		}

		//Reward
		float rewardScale					= _rewardScaleAnim.Evaluate( screenAnimTime );
		float rewardAlpha					= _rewardAlphaAnim.Evaluate( screenAnimTime );

		if( _rewardTrans != null )
		{
			//Scale
			_rewardTrans.localScale			= new Vector3( rewardScale, rewardScale, rewardScale );

			//Reward image will have a little pulse after the scale has finished
			if( _screenAnimTime >= 1.0f )
			{
				// The pulse starts once the raw intro time reaches 1 s; since that time is clamped
				// to _screenAnimLength, it needs a length of at least 1. The phase is clamped,
				// sampled at 1 once, then wrapped to 0.
				_rewardImagePulseAnimTime	+= Time.deltaTime * 0.25f;
				_rewardImagePulseAnimTime	= Mathf.Clamp01( _rewardImagePulseAnimTime );

				float pulseScale			= _rewardPulseAnim.Evaluate( _rewardImagePulseAnimTime );
				if( _rewardImagePulseAnimTime >= 1.0f )
				{
					_rewardImagePulseAnimTime = 0.0f;
				}

				_rewardImage.rectTransform.localScale = new Vector3( pulseScale, pulseScale, pulseScale );
			}
		}
		if( _rewardAmountTrans != null )
		{
			//Scale
			_rewardAmountTrans.localScale	= new Vector3( rewardScale, rewardScale, rewardScale );
		}

		if( _rewardImage != null )
		{
			Color rewardColour				= _rewardImage.color;
			rewardColour.a					= rewardAlpha;
			_rewardImage.color				= rewardColour;
		}
		if( _rewardAmountText != null )
		{
			Color rewardTextColour			= _rewardAmountText.color;
			rewardTextColour.a				= rewardAlpha;
			_rewardAmountText.color			= rewardTextColour;
		}

		//Rays
		if( _rays1Trans != null )
		{
			// The two ray layers counter-rotate at 80 and 70 degrees per second and follow the
			// reward alpha at half strength.
			_rays1Trans.Rotate( new Vector3( 0.0f, 0.0f, -80.0f * Time.deltaTime ) );
		}
		if( _rays1Image != null )
		{
			Color rewardTextColour			= _rays1Image.color;
			rewardTextColour.a				= rewardAlpha * 0.5f;
			_rays1Image.color				= rewardTextColour;
		}

		if( _rays2Trans != null )
		{
			_rays2Trans.Rotate( new Vector3( 0.0f, 0.0f, 70.0f * Time.deltaTime ) );
		}
		if( _rays2Image != null )
		{
			Color rewardTextColour			= _rays2Image.color;
			rewardTextColour.a				= rewardAlpha * 0.5f;
			_rays2Image.color				= rewardTextColour;
		}

		//Colour glow
		float colourGlowScale				= ( Mathf.Sin( Time.time * Mathf.PI * 1.2f ) * 0.1f ) + 1.0f;
		// The base scale above swings between 0.9 and 1.1 with a period of about 1.67 s;
		// multiplying by the reward scale makes the glows grow in with the reward.
		colourGlowScale						*= rewardScale;
		if( _colourGlow != null && _whiteGlow != null )
		{
			Vector3 scale					= new Vector3( colourGlowScale, colourGlowScale, colourGlowScale );
			_colourGlow.gameObject.transform.localScale = scale;
			_whiteGlow.gameObject.transform.localScale = scale;
		}
	}

	/// <summary>
	/// The screen instance is reused, so every flag and visual a previous showing may have changed
	/// is reset here.
	/// </summary>
	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		// Rewinding and resetting scale undoes a button animation left mid-way or finished by the
		// previous showing.
		if( ( _btnGemsAnim != null ) && ( _btnVideoAnim != null ) )
		{
			_btnGemsAnim.Rewind();
			_btnGemsAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;

			_btnVideoAnim.Rewind();
			_btnVideoAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
		}

		//Start playing anim just off screen
		_screenAnimTime						= -0.2f;

		_screenIsInteractable				= true;
		_rewardImagePulseAnimTime			= 0.0f;
		_isAdShowing						= false;
		_canCloseScreen						= false;
		_showingCollect						= false;
		_collected							= false;
		_hasRVNotReady						= false;

		if( ( _btnVideoShine != null ) && ( _btnGemsShine != null ) )
		{
			_btnVideoShine.Reset();
			_btnGemsShine.Reset();
		}

		//Make everything transparent
		if( _containerCanvasGroup != null )
		{
			// Starting at zero lets Update fade the container in, since _showScreen is set true
			// just below.
			_containerCanvasGroup.alpha		= 0.0f;
		}

		_showScreen = true;

		if( ( _gemButtonText != null ) && ( GameData._pInstance != null ) )
		{
			_gemButtonText.text				= GameData._pInstance._pChestGemCost.ToString();
		}

		if( _gameObjectVideoButton != null )	_gameObjectVideoButton.SetActive( true );
		if( _gameObjectGemsButton != null )		_gameObjectGemsButton.SetActive( true );
		if( _gameObjectCollectButton != null )	_gameObjectCollectButton.SetActive( false );
		if( _gameObjectCloseText != null )		_gameObjectCloseText.SetActive( true );
		if( _gameObjectRewardImage != null )	_gameObjectRewardImage.SetActive( true );
		if( _gameObjectRewardText != null )		_gameObjectRewardText.SetActive( true );

		// With no active chest the reward visuals keep whatever the previous showing set.
		if( TreasureChestController._activeChest != null )
		{
			if( _btnGemsCanvasGroup != null )
				_btnGemsCanvasGroup.gameObject.SetActive( true ); // every eChestRewards value is a reward: there is no NOTHING
			
			// The star counter only appears for crate rewards.
			if( _crateStarObj != null ) _crateStarObj.SetActive( TreasureChestController._currentReward == eChestRewards.CRATES );

			// The amount is computed once here; SetUpScreen stores it for the text and
			// CreateUIRewards.
			double rewardAmount					= GameData._pInstance.GetChestRewardValue( TreasureChestController._currentReward, true );
			switch( TreasureChestController._currentReward )
			{
				case eChestRewards.GEMS:
					// Gems, coins and dust share the plain amount text; only crates use the
					// golden-present text, and gems use their own ray and glow sprites.
					SetUpScreen( _gemsSprite, _gemsRays1, _gemsRays2, _gemsGlow, rewardAmount, false, true );
					break;
				case eChestRewards.COINS:
					SetUpScreen( _coinsSprite, _goldRays1, _goldRays2, _goldGlow, rewardAmount );
					break;
				case eChestRewards.DUST:
					SetUpScreen( _dustSprite, _goldRays1, _goldRays2, _goldGlow, rewardAmount );
					break;
				case eChestRewards.CRATES:
					SetUpScreen( _cratesSprite, _goldenRays1, _goldenRays2, _goldenGlow, rewardAmount, true );
					break;
			}
		}

        if( ( _adFreeObj != null ) && ( _adWatchObj != null ) )
        {
            // Tutorial path: the free variant of the video button is shown, the reward will skip
            // the ad, and input stays blocked until ShowFtue runs after 1.8 s.
            if( FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd( FtueWatchAds.eVideoAdLocation.TREASURE_CHEST ) )
            {
                _adFreeObj.SetActive( true );
                _adWatchObj.SetActive( false );
                _giveRewardWithoutWatchingAd = true;
                _isWaitingForFtue = true;
                Invoke(nameof(ShowFtue), 1.8f);
            }
            else
            {
                _adFreeObj.SetActive( false );
                _adWatchObj.SetActive( true );
            }
        }

		if( _closeText != null )
		{
			Color closeTextColour = _closeText.color;
			closeTextColour.a = 0;
			_closeText.color = closeTextColour;
		}

		//Allow closing of screen after a while
		Invoke( "EnableCloseScreen", 0.9f );

		if( _giveRewardWithoutWatchingAd )
		{
			AnalyticsManager.OnAdPopupShown( "chest_bonus_tutorial", TreasureChestController._currentReward.ToString() );
		}
		else
		{
			AnalyticsManager.OnAdPopupShown( ANALYTICS_AD_PLACEMENT, TreasureChestController._currentReward.ToString() );
		}
	}

	/// <summary>
	/// Tells Screen_Chest listeners the reward screen has closed and hides any visible thought
	/// bubble.
	/// </summary>
	protected override void OnExitScreen()
	{
		base.OnExitScreen();

        if( Screen_Chest._OnChestRewardScreenClosed != null )
        {
            Screen_Chest._OnChestRewardScreenClosed();
        }

        if( ThoughtBubble._pIsShowing == true )
        {
            ThoughtBubble.HideBubble();
        }
    }

	/// <summary>
	/// Always marks the back button handled, even during the floating-chest tutorial where it then
	/// does nothing, so no other handler reacts to it.
	/// </summary>
	protected override void OnDeviceBackButtonPressed( ref bool isHandled )
	{
		if( isHandled == true ) return;

		//We handle the back button
		isHandled = true;

		//See if we are in FTUE
		if( ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.FLOATING_CHEST )
		{
			return;
		}

		//Are showing collect?
		if( _showingCollect == true )
		{
			OnCollectPressed();
		}
		else
		{
			OnClosePressed();
		}
	}

	//---------------------------------------------------------------------------------------
	private void EnableCloseScreen()
	{
		_canCloseScreen					= true;
	}

	/// <summary>
	/// Shows the darkening overlay with the video button left uncovered and the tutorial hand
	/// pointing at it, then unblocks input.
	/// </summary>
	void ShowFtue()
	{
		if( ScreenLayer_Darken._pInstance != null )
		{
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);
            ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
		}
		
		_giveRewardWithoutWatchingAd = true;	// This is not a typo - so that the user gets the ad rewards, but doesn't get a full rv experience
		_screenIsInteractable = true;
		_isWaitingForFtue = false;
	}

	/// <summary>
	/// Acts only while the darkening overlay is showing; complete marks the video-ad tutorial done
	/// for treasure chests, while closing the screen passes false and leaves it unmarked.
	/// </summary>
	void DisableFTUE( bool complete )
	{
        if(ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
        {
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE);
            ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);
            ScreenLayer_Darken._pInstance.EndFlow();

            if (complete)
            {
                FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.TREASURE_CHEST);
            }
        }
	}

    /// <summary>
    /// Moves to the collect state without an ad and keeps input enabled so the collect button can
    /// be pressed.
    /// </summary>
    private void OnNoAdClaimedPressed()
    {
        SwitchToCollect();
        _screenIsInteractable = true;
    }

    /// <summary>
    /// The amount is stored before the null checks, so CreateUIRewards has it even when the checks
    /// return early and the visuals are left unchanged.
    /// </summary>
    private void SetUpScreen( Sprite itemSprite, Sprite rays1, Sprite rays2, Sprite glow, double amount, bool isGoldenPresent = false, bool isGems = false )
    {
        _rewardAmount = amount;

        if( _itemImage == null ) return;
        if( _itemAmountText == null ) return;
        if( ScreenInRoom._pInstance == null ) return;

        Color currencyColour   = Color.white;
        if(GameData._pInstance != null)
        {
            currencyColour = GameData._pInstance._pCurrencyColour;
        }

        _itemImage.sprite = itemSprite;

        if(isGoldenPresent)
        {
            string presentText = string.Empty;
            // TMP colour tags: the localised text is drawn in the currency colour and the amount
            // in white. E.g. with 3 crates, the "(X)" placeholder becomes the white tag, "3" and
            // the currency tag; exactly 1 picks the singular string.
            string plainColour = "<#"+ColorUtility.ToHtmlStringRGBA(currencyColour)+">";
            string valueColour = "<#ffffff>";

            if( amount == 1.0d )
            {
                presentText = plainColour + LocalisationFacade.Instance.GetString( "REWARD_GOLDEN_PRESENT" ) + valueColour;
            }
            else
            {
                presentText = plainColour + LocalisationFacade.Instance.GetString( "REWARD_GOLDEN_PRESENTS" ) + valueColour;
            }

            _itemAmountText.text = presentText.Replace("(X)", valueColour + amount.ToString() + plainColour );
        }
        else
        {
            // Non-crate amounts use the shared number formatter with the currency colour.
            _itemAmountText.text = GameDefines.GlobalDefines.DoubleToFormattedString(amount, currencyColour);
        }
        // The star counter reads like "x3" for an amount of 3.
        _crateStarText.text = "x" + amount.ToString();

        _rays1Image.sprite = rays1;
        _rays2Image.sprite = rays2;
        _colourGlow.sprite = glow;
    }

    /// <summary>
    /// On the tutorial path the press goes straight to the collect state; otherwise it checks for a
    /// ready rewarded video, shows the no-advert popup if there is none and leaves input enabled,
    /// or blocks input and plays the video.
    /// </summary>
    public void OnVideoAdPressed()
    {
        if( _isWaitingForFtue == true ) return;

        if( _screenIsInteractable == false ) return;

        // Runs before the path split; it marks the tutorial complete only if its overlay is
        // showing.
        DisableFTUE( true );

        PlayButtonAnimation( _btnVideoAnim );

        if( SoundFacade._pExists )
        {
            SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
        }

        if( _giveRewardWithoutWatchingAd )
        {
            AnalyticsManager.OnAdPopupClicked( "chest_bonus_tutorial", "watch_ad", TreasureChestController._currentReward.ToString() );
            _giveRewardWithoutWatchingAd = false;
            _screenIsInteractable = true;
            SwitchToCollect();
        }
        else
        {
            AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "watch_ad", TreasureChestController._currentReward.ToString() );

            //Check for ad
            if( PrinoLix.Ads.AdFacade._pInstance != null )
            {
                // _forceNoAdFoundProcedure routes into the no-advert handling even when a video is
                // ready. If there is no AdFacade instance, this check is skipped and the video is
                // requested anyway.
                if( ( PrinoLix.Ads.AdFacade._pInstance._pRewardVideoReady == false ) || ( GameData._pInstance._forceNoAdFoundProcedure == true ) )
                {
                    _hasRVNotReady = true;

                    //Check for for no ad fuond
                    if( Screen_NoAdvert._pInstance != null )
                    {
                        Facades<ScreenFacade>.Instance.ShowPopupOverlay( Screen_NoAdvert._pInstance );

                        if( SoundFacade._pExists )
                        {
                            SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
                        }
                    }

                    return;
                }
            }
            // Input stays blocked until OnRewardVideoContinue runs.
            _screenIsInteractable = false;

            _isAdShowing = true;

            ProjectAdFacade._pInstance.ShowRewardVideo( OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION );
        }
    }

    /// <summary>
    /// Input is restored whatever the outcome; only a rewarded result moves to collect, and a
    /// skipped video leaves the original buttons in place.
    /// </summary>
    private void OnRewardVideoContinue( bool rewarded )
    {
        _isAdShowing = false;
        _screenIsInteractable = true;

        if( rewarded )
        {
            SwitchToCollect();
        }
    }

    /// <summary>
    /// Guards run in order: tutorial wait, interactability, game data, active tutorial, then gem
    /// balance. The gem path gives the reward immediately, with no collect step.
    /// </summary>
    public void OnGemsPressed()
    {
        if( _isWaitingForFtue == true ) return;

        if( _screenIsInteractable == false ) return;

        //Check for init of game data
        if( GameData._pInstance == null ) return;

        //Check for FTUE
        if( ControllerFtue._pFtueActive == true ) return;

        //Check if we have enough gems
        if( ControllerCurrency._pGems < GameData._pInstance._pChestGemCost )
        {
            SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseFail" );
            AnalyticsManager.OnGemsLacking( (int)GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.OPENING_CHEST );

            // The premium shop opens only when that feature is permitted, snapped to element index
            // 1.
            if( GameFeaturePermissions.CheckPermission( eFeature.SHOP_PREMIUM ) && ( Screen_PremiumShop._pInstance != null ) )
            {
                if (Screen_PremiumShop._OnSnapToElementIndex != null)
                {
                    Screen_PremiumShop._OnSnapToElementIndex(1);
                }
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            }

            return;
        }

        AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "hard_currency", TreasureChestController._currentReward.ToString() );

        // The fade-out starts after the gem button animation; see Update.
        _fadeDelay = PlayButtonAnimation(_btnGemsAnim);

        eEventCurrencyType currencyType;
        // The out currency type from the spend is passed on to the reward callback.
        ControllerCurrency.GemsRemove( GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.OPENING_CHEST, out currencyType );
        SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseSuccess" );

        if(TreasureChestController._OnGiveReward != null)
        {
            TreasureChestController._OnGiveReward( true, eEventReasonNomCreate.HARD_CURRENCY, currencyType);
        }

        // Clearing _showScreen starts the fade-out, which ends the screen through EndFlow.
        _showScreen                     = false;
        _screenIsInteractable           = false;
        
        CreateUIRewards();
    }

    /// <summary>
    /// Refused while waiting for the tutorial, during the collect state, while non-interactable,
    /// during any tutorial, or in the first 0.9 s after showing.
    /// </summary>
    public void OnClosePressed()
    {
        if( _isWaitingForFtue == true ) return;

        if( _showingCollect == true ) return;

        if( _screenIsInteractable == false ) return;

        if( ControllerFtue._pFtueActive == true ) return;

        //Check we can close screen
        if( _canCloseScreen == false ) return;

        if( SoundFacade._pExists )
        {
            SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
        }

        AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "close", TreasureChestController._currentReward.ToString() );

        if(TreasureChestController._OnScreenClosed != null)
        {
            TreasureChestController._OnScreenClosed();
        }

        DisableFTUE( false );
        _showScreen                     = false;
        _screenIsInteractable           = false;
    }

    /// <summary>
    /// Interactability and the fade-out are set before the _collected check, so a repeated call
    /// still hides the screen but gives nothing. The reward is reported as ad-sourced on the
    /// tutorial path too.
    /// </summary>
    public void OnCollectPressed()
    {
        if( _screenIsInteractable == false ) return;

        _showScreen = false;

        //Don't allow opening this again
        _screenIsInteractable           = false;

        if( _collected == true ) return;
        _collected = true;

        if( _gameObjectRewardImage != null ) _gameObjectRewardImage.SetActive( false );
        if( _gameObjectRewardText != null )  _gameObjectRewardText.SetActive( false );

        if(TreasureChestController._OnGiveReward != null)
        {
            TreasureChestController._OnGiveReward( true, eEventReasonNomCreate.ADS, eEventCurrencyType.ADVERT );
        }

        // The fade-out starts after the collect button animation.
        _fadeDelay = PlayButtonAnimation(_btnCollectAnim);

        DisableFTUE( true );
        CreateUIRewards();
    }

    /// <summary>
    /// Hides the close text, video and gem buttons and shows only the collect button.
    /// </summary>
    private void SwitchToCollect()
    {
        _showingCollect = true;

        if(_gameObjectCloseText != null) _gameObjectCloseText.SetActive( false );
        if(_gameObjectVideoButton != null) _gameObjectVideoButton.SetActive( false );
        if(_gameObjectGemsButton != null) _gameObjectGemsButton.SetActive( false );
        if(_gameObjectCollectButton != null) _gameObjectCollectButton.SetActive( true );
    }

    /// <summary>
    /// Converts the reward's world position to a screen point with the UI camera and spawns flying
    /// rewards from there. Nothing is spawned if ScreenInRoom, the camera or _rewardTrans is
    /// missing.
    /// </summary>
    private void CreateUIRewards()
    {
        if( ( ScreenInRoom._pInstance != null ) && ( _uiCamera != null ) && ( _rewardTrans != null ) )
        {
            Vector2 position                                = RectTransformUtility.WorldToScreenPoint( _uiCamera, _rewardTrans.position );
            ScreenInRoom.eUIRewardType rewardType           = ScreenInRoom.eUIRewardType.COINS;
            ScreenInRoom.eUIRewardMovement rewardMovement   = ScreenInRoom.eUIRewardMovement.EXPLODE;
            int amount                                      = 0;
            float scale                                     = 1.0f;

            // Gems and crates spawn one sprite per unit, e.g. 25 gems give 25 sprites; coins
            // always spawn 12. Dust has no case, so the amount stays 0 with the COINS type and
            // only the burst effect below appears.
            switch( TreasureChestController._currentReward )
            {
                case eChestRewards.GEMS:
                    amount          = (int)_rewardAmount;
                    rewardType      = ScreenInRoom.eUIRewardType.GEMS;
                    rewardMovement  = ScreenInRoom.eUIRewardMovement.EXPLODE;
                    break;
                case eChestRewards.CRATES:
                    amount = (int)_rewardAmount;
                    rewardType = ScreenInRoom.eUIRewardType.GOLDGIFT;
                    rewardMovement = ScreenInRoom.eUIRewardMovement.GIFT;
                    break;
                case eChestRewards.COINS:
                    amount          = 12;
                    rewardType      = ScreenInRoom.eUIRewardType.COINS;
                    rewardMovement  = ScreenInRoom.eUIRewardMovement.EXPLODE;
                    break;
            }

            for( int i = 0; i < amount; i++ )
            {
                ScreenInRoom._pInstance.CreateUIReward( position, rewardType, rewardMovement );
            }

            // One burst effect at scale 1 per claim, whatever the reward type or amount.
            ScreenInRoom._pInstance.CreateUIRewardFX( position, rewardType, scale );
        }
    }
}
