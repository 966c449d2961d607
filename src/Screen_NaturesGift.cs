/*
 * Runs a reward-picking popup with three mushrooms. Showing it resets all per-showing state and
 * reads reward art, counts and claim ticks from NaturesGiftManager. Each frame, Update fades the
 * container in; once it is fully visible and no free-spin wait remains, the three rewards are
 * revealed one after another. After the reveal the player selects a mushroom (the middle one is
 * preselected) and claims it, either directly or after a rewarded video. Collect then grants the
 * reward, starts the manager's next claim and fades the screen out, and EndFlow is called once
 * alpha reaches zero.
 */
using PrinoLix.Ads;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Screen_NaturesGift
	: ScreenBaseProject
{
	/// <summary>
	/// Placement name sent to analytics and to the reward-video request; the tutorial path appends
	/// "_tutorial" when reporting the popup.
	/// </summary>
	private const string			ANALYTICS_AD_PLACEMENT = "natures_gift";
	private const string			ANALYTICS_AD_LOCATION = "main_screen";

	/// <summary>
	/// Assigned in Awake, so the most recently awakened screen is the one returned by _pInstance.
	/// </summary>
	private static Screen_NaturesGift	_instance;

	[SerializeField]
		private CanvasGroup		_containerCanvasGroup;
	[SerializeField]
		private Animation		_animationScreenIn;
	[SerializeField]
		private Animation		_animationButtonClose;
	[SerializeField]
		private Animation		_animationButtonCollect;
	[SerializeField]
		private Transform		_transformOmNomm;
	[SerializeField]
		private Transform		_transformPinkGlow;
	[SerializeField]
		private GameObject		_gameObjectTimer;
	[SerializeField]
		private TextMeshProUGUI		_textTimer;
	[SerializeField]
		private GameObject[]		_gameObjectSelected;
	[SerializeField]
		private GameObject[]		_gameObjectSelectedRays;
	[SerializeField]
		private Animation[]		_animationMushrooms;
	[SerializeField]
		private Animation		_animationTransMushrooms;
	[SerializeField]
		private GameObject[]		_gameObjectClaimedTicks;
	[SerializeField]
		private Button			_buttonClaim;
	[SerializeField]
		private Button			_buttonCollect;
	[SerializeField]
		private GameObject		_gameObjectButtonClaim;
	[SerializeField]
		private GameObject		_gameObjectButtonClaimFree;
	[SerializeField]
		private GameObject		_gameObjectButtonClose;
	[SerializeField]
		private GameObject		_gameObjectSelectText;
	[SerializeField]
		private GameObject		_gameObjectTimerText;
	[SerializeField]
		private Animation		_animationSelectText;
	[SerializeField]
		private ParticleSystem[]	_particleSystemStars;
	[SerializeField]
		private Sprite[]		_spriteReward;
	[SerializeField]
		private Image			_imageRare;
	[SerializeField]
		private Image			_imageCommon1;
	[SerializeField]
		private Image			_imageCommon2;
	[SerializeField]
		private TextMeshProUGUI		_textCommon1Amount;
	[SerializeField]
		private TextMeshProUGUI		_textCommon2Amount;
	[SerializeField]
		private TextMeshProUGUI		_textRareAmount;
	[SerializeField]
		private GameObject		_earningsCommon1;
	[SerializeField]
		private GameObject		_earningsCommon2;
	[SerializeField]
		private GameObject		_earningsRare;

	private Camera				_uiCamera;
	private bool				_hasInternet;
	private bool				_showScreen;
	private float				_fadeDelay;
	/// <summary>
	/// Static and exposed through _pIsAdShowing; this class only ever sets it to false, in
	/// OnShowScreen.
	/// </summary>
	private static bool			_isAdShowing;
	/// <summary>
	/// -1 while nothing is selected, otherwise a mushroom index from 0 to 2.
	/// </summary>
	private int				_selectedIndex;
	private bool				_claimed;
	private bool				_canClaim;
	private bool				_collected;
	/// <summary>
	/// Seconds during which both Claim and Collect stay hidden after a claim animation starts;
	/// UpdateButtons counts it down to zero.
	/// </summary>
	private float				_buttonWait;
	private bool				_screenIsInteractable;
	private bool				_shownRewards;
	private bool				_showMushroomRewards;
	/// <summary>
	/// Reveal countdown that starts at 1 and drops by frame time. Crossing 1.0, 0.7 and 0.4 reveals
	/// mushrooms 0, 1 and 2, and dropping below -1 unlocks claiming, about two seconds after the
	/// reveal starts.
	/// </summary>
	private float				_showMushroomRewardCounter;
	private bool				_hideSelector;
	private bool				_claimAnim;
	private float				_claimAnimTimer;
	/// <summary>
	/// Set on the tutorial path. The claim then skips the ad, and UpdateButtons keeps Claim
	/// interactable without internet.
	/// </summary>
	private bool				_giveRewardWithoutWatchingAd;
	private bool				_giveRewardAfterAd;
	/// <summary>
	/// Blocks the close button and device back until ShowFtue releases it.
	/// </summary>
	private bool				_isWaitingForFtue;
	private bool				_hasRVNotReady;

	private Transform			_rewardTransform;
	private NaturesGiftManager.eRewardType	_rewardType;
	private double				_rewardAmount;
	private eEventCurrencyType		_currencyType;
	private eEventReasonNomCreate		_reasonNomCreate;

	public static Action			_OnMushroomSelected;
	public static Action			_OnScreenOpened;
	public static Action			_OnScreenClosed;
	public static Action			_OnRewardGiven;

	public static Screen_NaturesGift	_pInstance { get { return _instance; } }
	public static bool			_pIsAdShowing { get { return _isAdShowing; } }

	/// <summary>
	/// The scene must contain an object named UICamera with a Camera; GiveSelectedReward later uses
	/// it to map the reward image to screen space.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_instance = this;
		_uiCamera = GameObject.Find( "UICamera" ).GetComponent< Camera >();

		_showScreen = false;
	}

	/// <summary>
	/// The animation helpers run every frame, even while the screen is faded out; internet state
	/// and the fade are updated after them.
	/// </summary>
	protected override void Update()
	{
		base.Update();

		UpdateOmNomm();
		UpdateTimer();
		UpdateMushrooms();
		UpdateButtons();
		UpdateGlow();
		UpdateClaimedAnim();

		if( InternetReachabilityVerifier.Instance != null )
		{
			// Only a NetVerified status counts as online; without a verifier the last value is
			// kept.
			_hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
		}

		if( _containerCanvasGroup != null )
		{
			if( _showScreen )
			{
				// At 4 alpha units per second, a fade from 0 to 1 takes 0.25 seconds.
				_containerCanvasGroup.alpha = Mathf.MoveTowards( _containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime );

				// Fires once per showing because _shownRewards latches. A running free-spin timer
				// holds the reveal back, even with the screen fully visible, until it reaches
				// zero.
				if( MathProject.Approximately( _containerCanvasGroup.alpha, 1.0f ) && _shownRewards == false && NaturesGiftManager._pSecondsUntilFreeSpin <= 0.0f )
				{
					UpdateRewardTextValues();

					_shownRewards = true;
					_showMushroomRewards = true;
					_showMushroomRewardCounter = 1.0f;

					if( _gameObjectSelectText != null )
						_gameObjectSelectText.SetActive( true );
					if( _animationSelectText != null )
						_animationSelectText.Play();

					if( FtueWatchAds._pInstance != null )
					{
						// The video-ad tutorial is due here or the tutorial stage is this screen.
						// The claim becomes free, the free button replaces the ad button, and
						// close and back stay blocked until ShowFtue runs.
						if( FtueWatchAds._pInstance.ShouldShowFtueForVideoAd( FtueWatchAds.eVideoAdLocation.NATURES_GIFT ) ||
							ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.NATURES_GIFT )
						{
							_giveRewardWithoutWatchingAd = true;

							if( _gameObjectButtonClaimFree != null )
								_gameObjectButtonClaimFree.SetActive( true );

							if( _gameObjectButtonClaim != null )
								_gameObjectButtonClaim.SetActive( false );

							_isWaitingForFtue = true;
						}
					}

					if( _giveRewardWithoutWatchingAd )
					{
						AnalyticsManager.OnAdPopupShown( ANALYTICS_AD_PLACEMENT + "_tutorial", null );
					}
					else
					{
						AnalyticsManager.OnAdPopupShown( ANALYTICS_AD_PLACEMENT, null );
					}
				}
			}
			else
			{
				// The fade-out first waits out _fadeDelay, which is set from the close or collect
				// button animation, then fades at the same rate of 4 per second.
				_fadeDelay = Mathf.Max( _fadeDelay - Time.deltaTime, 0.0f );
				if( _fadeDelay == 0.0f )
				{
					_containerCanvasGroup.alpha = Mathf.MoveTowards( _containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime );

					// The flow ends only once the container is fully transparent.
					if( MathProject.Approximately( _containerCanvasGroup.alpha, 0.0f ) )
					{
						EndFlow();
					}
				}
			}
		}
	}

	/// <summary>
	/// Resets every per-showing flag, so a reopened screen starts at alpha 0 with nothing selected,
	/// claimed or collected.
	/// </summary>
	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_showScreen = true;
		_screenIsInteractable = true;
		_isAdShowing = false;

		_selectedIndex = -1;
		_claimed = false;
		_canClaim = false;
		_collected = false;
		_hideSelector = false;

		_buttonWait = 0.0f;
		_shownRewards = false;
		_showMushroomRewards = false;
		_showMushroomRewardCounter = 1.0f;

		_claimAnim = false;
		_claimAnimTimer = 1.0f;

		_giveRewardWithoutWatchingAd = false;
		_hasRVNotReady = false;

		// Defaults assume an ad-backed claim; InitialiseButtons below replaces them when four
		// claims are recorded, so it must run after these lines.
		_currencyType = eEventCurrencyType.ADVERT;
		_reasonNomCreate = eEventReasonNomCreate.ADS;

		if( _containerCanvasGroup != null )
		{
			_containerCanvasGroup.alpha = 0.0f;
		}

		if( NaturesGiftManager._pInstance != null )
		{
			// Must run before the ticks, sprites and reward texts below, because they read its
			// results.
			NaturesGiftManager._pInstance.CalculateRewardCounts();

			for( int i = 0; i < _gameObjectClaimedTicks.Length; ++i )
			{
				bool activeState = false;

				// Example: with 2 claims recorded, ticks 0 and 1 are shown and any later ticks are
				// hidden.
				if( NaturesGiftManager._pInstance._pNumClaims > i )
					activeState = true;

				if( _gameObjectClaimedTicks[ i ] != null )
				{
					_gameObjectClaimedTicks[ i ].SetActive( activeState );
				}
			}

			if( _imageRare != null )
			{
				_imageRare.sprite = _spriteReward[ (int)NaturesGiftManager._pInstance._pRewardRare ];
			}

			if( _imageCommon1 != null )
			{
				_imageCommon1.sprite = _spriteReward[ (int)NaturesGiftManager._pInstance._pRewardCommon1 ];
			}

			if( _imageCommon2 != null )
			{
				_imageCommon2.sprite = _spriteReward[ (int)NaturesGiftManager._pInstance._pRewardCommon2 ];
			}
		}

		for( int i = 0; i < _animationMushrooms.Length; ++i )
		{
			if( _animationMushrooms[ i ] != null )
			{
				_animationMushrooms[ i ].Play( "MushroomIdle" );
			}
		}

		for( int i = 0; i < _particleSystemStars.Length; ++i )
		{
			if( _particleSystemStars[ i ] != null )
			{
				_particleSystemStars[ i ].Stop();
				// Reveal stars start at half scale and inactive; a claimed mushroom's stars are
				// raised to full scale in InitialiseSelectedReward_PlayAnim.
				_particleSystemStars[ i ].transform.localScale = new Vector3( 0.5f, 0.5f, 0.5f );
				_particleSystemStars[ i ].gameObject.SetActive( false );
			}
		}

		if( _animationTransMushrooms != null )
		{
			_animationTransMushrooms.Play("MushroomsInit");
		}

		if( _gameObjectSelectText != null )
			_gameObjectSelectText.SetActive( false );

		if( _gameObjectButtonClose != null )
			_gameObjectButtonClose.SetActive( true );

		UpdateTimer();
		UpdateRewardTextValues();
		InitialiseButtons();

		if( _OnScreenOpened != null )
		{
			_OnScreenOpened();
		}
	}

	protected override void OnExitScreen()
	{
		base.OnExitScreen();

		if( _OnScreenClosed != null )
		{
			_OnScreenClosed();
		}

		if( ThoughtBubble._pIsShowing )
		{
			ThoughtBubble.HideBubble();
		}
	}

	/// <summary>
	/// Called once the tutorial is ready. It darkens the screen, leaves the Claim button uncovered,
	/// points the hand at it, and then releases the close and back block set in Update.
	/// </summary>
	public void ShowFtue()
	{
		if( ScreenLayer_Darken._pInstance != null )
		{
			if( !_buttonClaim.gameObject.activeInHierarchy )
			{
				_buttonClaim.gameObject.SetActive( true );
			}

			Facades< ScreenFacade >.Instance.ShowPopupOverlay( ScreenLayer_Darken._pInstance );

			// The Claim button stays above the darkened layer so the tutorial hand can point at
			// it.
			ScreenLayer_Darken.IgnoreUIElement( _buttonClaim.gameObject );
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState( FtueWatchAdsHand.eState.ACTIVE,
				_buttonClaim.GetComponent< RectTransform >() );
		}

		_isWaitingForFtue = false;
		_screenIsInteractable = true;
	}

	/// <summary>
	/// Undoes ShowFtue only when the darken layer is showing. Passing complete as true marks the
	/// video-ad tutorial done; a claim passes true and close passes false.
	/// </summary>
	private void DisableFTUE( bool complete )
	{
		if( ScreenLayer_Darken._pInstance != null &&
			ScreenLayer_Darken._pInstance._pIsShowing )
		{
			ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState( FtueWatchAdsHand.eState.IN_ACTIVE, null );

			ScreenLayer_Darken.UnignoreUIElement( _buttonClaim.gameObject );
			ScreenLayer_Darken._pInstance.EndFlow();

			if( complete )
			{
				FtueWatchAds._pInstance.OnFtueForVideoAdComplete( FtueWatchAds.eVideoAdLocation.NATURES_GIFT );
			}
		}
	}

	/// <summary>
	/// Squash and stretch at four radians per second: Y scale runs from 1.0 to 1.1 and X scale from
	/// 0.95 to 1.05 in opposite phase. For example, when the sine is 1, Y is 1.1 and X is 0.95.
	/// </summary>
	private void UpdateOmNomm()
	{
		float time = Time.time * 4.0f;
		float scaleY = ( Mathf.Sin( time ) + 1.0f ) * 0.05f + 1.0f;
		float scaleX = Mathf.Sin( time + Mathf.PI ) * 0.05f + 1.0f;

		if( _transformOmNomm != null )
		{
			_transformOmNomm.localScale = new Vector3( scaleX, scaleY, 1.0f );
		}
	}

	/// <summary>
	/// Pushes the manager's countdown text every frame. While the screen is showing, the timer
	/// label is visible only while seconds remain, and it is toggled only when its state changes.
	/// </summary>
	private void UpdateTimer()
	{
		if( NaturesGiftManager._pInstance != null )
		{
			if( _gameObjectTimer != null )
			{
				_gameObjectTimer.SetActive( true );
			}

			if( _textTimer != null )
			{
				_textTimer.SetText( NaturesGiftManager._pTimeUntilFreeSpinString );
			}

			if( _showScreen )
			{
				bool newState = NaturesGiftManager._pSecondsUntilFreeSpin > 0.0f;

				if( _gameObjectTimerText != null && _gameObjectTimerText.activeSelf != newState )
				{
					_gameObjectTimerText.SetActive( newState );
				}
			}
		}
	}

	/// <summary>
	/// Each frame this syncs the selection highlights, spins the rays, randomly restarts stopped
	/// idles while the free spin is pending, and steps the timed reveal.
	/// </summary>
	private void UpdateMushrooms()
	{
		for( int i = 0; i < _gameObjectSelected.Length; ++i )
		{
			bool enable = false;
			bool enableRayActive = false;

			if( _selectedIndex == i )
			{
				enable = true;
				enableRayActive = true;
			}

			// After a claim the selected highlight hides, but its rays stay on.
			if( _claimed && _hideSelector )
			{
				enable = false;
			}

			if( _gameObjectSelected[ i ].activeSelf != enable )
			{
				_gameObjectSelected[ i ].SetActive( enable );
			}

			if( _gameObjectSelectedRays[ i ].activeSelf != enableRayActive )
			{
				_gameObjectSelectedRays[ i ].SetActive( enableRayActive );
			}
		}

		for( int i = 0; i < _gameObjectSelectedRays.Length; ++i )
		{
			// Rays turn clockwise at 80 degrees per second, all of them, whether active or not.
			_gameObjectSelectedRays[ i ].transform.Rotate( new Vector3( 0.0f, 0.0f, -80.0f * Time.deltaTime ) );
		}

		if( NaturesGiftManager._pSecondsUntilFreeSpin > 0.0f )
		{
			for( int i = 0; i < _animationMushrooms.Length; ++i )
			{
				// A 2% chance per frame per stopped mushroom, so a stopped idle restarts after
				// about 50 frames on average.
				if( _animationMushrooms[ i ].IsPlaying( "MushroomIdle" ) == false )
				{
					if( UnityEngine.Random.value < 0.02f )
					{
						_animationMushrooms[ i ].Play( "MushroomIdle" );
					}
				}
			}
		}
	
		if( _showMushroomRewards )
		{
			// Keeps the previous value so each threshold fires only on the frame the counter
			// crosses it. For example, 1.0 minus a 0.016 frame gives 0.984, which reveals mushroom
			// 0.
			float showMushroomRewardCounter = _showMushroomRewardCounter;
			_showMushroomRewardCounter = _showMushroomRewardCounter - Time.deltaTime;

			if( showMushroomRewardCounter >= 1.0f &&
				_showMushroomRewardCounter <  1.0f )
			{
				if( _animationMushrooms[ 0 ] != null )
				{
					_animationMushrooms[ 0 ].Play( "MushroomShowReward" );
				}
				if( _particleSystemStars[ 0 ] != null )
				{
					_particleSystemStars[ 0 ].gameObject.SetActive( true );
					_particleSystemStars[ 0 ].Play();
				}
			}

			if( showMushroomRewardCounter >= 0.7f &&
				_showMushroomRewardCounter <  0.7f )
			{
				if( _animationMushrooms[ 1 ] != null )
				{
					_animationMushrooms[ 1 ].Play( "MushroomShowReward" );
				}
				if( _particleSystemStars[ 1 ] != null )
				{
					_particleSystemStars[ 1 ].gameObject.SetActive( true );
					_particleSystemStars[ 1 ].Play();
				}
			}

			if( showMushroomRewardCounter >= 0.4f &&
				_showMushroomRewardCounter <  0.4f )
			{
				if( _animationMushrooms[ 2 ] != null )
				{
					_animationMushrooms[ 2 ].Play( "MushroomShowReward" );
				}
				if( _particleSystemStars[ 2 ] != null )
				{
					_particleSystemStars[ 2 ].gameObject.SetActive( true );
					_particleSystemStars[ 2 ].Play();
				}
			}

			// About two seconds after the reveal starts, claiming unlocks once. The middle
			// mushroom is preselected if none is selected, which is the usual case because
			// OnBtnSelect is refused until now.
			if( _showMushroomRewardCounter < -1.0f &&
				_canClaim == false )
			{
				_canClaim = true;
				if( _selectedIndex == -1 )
					SelectMushroom( 1 );
			}
		}
	}

	/// <summary>
	/// With exactly four claims recorded the claim becomes free: the free button replaces the ad
	/// button, and grants record the FREE currency type and the NO_AD reason.
	/// </summary>
	private void InitialiseButtons()
	{
		bool hasEnoughClaims = true;

		if( NaturesGiftManager._pInstance != null )
		{
			if( NaturesGiftManager._pInstance._pNumClaims == 4 )
			{
				hasEnoughClaims = false;

				_currencyType = eEventCurrencyType.FREE;
				_reasonNomCreate = eEventReasonNomCreate.NO_AD;
			}
		}

		if( _gameObjectButtonClaim != null )
			_gameObjectButtonClaim.SetActive( hasEnoughClaims );
		if( _gameObjectButtonClaimFree != null )
			_gameObjectButtonClaimFree.SetActive( !hasEnoughClaims );
	}

	/// <summary>
	/// Claim shows once a mushroom is selected and until it is claimed; Collect shows once claimed.
	/// Both hide while the screen is locked or _buttonWait is running.
	/// </summary>
	private void UpdateButtons()
	{
		bool claimActive           = _selectedIndex != -1 && _claimed == false;
		bool claimIsInteractable   = _hasInternet || _giveRewardWithoutWatchingAd;
		bool collectActive         = _claimed;

		_buttonWait = Mathf.Max( _buttonWait - Time.deltaTime, 0.0f );

		if( _screenIsInteractable == false || _buttonWait > 0.0f )
		{
			claimActive = false;
			collectActive = false;
		}

		if( _buttonClaim != null &&
			_buttonCollect != null )
		{
			_buttonClaim.interactable = claimIsInteractable;
			_buttonClaim.gameObject.SetActive( claimActive );
			_buttonCollect.interactable = collectActive;
			_buttonCollect.gameObject.SetActive( collectActive );

			// Only the visible button takes raycasts; when neither is visible, the previous
			// raycast settings stay.
			if( claimActive == true )
			{
				_buttonClaim.GetComponent< Image >().raycastTarget = claimActive;
				_buttonCollect.GetComponent< Image >().raycastTarget = !claimActive;
			}
			if( collectActive == true )
			{
				_buttonClaim.GetComponent< Image >().raycastTarget = !collectActive;
				_buttonCollect.GetComponent< Image >().raycastTarget = collectActive;
			}
		}
	}

	private void UpdateGlow()
	{
		if( _transformPinkGlow != null )
		{
			// The scale pulses between 0.9 and 1.1 over a period of about 6.28 seconds.
			float glowScale = 1.0f + Mathf.Sin( Time.time ) * 0.1f;
			_transformPinkGlow.localScale = new Vector3( glowScale, glowScale, glowScale );
		}
	}

	/// <summary>
	/// When the half-second timer set by a claim expires, plays the zoom clip for the selected
	/// mushroom. The clip number is one-based, so index 2 plays MushroomsZoom3.
	/// </summary>
	private void UpdateClaimedAnim()
	{
		if( _claimAnim )
		{
			_claimAnimTimer = Mathf.Max( _claimAnimTimer - Time.deltaTime, 0.0f );

			if( _claimAnimTimer == 0.0f )
			{
				_claimAnim = false;

				if( _selectedIndex != -1 )
				{
					int zoomIndex = ( _selectedIndex + 1 );

					if( _animationTransMushrooms != null )
					{
						_animationTransMushrooms.Play("MushroomsZoom" + zoomIndex.ToString());
					}
				}
			}
		}
	}

	/// <summary>
	/// Fills the three amount texts from the manager. The localised earnings label is shown only
	/// under rewards of a timewarp type and is cleared for all others.
	/// </summary>
	private void UpdateRewardTextValues()
	{
		if( NaturesGiftManager._pInstance == null )
		{
			return;
		}

		if( _textCommon1Amount != null )
		{
			_textCommon1Amount.text = NaturesGiftManager._pInstance.GetRewardCountString( NaturesGiftManager._pInstance._pRewardCommon1, NaturesGiftManager._pInstance._pRewardCommon1Count );
		}

		if( _textCommon2Amount != null )
		{
			_textCommon2Amount.text = NaturesGiftManager._pInstance.GetRewardCountString( NaturesGiftManager._pInstance._pRewardCommon2, NaturesGiftManager._pInstance._pRewardCommon2Count );
		}

		if( _textRareAmount != null )
		{
			_textRareAmount.text = NaturesGiftManager._pInstance.GetRewardCountString( NaturesGiftManager._pInstance._pRewardRare, NaturesGiftManager._pInstance._pRewardRareCount );
		}

		string earningsString = LocalisationFacade.Instance.GetString( "LEVEL_BUNDLE_EARNINGS" );

		if( _earningsCommon1 != null )
		{
			TextMeshProUGUI tmpro = _earningsCommon1.GetComponent< TextMeshProUGUI >();
			if( tmpro != null )
			{
				if( NaturesGiftManager._pInstance._pRewardCommon1 == NaturesGiftManager.eRewardType.TIMEWARP_LARGE ||
					NaturesGiftManager._pInstance._pRewardCommon1 == NaturesGiftManager.eRewardType.TIMEWARP_SMALL )
				{
					tmpro.SetText( earningsString );
				}
				else
				{
					tmpro.SetText( "" );
				}
			}
		}

		if( _earningsCommon2 != null )
		{
			TextMeshProUGUI tmpro = _earningsCommon2.GetComponent< TextMeshProUGUI >();
			if( tmpro != null )
			{
				if( NaturesGiftManager._pInstance._pRewardCommon2 == NaturesGiftManager.eRewardType.TIMEWARP_LARGE ||
					NaturesGiftManager._pInstance._pRewardCommon2 == NaturesGiftManager.eRewardType.TIMEWARP_SMALL )
				{
					tmpro.SetText( earningsString );
				}
				else
				{
					tmpro.SetText( "" );
				}
			}
		}

		if( _earningsRare != null )
		{
			TextMeshProUGUI tmpro = _earningsRare.GetComponent< TextMeshProUGUI >();
			if( tmpro != null )
			{
				if( NaturesGiftManager._pInstance._pRewardRare == NaturesGiftManager.eRewardType.TIMEWARP_LARGE ||
					NaturesGiftManager._pInstance._pRewardRare == NaturesGiftManager.eRewardType.TIMEWARP_SMALL )
				{
					tmpro.SetText( earningsString );
				}
				else
				{
					tmpro.SetText( "" );
				}
			}
		}
	}

	/// <summary>
	/// Ignored while hidden, during the tutorial wait, without the close permission, or while an ad
	/// locks the screen. Otherwise it ends the tutorial overlay without completing it and starts
	/// the fade-out.
	/// </summary>
	public void OnBtnClose()
	{
		if( _showScreen == false )
		{
			return;
		}

		if( _isWaitingForFtue )
		{
			return;
		}

		if( GameFeaturePermissions.CheckPermission( eFeature.NATURE_GIFT_CLOSE ) == false )
		{
			return;
		}

		if( _screenIsInteractable == false )
		{
			return;
		}

		AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "close" );

		DisableFTUE( false );

		_showScreen = false;
	
		if( SoundFacade._pExists )
		{
			SoundFacade._pInstance.PlayOneShotSFX( "GuiBack" );
		}

		// The returned value becomes the delay Update waits before fading out.
		_fadeDelay = PlayButtonAnimation( _animationButtonClose );
	}

	/// <summary>
	/// Selecting is allowed only after the reveal unlocks claiming and before a claim or collect.
	/// The event fires even when the same mushroom is chosen again.
	/// </summary>
	public void OnBtnSelect( int index )
	{
		if( _canClaim == true &&
			_claimed == false &&
			_collected == false &&
			_screenIsInteractable == true )
		{
			SelectMushroom( index );

			if( _OnMushroomSelected != null )
			{
				_OnMushroomSelected();
			}
		}
	}

	/// <summary>
	/// Choosing the current index again does nothing; a new index restarts the select clip from its
	/// start and plays a sound. The index must be within _animationMushrooms.
	/// </summary>
	public void SelectMushroom( int index )
	{
		if( index != _selectedIndex )
		{
			_selectedIndex = index;

			if( _animationMushrooms[ index ] != null )
			{
				_animationMushrooms[ index ].Stop( "MushroomSelect" );
				_animationMushrooms[ index ].Rewind( "MushroomSelect" );
				_animationMushrooms[ index ].Play( "MushroomSelect" );
			}

			if( SoundFacade._pExists )
			{
				SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
			}
		}
	}

	/// <summary>
	/// Free claims (four claims recorded, or the tutorial path) are marked claimed at once and set
	/// up both the animation and the reward. Otherwise the reward is fixed first, then a rewarded
	/// video is requested.
	/// </summary>
	public void OnBtnClaim()
	{
		if( _screenIsInteractable == false )
		{
			return;
		}

		if( GameFeaturePermissions.CheckPermission( eFeature.NATURE_GIFT_CLOSE ) == false )
		{
			return;
		}

		// Only indices 0 to 2 map to a reward in InitialiseSelectedReward_SetReward.
		if( _selectedIndex < 0 ||
			_selectedIndex > 2 )
		{
			return;
		}

		if( _claimed == false )
		{
			_collected = false;

			if( SoundFacade._pExists )
			{
				SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
			}

			// Runs before either path, so any claim completes the video-ad tutorial when its
			// overlay is showing.
			DisableFTUE( true );

			if( NaturesGiftManager._pInstance != null )
			{
				if( NaturesGiftManager._pInstance._pNumClaims == 4 ||
					_giveRewardWithoutWatchingAd == true )
				{
					_claimed = true;

					if( _gameObjectButtonClose != null )
						_gameObjectButtonClose.SetActive( false );

					InitialiseSelectedReward();

					return;
				}
			}
		
			if( _claimed == false )
			{
				InitialiseSelectedReward_SetReward();

				AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "watch_ad", _rewardType.ToString() );

				if( AdFacade._pInstance != null )
				{
					// When no video is ready, or the forced no-ad procedure is set, the no-advert
					// popup opens and the screen stays unlocked and unclaimed.
					if( AdFacade._pInstance._pRewardVideoReady == false || GameData._pInstance._forceNoAdFoundProcedure == true )
					{
						_hasRVNotReady = true;

						if( Screen_NoAdvert._pInstance != null &&
							Screen_NoAdvert._pInstance._pIsShowing == false )
						{
							Facades< ScreenFacade >.Instance.ShowPopupOverlay( Screen_NoAdvert._pInstance );
						}

						return;
					}
				}

				// Locks the buttons until OnRewardVideoContinue unlocks them.
				_screenIsInteractable = false;
				ProjectAdFacade._pInstance.ShowRewardVideo( OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION );
			}
		}
	}

	/// <summary>
	/// A watched video claims the reward picked before it, as a free claim does; a video closed
	/// early only unlocks the screen, so the player can retry or close.
	/// </summary>
	private void OnRewardVideoContinue( bool rewarded )
	{
		_screenIsInteractable = true;

		if( rewarded )
		{
			_claimed = true;

			if( _gameObjectButtonClose != null )
				_gameObjectButtonClose.SetActive( false );

			InitialiseSelectedReward_PlayAnim();
		}
	}

	/// <summary>
	/// Runs once per showing. It grants the reward fixed at claim time, hides its image, starts the
	/// manager's next claim and fades out after the collect animation. _rewardTransform must
	/// already be set by a claim.
	/// </summary>
	public void OnBtnCollect()
	{
		if( GameFeaturePermissions.CheckPermission( eFeature.NATURE_GIFT_CLOSE ) == false )
		{
			return;
		}

		if( _collected == false )
		{
			_collected = true;
			_showScreen = false;

			GiveSelectedReward();

			_rewardTransform.gameObject.SetActive( false );

			// Tells the manager whether this claim skipped the ad.
			NaturesGiftManager._pInstance?.InitiateNextClaim( _giveRewardWithoutWatchingAd );

			if( SoundFacade._pExists )
			{
				SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
			}

			_fadeDelay = PlayButtonAnimation( _animationButtonCollect );
		}
	}

	private void OnNoAdClaimedPressed()
	{
		if( Screen_NoAdvert._pInstance != null &&
			Screen_NoAdvert._pInstance._pIsShowing )
		{
			Screen_NoAdvert._pInstance.EndFlow();
		}

		InitialiseSelectedReward_PlayAnim();

		if( SoundFacade._pExists )
		{
			SoundFacade._pInstance.PlayOneShotSFX( "GuiSelect" );
		}
	}

	/// <summary>
	/// Back is left unhandled during the tutorial wait and is consumed without effect at the
	/// tutorial stage. After a claim it collects; otherwise it acts like the close button.
	/// </summary>
	protected override void OnDeviceBackButtonPressed( ref bool isHandled )
	{
		if( _isWaitingForFtue )
		{
			return;
		}

		if( isHandled )
		{
			return;
		}

		isHandled = true;

		if( ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.NATURES_GIFT )
		{
			return;
		}

		if( _claimed && _collected == false )
		{
			OnBtnCollect();
			return;
		}

		OnBtnClose();
	}

	/// <summary>
	/// Free-claim order: animation first, then the reward fields. The ad path sets the reward
	/// before the video and animates only after a watched one.
	/// </summary>
	private void InitialiseSelectedReward()
	{
		InitialiseSelectedReward_PlayAnim();
		InitialiseSelectedReward_SetReward();
	}

	/// <summary>
	/// Hides the selector, holds both buttons for 2 seconds, and schedules the zoom 0.5 seconds
	/// later through UpdateClaimedAnim; the selected mushroom's stars play at full scale.
	/// </summary>
	private void InitialiseSelectedReward_PlayAnim()
	{
		_hideSelector = true;
		_buttonWait = 2.0f;
		_claimAnim = true;
		_claimAnimTimer = 0.5f;

		int index = _selectedIndex;

		if( _particleSystemStars[ index ] != null )
		{
			_particleSystemStars[ index ].gameObject.SetActive( true );
			_particleSystemStars[ index ].transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );
			_particleSystemStars[ index ].Play();
		}
	}

	/// <summary>
	/// Maps mushroom 0 to the first common, 1 to the rare and 2 to the second common; any other
	/// index leaves the previous values in place.
	/// </summary>
	private void InitialiseSelectedReward_SetReward()
	{
		if( _selectedIndex == 0 )
		{
			_rewardTransform = _imageCommon1.transform;
			_rewardType		= NaturesGiftManager._pInstance._pRewardCommon1;
			_rewardAmount	= NaturesGiftManager._pInstance._pRewardCommon1Count;
		}
		else if( _selectedIndex == 1 )
		{
			_rewardTransform = _imageRare.transform;
			_rewardType		= NaturesGiftManager._pInstance._pRewardRare;
			_rewardAmount	= NaturesGiftManager._pInstance._pRewardRareCount;
		}
		else if( _selectedIndex == 2 )
		{
			_rewardTransform = _imageCommon2.transform;
			_rewardType		= NaturesGiftManager._pInstance._pRewardCommon2;
			_rewardAmount	= NaturesGiftManager._pInstance._pRewardCommon2Count;
		}
	}

	/// <summary>
	/// Grants the reward and spawns flying icons from the reward image's screen position. The grant
	/// happens only when the room screen, camera and transform all exist, while _OnRewardGiven
	/// fires in every case.
	/// </summary>
	private void GiveSelectedReward()
	{
		if( ScreenInRoom._pInstance != null && _uiCamera != null && _rewardTransform != null )
		{
			Vector2 rewardPosition = RectTransformUtility.WorldToScreenPoint( _uiCamera, _rewardTransform.position );
			ScreenInRoom.eUIRewardType		type  = ScreenInRoom.eUIRewardType.COINS;
			ScreenInRoom.eUIRewardMovement	style = ScreenInRoom.eUIRewardMovement.EXPLODE;
			int								numRewards = 0;
			float							fxScale = 1.0f;

			switch( _rewardType )
			{
				case NaturesGiftManager.eRewardType.COINS_LARGE:
				{
					ControllerCurrency.CoinsAdd( _rewardAmount, eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );
					
					numRewards = 20;
					type = ScreenInRoom.eUIRewardType.COINS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.COINS_SMALL:
				{
					ControllerCurrency.CoinsAdd( _rewardAmount, eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );

					numRewards = 8;
					type = ScreenInRoom.eUIRewardType.COINS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.DUST_LARGE:
				{
					ControllerCurrency.DustsAdd( (ulong)_rewardAmount, eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );

					numRewards = 20;
					type = ScreenInRoom.eUIRewardType.DUSTS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.DUST_SMALL:
				{
					ControllerCurrency.DustsAdd( (ulong)_rewardAmount, eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );

					numRewards = 8;
					type = ScreenInRoom.eUIRewardType.DUSTS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.TIMEWARP_LARGE:
				{
					// Timewarp amounts are minutes, converted to gold by the earnings controller
					// before being added as coins.
					ControllerCurrency.CoinsAdd( ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes( _rewardAmount, true ), eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );

					numRewards = 24;
					type = ScreenInRoom.eUIRewardType.COINS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.TIMEWARP_SMALL:
				{
					ControllerCurrency.CoinsAdd( ControllerEarningsPerSecond._pInstance.GetGoldFromTotalMinutes( _rewardAmount, true ), eEventReasonCurrencySoftGain.NATURES_GIFT, _currencyType );

					numRewards = 12;
					type = ScreenInRoom.eUIRewardType.COINS;
					style = ScreenInRoom.eUIRewardMovement.EXPLODE;
					break;
				}
				case NaturesGiftManager.eRewardType.SPEED_SMALL:
				case NaturesGiftManager.eRewardType.SPEED_LARGE:
				{
					// Speed amounts are minutes, so 5 becomes 300 seconds. numRewards stays 0, so
					// no icons fly and only the effect plays, at scale 1.8.
					SpeedBoostController.AddToDuration( (float)_rewardAmount * 60.0f, eEventReasonNomCreate.ADS, _currencyType );

					if( ScreenRewardBanner._pInstance != null &&
						ScreenRewardBanner._pInstance._pIsShowing == false )
					{
						Facades< ScreenFacade >.Instance.ShowPopupOverlay( ScreenRewardBanner._pInstance );
					}

					fxScale = 1.8f;
					break;
				}
				case NaturesGiftManager.eRewardType.REGULAR_GIFT_SMALL:
				case NaturesGiftManager.eRewardType.REGULAR_GIFT_LARGE:
				{
					if( MergeManager._pInstance != null )
					{
						MergeManager._pInstance.GiveCrates( (int)_rewardAmount, MergeSlot.eGiftType.FREE,
							_reasonNomCreate, eEventPlacementNewNom.NATURES_GIFT );
					}

					// One flying gift icon for each crate granted.
					numRewards = (int)_rewardAmount;
					type = ScreenInRoom.eUIRewardType.REGULARGIFT;
					style = ScreenInRoom.eUIRewardMovement.GIFT;
					break;
				}
				case NaturesGiftManager.eRewardType.GOLDEN_GIFT_SMALL:
				case NaturesGiftManager.eRewardType.GOLDEN_GIFT_LARGE:
				{
					if( MergeManager._pInstance != null )
					{
						MergeManager._pInstance.GiveCrates( (int)_rewardAmount, MergeSlot.eGiftType.PREMIUM,
							_reasonNomCreate, eEventPlacementNewNom.NATURES_GIFT );
					}

					numRewards = (int)_rewardAmount;
					type = ScreenInRoom.eUIRewardType.GOLDGIFT;
					style = ScreenInRoom.eUIRewardMovement.GIFT;
					break;
				}
				case NaturesGiftManager.eRewardType.MYSTERY_BOX:
				{
					if( MergeManager._pInstance != null )
					{
						MergeManager._pInstance.GiveCrates( (int)_rewardAmount, MergeSlot.eGiftType.MEGA,
							_reasonNomCreate, eEventPlacementNewNom.NATURES_GIFT );
					}

					numRewards = (int)_rewardAmount;
					type = ScreenInRoom.eUIRewardType.TIMEDGIFT;
					style = ScreenInRoom.eUIRewardMovement.GIFT;
					break;
				}
			}

			for( int i = 0; i < numRewards; ++i )
			{
				ScreenInRoom._pInstance.CreateUIReward( rewardPosition, type, style );
			}

			// The effect plays once, even when there are no icons.
			ScreenInRoom._pInstance.CreateUIRewardFX( rewardPosition, type, fxScale );
		}

		if( _OnRewardGiven != null )
		{
			_OnRewardGiven();
		}
	}
}
