/*
 * Offers the player a higher-level nommie in place of the one being bought from the shop, paid for
 * with a reward video, a gem cost, or for free during a Ftue step. OnShowScreen fills two cards
 * from GameData: the bought level from _pCurrentNommieLevel, and an upgrade level three below the
 * highest monster index seen. It also resets the intro and uses Invoke to schedule timed unlocks.
 * Update drives the fades, ray spin, button availability and the curve-driven intro, and ends the
 * flow once the container has faded out. Every choice ends in DoUpgrade, which grants a nommie
 * through MergeManager and charges coins, then either switches to the collect state or starts the
 * fade-out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix.Ads;
using Object = UnityEngine.Object;

public class Screen_FreeUpgrade : ScreenBaseProject {
    private const string ANALYTICS_AD_PLACEMENT = "free_nommie_upgrade";
    private const string ANALYTICS_AD_LOCATION = "shop";
    private const string LOCALISATION_NODE_FREE = "FREE_UPGRADE_TEXT";
    private const string LOCALISATION_NODE_UPGRADED = "UPGRADED_TEXT";
	
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one exposed.
	/// </summary>
	private static Screen_FreeUpgrade _instance;

	public static Screen_FreeUpgrade _pInstance
	{
		get
		{
			return _instance;
		}
	}
	
    /// <summary>
    /// Duration in seconds of the intro curves; UpdateAnimations divides the elapsed time by it to
    /// get the curve input.
    /// </summary>
    [SerializeField]
    float
        _screenAnimLength = 1.0f;

    [SerializeField]
    GameObject
        _adFreeObj;

    [SerializeField]
    GameObject
        _adWatchObj;

    [SerializeField]
    CanvasGroup
        _containerCanvasGroup;

    [SerializeField]
    TMP_Text
        _gemButtonText;

    [SerializeField]
    Image
        _smallNommieImage;
    [SerializeField]
    Image
        _smallNommieLevel;

    [SerializeField]
    TMP_Text
        _smallNommieLevelText;

    [SerializeField]
    Image
        _largeNommieImage;

    [SerializeField]
    Image
        _largeNommieLevel;

    [SerializeField]
    TMP_Text
        _largeNommieLevelText;

    [SerializeField]
    RectTransform
        _rays1Rect;

    [SerializeField]
    RectTransform
        _rays2Rect;
	
    [SerializeField]
    RectTransform
        _bannerTrans;

    [SerializeField]
    Image
        _bannerImage;

    [SerializeField]
    RectTransform
        _bannerTextTrans;

    [SerializeField]
    TMP_Text
        _bannerTextText;

    [SerializeField]
    RectTransform
        _nommieTrans;

    [SerializeField]
    RectTransform
        _nommieSmallTrans;

    [SerializeField]
    AnimationCurve
        _bannerScaleAnim;
    [SerializeField]
    AnimationCurve
        _bannerAlphaAnim;
    [SerializeField]
    AnimationCurve
        _bannerTextScaleAnim;
    [SerializeField]
    AnimationCurve
        _bannerTextAlphaAnim;
    [SerializeField]
    AnimationCurve
        _rewardScaleAnim;
    [SerializeField]
    AnimationCurve
        _rewardAlphaAnim;
    
    [SerializeField]
    AnimationCurve
        _rewardScaleSmallAnim;
    [SerializeField]
    AnimationCurve
        _rewardAlphaSmallAnim;

    [SerializeField]
    Animation
        _btnGemsAnim;

    [SerializeField]
    Animation
        _btnVideoAnim;

    [SerializeField]
    Animation
        _btnCollectAnim;

    [SerializeField]
    Button
        _watchVideoButton;

    [SerializeField]
    CanvasGroup
        _videoButtonCanvas;

    [SerializeField]
    CanvasGroup
        _btnGemsCanvasGroup;

    [SerializeField]
    TMP_Text
        _closeText;

    [SerializeField]
    RectTransform _bannerRect = default;

    [SerializeField]
    RectTransform _nommiesRect = default;

    [SerializeField]
    GameObject _gameObjectVideoButton = default;

    [SerializeField]
    GameObject _gameObjectGemsButton = default;

    [SerializeField]
    GameObject _gameObjectCollectButton = default;

    [SerializeField]
    GameObject _gameObjectCloseText = default;

    [SerializeField]
    Animation _animation = default;

    [SerializeField]
    TMP_Text _smallGoldPerSecondText = default;

    [SerializeField]
    TMP_Text _largeGoldPerSecondText = default;

    [SerializeField]
    TMP_Text _smallNameText = default;

    [SerializeField]
    TMP_Text _largeNameText = default;

    [SerializeField]
    GameObject _smallNommieTrans = default;

    [SerializeField]
    RectTransform _glow = default;

    [SerializeField]
    RectTransform _rays = default;
    #region member variables
    /// <summary>
    /// True while the container should fade in; set false by a close or by collect, which makes
    /// Update fade out and then end the flow.
    /// </summary>
    private bool
        _showScreen;

    /// <summary>
    /// _screenAnimTime starts each showing at -0.2 and is clamped up to 0 on the first frame, so
    /// only that first frame's curve input is negative. _rotateSpeed is in degrees per second.
    /// </summary>
    private float
        _screenAnimTime,
        _rotateSpeed = 50.0f,
        _enableCloseDelayTime = 2.0f;

    /// <summary>
    /// _screenIsInteractable gates the video, gems and close buttons. _hasRVNotReady hides the
    /// video button until the next showing once an ad was found unavailable.
    /// </summary>
    private bool
        _screenIsInteractable,
        _giveRewardWithoutWatchingAd,
        _delayScreenInteraction,
        _canCloseScreen,
        _hasInternet,
        _showingCollect,
        _isWaitingForFtue,

        _hasRVNotReady;

    private int
        _currentNommieLevel,
        _upgradeNommieLevel;

    private ShopSlot.eShopSlotState
        _purchaseType;
    #endregion
    #region properties

    /// <summary>
    /// Must be assigned before the screen is shown: OnShowScreen reads it for the small card, and
    /// DoUpgrade always charges the purchase cost of this level.
    /// </summary>
    public int _pCurrentNommieLevel
	{
		set { _currentNommieLevel = value; }
	}

    public ShopSlot.eShopSlotState _pPurchaseType
    {
        set { _purchaseType = value; }
    }
    #endregion

    #region unity methods

    protected override void Awake()
    {
        base.Awake();
        // Screen is registered here so other code can reach it through _pInstance before it is
        // first shown.
        _instance = this;
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        // Puts the glow, large image and rays back at fixed start positions on each showing, so
        // every showing starts from the same layout.
        if (_glow != null)
        {
            _glow.anchoredPosition = new Vector2(0.0f, -143.0f + -50.0f);
        }

        if (_largeNommieImage != null)
        {
            _largeNommieImage.rectTransform.anchoredPosition = new Vector2(0.0f, -56.0f + -50.0f);
        }

        if (_rays != null)
        {
            _rays.anchoredPosition = new Vector2(0.0f, -45.0f + -50.0f);
        }

        if (_bannerTextText != null)
            _bannerTextText.text = LocalisationFacade.Instance?.GetString(LOCALISATION_NODE_FREE);

		// Rewinds the press animations and resets their scale so a button pressed on the last
		// showing does not start half-animated.
		if (_btnGemsAnim != null && _btnVideoAnim != null)
		{
			_btnGemsAnim.Rewind();
			_btnGemsAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
			_btnVideoAnim.Rewind();
			_btnVideoAnim.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
		}
        _showScreen = true;
        _showingCollect = false;
        _hasRVNotReady = false;

        // If any of the six card references is missing, the rest of the setup is skipped: the
        // buttons, interaction timers, card contents and analytics are left as they were.
        if (_smallNommieLevelText == null)
        {
            return;
        }

        if (_smallNommieImage == null)
        {
            return;
        }

        if (_smallNommieLevel == null)
        {
            return;
        }

        if (_largeNommieLevelText == null)
        {
            return;
        }

        if (_largeNommieImage == null)
        {
            return;
        }

        if (_largeNommieLevel == null)
        {
            return;
        }

        if (_smallNommieTrans != null)
        {
            _smallNommieTrans.SetActive(true);
        }

        // Locks closing and interaction until the Invoke calls at the end re-enable them; the
        // container starts transparent and Update fades it in.
        _canCloseScreen = false;
        _screenAnimTime = -0.2f;
        _screenIsInteractable = false;
        _delayScreenInteraction = true;

        if (_containerCanvasGroup != null)
        {
            _containerCanvasGroup.alpha = 0;
        }

        if (_closeText != null)
        {
            Color color = _closeText.color;
            color.a = 0;
            _closeText.color = color;
        }

        if (_gameObjectCloseText != null)
        {
            _gameObjectCloseText.SetActive(true);
        }

        if (_gameObjectVideoButton != null)
        {
            _gameObjectVideoButton.SetActive(true);
        }

        if (_gameObjectGemsButton != null)
        {
            _gameObjectGemsButton.SetActive(true);
        }

        // The collect button appears only after an upgrade; until then the close, video and gems
        // buttons are shown.
        if (_gameObjectCollectButton != null)
        {
            _gameObjectCollectButton.SetActive(false);
        }

        if( GameData._pInstance!=null )
        {
            int
                nextLevel;

            nextLevel = ControllerLevel._pHighestMonsterIndexSeen;

            // The offer is three levels below the highest monster index seen; for example a
            // highest index of 10 offers index 7.
            _upgradeNommieLevel = nextLevel - 3;

            int
                slotLevel,
                upgradeLevel;

            // Indices are zero-based but shown one-based, so index 7 is displayed as "8".
            slotLevel = _currentNommieLevel + 1;
            upgradeLevel = _upgradeNommieLevel + 1;

            _smallNommieLevelText.text = slotLevel.ToString();
            _smallNommieLevelText.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(_currentNommieLevel);
            _smallNommieImage.sprite = GameData._pInstance.GetMonsterIconSprite(_currentNommieLevel);
            _smallNommieLevel.color = GameData._pInstance.GetMonsterColour(_currentNommieLevel);

            string
                goldPerSecondString;

            goldPerSecondString = GameDefines.GlobalDefines.DoubleToFormattedString(GameData._pInstance.GetMonsterGoldPerSecond(_currentNommieLevel), GameData._pInstance._pCurrencyColour);

            if (_smallGoldPerSecondText != null)
            {
                _smallGoldPerSecondText.text = goldPerSecondString + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
            }

            if (_smallNameText != null)
            {
                _smallNameText.text = GameData._pInstance.GetMonsterDisplayNameNode(_currentNommieLevel);
            }


            _largeNommieLevelText.text = upgradeLevel.ToString();
            _largeNommieLevelText.fontMaterial = GameData._pInstance.GetMonsterTextMaterial(_upgradeNommieLevel);
            // Gives the large level text an underlay colour from the upgrade level's background
            // colour; UpdateMeshPadding refreshes the text padding after the material change.
            _largeNommieLevelText.fontMaterial.SetColor(ShaderUtilities.ID_UnderlayColor, GameData._pInstance.GetMonsterColourBG(_upgradeNommieLevel));
            _largeNommieLevelText.UpdateMeshPadding();
            _largeNommieImage.sprite = GameData._pInstance.GetMonsterIconSprite(_upgradeNommieLevel);
            _largeNommieLevel.color = GameData._pInstance.GetMonsterColour(_upgradeNommieLevel);

            goldPerSecondString = GameDefines.GlobalDefines.DoubleToFormattedString(GameData._pInstance.GetMonsterGoldPerSecond(_upgradeNommieLevel), GameData._pInstance._pCurrencyColour);
            if (_largeGoldPerSecondText != null)
            {
                _largeGoldPerSecondText.text = goldPerSecondString + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC");
            }

            if (_largeNameText != null)
            {
                _largeNameText.text = GameData._pInstance.GetMonsterDisplayNameNode(_upgradeNommieLevel);
            }

            if( _gemButtonText!=null )
		    {
			    _gemButtonText.text = GameData._pInstance._pFreeUpgradeGemCost.ToString();
		    }
        }
		
		// Default state shows the watch-ad visuals; the Ftue branch below swaps to the free
		// visuals.
		if( _adFreeObj!=null && _adWatchObj!=null )
		{
			_adFreeObj.SetActive(false);
			_adWatchObj.SetActive(true);
		}

        // During the Ftue step the upgrade is free, the screen stays locked, and input is blocked
        // until ShowFtue runs 1.8 s later.
        if( FtueWatchAds._pInstance!=null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.UPGRADE_NOMMIE) )
        {
            _giveRewardWithoutWatchingAd = true;

            _screenIsInteractable = false;

		    if( _adFreeObj!=null && _adWatchObj!=null )
		    {
			    _adFreeObj.SetActive(true);
			    _adWatchObj.SetActive(false);
		    }

            _isWaitingForFtue = true;
            Invoke("ShowFtue", 1.8f);
        }

        // The free path is reported under its own tutorial placement so it is counted apart from
        // real ad views.
        if( _giveRewardWithoutWatchingAd )
		{
            AnalyticsManager.OnAdPopupShown("free_nommie_upgrade_tutorial", null);
        }
		else
		{
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, null);
        }

        // Close unlocks at 0.9 s and the other buttons at 1.8 s; OnClosePressed also needs the
        // screen to be interactive, so closing in practice waits for 1.8 s too.
        if( _delayScreenInteraction==true )
        {
            Invoke("EnableScreen", 1.8f);
        }
		
        Invoke("EnableCloseScreen", 0.9f );
	}

    /// <summary>
    /// Leaves alone a back press already handled elsewhere; otherwise it acts as the close button
    /// and marks the press handled even when OnClosePressed refused it.
    /// </summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if ( isHandled==true )
        {
            return;	
        }

        OnClosePressed();
        isHandled = true;
    }

    private void EnableScreen()
    {
        _screenIsInteractable = true;
        _delayScreenInteraction = false;
    }

    private void EnableCloseScreen()
    {
        _canCloseScreen = true;
    }

    /// <summary>
    /// Shows the darkening overlay with the watch-video button left uncovered and the hand pointing
    /// at it, then unlocks input. Without the overlay instance it only unlocks input.
    /// </summary>
    private void ShowFtue()
    {
        if ( ScreenLayer_Darken._pInstance!=null )
        {
            ScreenFacade.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);

            ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
        }

        _screenIsInteractable = true;
        _isWaitingForFtue = false;
    }

    protected override void Update()
    {
        base.Update();

        if( InternetReachabilityVerifier.Instance!=null )
        {
            // With no reachability verifier the last value stays, and it starts false, so the
            // video button stays hidden.
            _hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
        }

        // Applies only while the watch-ad visuals are active, so in the free Ftue state the video
        // button stays usable even without internet.
        if( _adWatchObj!=null && _adWatchObj.activeSelf==true && _videoButtonCanvas!=null && _watchVideoButton!=null )
        {
            _videoButtonCanvas.alpha = _hasInternet==true && _hasRVNotReady==false ? 1.0f : 0.0f;
            _watchVideoButton.interactable = _hasInternet==true && _hasRVNotReady==false ? true : false;
        }

        if (_rays1Rect != null)
        {
            _rays1Rect.Rotate(0, 0, _rotateSpeed * Time.deltaTime);
        }

        if (_rays2Rect != null)
        {
            // The second ray layer spins the other way at half speed: 50 and -25 degrees per
            // second.
            _rays2Rect.Rotate(0, 0, -_rotateSpeed*0.5f * Time.deltaTime);
        }

		if( _containerCanvasGroup!=null)
		{
			if( _showScreen )
			{
				// At 4 per second a full fade takes 0.25 s.
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
			}
			else
			{
				_containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);
             
                // EndFlow is called when the fade-out reaches about zero, whether it started from
                // a close or from collect.
                if ( MathProject.Approximately( _containerCanvasGroup.alpha, 0.0f ) )
				{
					EndFlow();
				}
			}
		}

        if( _btnGemsCanvasGroup!=null && GameData._pInstance!=null )
        {
            // Only dims the gems button when gems are short; it stays pressable and BtnOnGems
            // handles the shortfall.
            _btnGemsCanvasGroup.alpha = ControllerCurrency._pGems >= GameData._pInstance._pFreeUpgradeGemCost ? 1.0f : 0.5f;
        }


        if ( _canCloseScreen==true && _closeText!=null )
        {
            Color
                newColor = _closeText.color;

            // The close text fades in over 0.5 s once closing has been unlocked.
            newColor.a = Mathf.MoveTowards( newColor.a, 1.0f, 2.0f * Time.deltaTime );
            _closeText.color = newColor;
        }

        UpdateAnimations();
    }

    #endregion
    #region private
    private void UpdateAnimations()
	{
		float
			anim_perc;

		// The curve input is taken before advancing time, so it lags one frame. With length 1 and
		// a 0.25 s frame, the input on the second frame is 0, and the third frame's input is 0.25.
		anim_perc = _screenAnimTime / _screenAnimLength;
		_screenAnimTime = Mathf.Clamp( _screenAnimTime + Time.deltaTime, 0.0f, _screenAnimLength );
		
		if( _bannerTrans!=null )
		{
			float
				bannerScale;
			
			bannerScale = _bannerScaleAnim.Evaluate(anim_perc);
			_bannerTrans.localScale = new Vector3 ( bannerScale, bannerScale, bannerScale );
        }

        if (_bannerImage != null)
        {
            float
                alpha;

            alpha = _bannerAlphaAnim.Evaluate(anim_perc);

            Color
                col = _bannerImage.color;

            col.a = alpha;
            _bannerImage.color = col;
        }

        if (_bannerTextTrans != null)
        {
            float
                bannerScale;

            bannerScale = _bannerTextScaleAnim.Evaluate(anim_perc);
            _bannerTextTrans.localScale = new Vector3(bannerScale, bannerScale, bannerScale);
        }

        if (_bannerTextText != null)
        {
            float
                alpha;

            alpha = _bannerTextAlphaAnim.Evaluate(anim_perc);


            Color
                col;

            col = _bannerTextText.color;
            col.a = alpha;
            _bannerTextText.color = col;
        }

        float rewardScale;
        rewardScale = _rewardScaleAnim.Evaluate(anim_perc);

        float rewardAlpha;
        rewardAlpha = _rewardAlphaAnim.Evaluate(anim_perc);

        float rewardScaleSmall;
        rewardScaleSmall = _rewardScaleAnim.Evaluate(anim_perc);

        float rewardAlphaSmall;
        rewardAlphaSmall = _rewardAlphaAnim.Evaluate(anim_perc);



        if ( _nommieTrans!=null )
        {
            _nommieTrans.localScale = new Vector3(rewardScale, rewardScale, rewardScale);
		}

        if( _largeNommieImage!=null )
		{
			Color
                color = _largeNommieImage.color;

            color.a = rewardAlpha;
            _largeNommieImage.color = color;
        }

        if (_nommieSmallTrans != null )
        {
            _nommieSmallTrans.localScale = new Vector3(rewardScaleSmall, rewardScaleSmall, rewardScaleSmall);
        }

        if( _smallNommieImage!=null )
		{
			Color
                color = _smallNommieImage.color;

            color.a = rewardAlphaSmall;
            _smallNommieImage.color = color;
        }
	}
    #endregion
    #region buttons
    /// <summary>
    /// Grants the upgrade directly and closes the no-advert popup if it is showing; it is ignored
    /// while the Ftue is pending.
    /// </summary>
    private void OnNoAdClaimedPressed()
    {
        if ( _isWaitingForFtue==true )
        {
            return;
        }

        if ( Screen_NoAdvert._pInstance!=null && Screen_NoAdvert._pInstance._pIsShowing )
        {
            Screen_NoAdvert._pInstance.EndFlow();
        }

        DoUpgrade( _upgradeNommieLevel );
    }

    public void BtnOnVideo()
    {
        if ( _isWaitingForFtue==true )
        {
            return;
        }

        if( _screenIsInteractable==false )
        {
            return;
        }

        if( SoundFacade._pExists )
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        // When the Ftue overlay is up, tapping the button dismisses the hand and overlay, marks
        // the Ftue done, and restores the watch-ad visuals for later showings.
        if ( ScreenLayer_Darken._pInstance!=null && ScreenLayer_Darken._pInstance._pIsShowing==true )
        {
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE, null);
            ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);
            ScreenLayer_Darken._pInstance.EndFlow();

            FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.UPGRADE_NOMMIE);

		    if( _adFreeObj!=null && _adWatchObj!=null )
		    {
			    _adFreeObj.SetActive(false);
			    _adWatchObj.SetActive(true);
            }
        }

        if (_btnVideoAnim != null)
        {
            _btnVideoAnim.Play();
        }

        // The purchase path runs only if the DailyRewardManager singleton exists; otherwise the
        // tap just plays its sound and animation.
        if (MirevexMonoSingleton<DailyRewardManager>._pInstance!=null)
		{
            _screenIsInteractable = false;

            // The free Ftue reward is taken once; the flag is cleared so a later tap needs a real
            // video.
            if ( _giveRewardWithoutWatchingAd )
            {
                AnalyticsManager.OnAdPopupClicked("free_nommie_upgrade_tutorial", "watch_ad", null);
                _giveRewardWithoutWatchingAd = false;
                _screenIsInteractable = true;
                DoUpgrade(_upgradeNommieLevel);
            }
            else
			{
                AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad", null);

                // A missing video, or the forced no-ad flag, marks the ad as not ready, which
                // hides the button through Update, and opens the no-advert popup instead.
                if (AdFacade._pInstance != null && (AdFacade._pInstance._pRewardVideoReady == false || GameData._pInstance._forceNoAdFoundProcedure == true))
                {
                    _hasRVNotReady = true;
                    _screenIsInteractable = true;

                    if (Screen_NoAdvert._pInstance != null)
                    {
                        if (Screen_NoAdvert._pInstance._pIsShowing == false)
                        {
                            ScreenFacade.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);
                        }

                        if (SoundFacade._pExists)
                        {
                            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                        }
                    }
                }
                else
                {
                    // The upgrade waits for the video; one closed early unlocks the screen so the
                    // player can retry or close.
                    ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
                }
            }
		}
	}

    /// <summary>
    /// Re-enables input whatever the result, so a skipped video lets the player try again; the
    /// upgrade is granted only when rewarded is true.
    /// </summary>
    void OnRewardVideoContinue(bool rewarded)
    {
        _screenIsInteractable = true;

        if (rewarded)
        {
            DoUpgrade(_upgradeNommieLevel);
        }
    }

    public void BtnOnGems()
	{
        if ( _isWaitingForFtue==true )
        {
            return;
        }

        if ( _screenIsInteractable==false )
        {
            return;
        }

        if( GameData._pInstance==null )
        {
            return;
        }

        // When the player has too few gems the purchase is refused and logged; if the premium shop
        // is permitted it opens, snapped to element 1.
        if( ControllerCurrency._pGems < GameData._pInstance._pFreeUpgradeGemCost )
		{
			AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pFreeUpgradeGemCost, eEventReasonCurrencyHardSpend.UPGRADES);

            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");

            if ( GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM) && Screen_PremiumShop._pInstance!=null)
            {
                if (Screen_PremiumShop._OnSnapToElementIndex != null)
                {
                    Screen_PremiumShop._OnSnapToElementIndex(1);
                }

                ScreenFacade.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            }
            return;
		}

        if (_btnGemsAnim != null)
        {
            _btnGemsAnim.Play();
        }

        SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

        AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "hard_currency", null );

		// Gems are removed before the upgrade is granted.
		ControllerCurrency.GemsRemove( GameData._pInstance._pFreeUpgradeGemCost, eEventReasonCurrencyHardSpend.UPGRADES);
		DoUpgrade( _upgradeNommieLevel );
	}

    public void OnClosePressed()
    {
        if ( _isWaitingForFtue==true )
        {
            return;
        }

        if ( _screenIsInteractable==false )
        {
            return;
        }

        if ( _canCloseScreen==false )
        {
            return;
        }

        // Closing is blocked while the darkening overlay is up, so the Ftue has to be finished
        // through the video button.
        if ( ScreenLayer_Darken._pInstance._pIsShowing==true )
        {
            return;
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        AnalyticsManager.OnAdPopupClicked( ANALYTICS_AD_PLACEMENT, "close", null);

        // Declining still completes the purchase at the original level and charges for it, then
        // fades out without the collect step.
        DoUpgrade(_currentNommieLevel, false);
    }

    /// <summary>
    /// Grants the nommie at the given level but always charges the purchase cost of the current
    /// level; for example current 4 and upgrade 7 grants index 7 at the cost of index 4.
    /// </summary>
    void DoUpgrade(int level, bool switchToCollect = true)
    {
        MergeManager._pInstance.ShopRewardNom(level);

        ControllerCurrency.CoinsRemove(MergeManager._pInstance.GetPurchaseCost(_currentNommieLevel), eEventReasonCurrencySoftSpend.UPGRADES );

        if (switchToCollect)
        {
            SwitchToCollect();
        }
        else
        {
            _showScreen = false;
        }
    }

    /// <summary>
    /// Turns the offer into a result view: the small card and all offer buttons are hidden, the
    /// banner reads the upgraded text, and the "FreeUpgrade" clip plays.
    /// </summary>
    void SwitchToCollect()
    {
        _showingCollect = true;

        if (_smallNommieTrans != null)
        {
            _smallNommieTrans.SetActive(false);
        }

        if( _bannerTextText!=null )
            _bannerTextText.text = LocalisationFacade.Instance?.GetString(LOCALISATION_NODE_UPGRADED);
        
        if (_gameObjectCloseText != null)
        {
            _gameObjectCloseText.SetActive(false);
        }

        if (_gameObjectVideoButton != null)
        {
            _gameObjectVideoButton.SetActive(false);
        }

        if (_gameObjectGemsButton != null)
        {
            _gameObjectGemsButton.SetActive(false);
        }

        if (_gameObjectCollectButton != null)
        {
            _gameObjectCollectButton.SetActive(true);
        }

        if (_animation)
        {
            _animation.Play("FreeUpgrade");
        }
    }

    /// <summary>
    /// Starting the fade-out is all that is needed; Update ends the flow when the container reaches
    /// zero alpha.
    /// </summary>
    public void OnCollectPressed()
    {
        _showScreen = false;

        if (_btnCollectAnim != null)
        {
            _btnCollectAnim.Play();
        }
    }
    #endregion
}
