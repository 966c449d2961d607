using GameDefines;
using MovementEffects;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using PrinoLix.Ads;
using PrinoLix.Ads.AamManager;

public class Screen_Chest : ScreenBaseProject
{
    private const string                    ANALYTICS_AD_PLACEMENT              = "chest_bonus";
    private const string                    ANALYTICS_AD_LOCATION               = "main_screen";

    private const float                     SPEED_ROTATE                        = 50.0f;

    private static Screen_Chest             _instance;
    public static Screen_Chest              _pInstance                          { get { return _instance; } }

    private static bool                     _isAdShowing;
    public static bool                      _pIsAdShowing                       { get { return _isAdShowing; } }

    [SerializeField]
    private GameObject                      _adFreeObj;

    [SerializeField]
    private GameObject                      _adWatchObj;

    [SerializeField]
    private Button                          _watchVideoButton;

    [SerializeField]
    private Button                          _gemPurchaseButton;

    [SerializeField]
    private Animation                       _animVideoBtn;

    [SerializeField]
    private Animation                       _animGemsBtn;

    [SerializeField]
    private Animation                       _animCollectBtn;

    [SerializeField]
    private CanvasGroup                     _videoButtonCanvas;

    [SerializeField]
    private CanvasGroup                     _gemButtonCanvas;

    [SerializeField]
    private RectTransform                   _rewardTrans;

    [SerializeField]
    private RectTransform                   _rewardLargeTrans;

    [SerializeField]
    private RectTransform                   _rewardCollectTrans;

    [SerializeField]
    private GameObject[]                    _coinElements;

    [SerializeField]
    private GameObject[]                    _gemElements;

    [SerializeField]
    private GameObject[]                    _presentElements;

    [SerializeField]
    private GameObject[]                    _initialElements;

    [SerializeField]
    private GameObject[]                    _collectElements;

    [SerializeField]
    private TextMeshProUGUI                 _txtSmallReward;

    [SerializeField]
    private TextMeshProUGUI                 _txtLargeReward;

    [SerializeField]
    private TextMeshProUGUI                 _txtCollectReward;

    [SerializeField]
    private TextMeshProUGUI                 _txtGemCost;

    [SerializeField]
    private GameObject                      _goGemPurchase;

    [SerializeField]
    private GameObject                      _goRewardStar;

    [SerializeField]
    private TextMeshProUGUI                 _txtMultiplier;

    [SerializeField]
    private Animation                       _animScreenIn;

    [SerializeField]
    private CanvasGroup                     _containerCanvasGroup;

    [SerializeField]
    private GameObject                      _raysGoldTrans;

    [SerializeField]
    private GameObject                      _raysGemsTrans;

    [SerializeField]
    private RectTransform                   _raysGold1Rect;

    [SerializeField]
    private RectTransform                   _raysGold2Rect;

    [SerializeField]
    private RectTransform                   _raysGems1Rect;

    [SerializeField]
    private RectTransform                   _raysGems2Rect;

    [SerializeField]
    private Button[]                        _nonAdButtons;

    /// <summary>
    /// For first-time users, return true so we don't have to wait for a RV to download
    /// </summary>
    private bool                            _giveRewardWithoutWatchingAd;

    /// <summary>
    /// Unity's UI camera
    /// </summary>
    private Camera                          _uiCamera;

    /// <summary>
    /// Do we have internet at all or not?
    /// </summary>
    private bool                            _hasInternet;

    /// <summary>
    /// Flag to whether a large reward can be given to the player
    /// </summary>
    private bool                            _largeReward;

    /// <summary>
    /// Should the screen be faded in (true) or faded out (false)?
    /// </summary>
    private bool                            _showScreen;

    /// <summary>
    /// Are the collect elements of the screen being shown?
    /// </summary>
    private bool                            _collectScreen;

    /// <summary>
    /// Are we waiting for the video ad tutorial to be shown?
    /// </summary>
    private bool                            _isWaitingForFtue;

    /// <summary>
    /// Is a video ad not ready to be shown yet?
    /// </summary>
    private bool                            _hasRVNotReady;

    public static Action _OnChestRewardScreenClosed;

    public static Action                _OnGiftRewarded;

    protected override void Awake()
    {
        base.Awake();

        Assert.IsNotNull(_adFreeObj, this.name + " would like a reference to adFreeObj");
        Assert.IsNotNull(_adWatchObj, this.name + " would like a reference to adWatchObj");

        Assert.IsNotNull(_watchVideoButton, this.name + " would like a reference to _watchVideoButton");
        Assert.IsNotNull(_gemPurchaseButton, this.name + " would like a reference to _gemPurchaseButton");

        Assert.IsNotNull(_animVideoBtn, this.name + " would like a reference to _animVideoBtn");
        Assert.IsNotNull(_animGemsBtn, this.name + " would like a reference to _animGemsBtn");

        Assert.IsNotNull(_videoButtonCanvas, this.name + " would like a reference to _videoButtonCanvas");
        Assert.IsNotNull(_gemButtonCanvas, this.name + " would like a reference to _gemButtonCanvas");

        Assert.IsNotNull(_rewardTrans, this.name + " would like a reference to _rewardTrans");
        Assert.IsNotNull(_rewardLargeTrans, this.name + " would like a reference to _rewardLargeTrans");

        Assert.IsNotNull(_txtSmallReward, this.name + " would like a reference to _txtSmallReward");
        Assert.IsNotNull(_txtLargeReward, this.name + " would like a reference to _txtLargeReward");
        Assert.IsNotNull(_txtGemCost, this.name + " would like a reference to _txtGemCost");
        
        Assert.IsNotNull(_goGemPurchase, this.name + " would like a reference to _goGemPurchase");
        Assert.IsNotNull(_goRewardStar, this.name + " would like a reference to _goRewardStar");

        Assert.IsNotNull(_txtMultiplier, this.name + " would like a reference to _txtMultiplier");

        Assert.IsNotNull(_animScreenIn, this.name + " would like a reference to _animScreenIn");

        Assert.IsNotNull(_containerCanvasGroup, this.name + " would like a reference to _containerCanvasGroup");

        Assert.IsNotNull(_raysGoldTrans, this.name + " would like a reference to _raysGoldTrans");
        Assert.IsNotNull(_raysGemsTrans, this.name + " would like a reference to _raysGemsTrans");

        Assert.IsNotNull(_raysGold1Rect, this.name + " would like a reference to _raysGold1Rect");
        Assert.IsNotNull(_raysGold2Rect, this.name + " would like a reference to _raysGold2Rect");
        Assert.IsNotNull(_raysGems1Rect, this.name + " would like a reference to _raysGems1Rect");
        Assert.IsNotNull(_raysGems2Rect, this.name + " would like a reference to _raysGems2Rect");

        Assert.IsNotNull(_nonAdButtons, this.name + " would like a reference to _nonAdButtons");

        Assert.IsFalse(_coinElements.IsNullOrEmpty(), this.name + " would like a reference to _coinElements");
        Assert.IsFalse(_gemElements.IsNullOrEmpty(), this.name + " would like a reference to _gemElements");
        Assert.IsFalse(_presentElements.IsNullOrEmpty(), this.name + " would like a reference to _presentElements");
        Assert.IsFalse(_initialElements.IsNullOrEmpty(), this.name + " would like a reference to _initialElements");
        Assert.IsFalse(_collectElements.IsNullOrEmpty(), this.name + " would like a reference to _collectElements");

        _instance = this;
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        _showScreen = false;
    }

    protected override void Update()
    {
        base.Update();

        if (InternetReachabilityVerifier.Instance != null)
        {
            _hasInternet = InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified;
        }

        if (_adWatchObj != null && _adWatchObj.activeSelf && _videoButtonCanvas != null && _watchVideoButton != null)
        {
            _videoButtonCanvas.alpha = _hasInternet && !_hasRVNotReady ? 1.0f : 0.0f;
            _watchVideoButton.interactable = _hasInternet && !_hasRVNotReady ? true : false;
        }

        if (_containerCanvasGroup != null)
        {
            if (_showScreen)
            {
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                _containerCanvasGroup.alpha = Mathf.MoveTowards(_containerCanvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);

                if (_containerCanvasGroup.alpha.Approximately(0.0f))
                {
                    EndFlow();
                }
            }
        }

        if (_raysGoldTrans != null && _raysGoldTrans.activeSelf)
        {
            if (_raysGold1Rect != null) _raysGold1Rect.Rotate(0.0f, 0.0f, SPEED_ROTATE * Time.deltaTime);
            if (_raysGold2Rect != null) _raysGold2Rect.Rotate(0.0f, 0.0f, -SPEED_ROTATE * 0.5f * Time.deltaTime);
        }

        if (_raysGemsTrans != null && _raysGemsTrans.activeSelf)
        {
            if (_raysGems1Rect != null) _raysGems1Rect.Rotate(0.0f, 0.0f, SPEED_ROTATE * Time.deltaTime);
            if (_raysGems2Rect != null) _raysGems2Rect.Rotate(0.0f, 0.0f, -SPEED_ROTATE * 0.5f * Time.deltaTime);
        }
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        _largeReward = false;
        _showScreen = true;
        _collectScreen = false;
        _isAdShowing = false;
        _hasRVNotReady = false;

        if (_nonAdButtons != null)
        {
            for (int a = 0; a < _nonAdButtons.Length; ++a)
            {
                _nonAdButtons[a].interactable = true;
            }
        }

        if (_animGemsBtn != null)
        {
            _animGemsBtn.Rewind();
            _animGemsBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        if (_animVideoBtn != null)
        {
            _animVideoBtn.Rewind();
            _animVideoBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        if (_animCollectBtn != null)
        {
            _animCollectBtn.Rewind();
            _animCollectBtn.gameObject.GetComponent<RectTransform>().localScale = Vector3.one;
        }

        _isAdShowing = false;

        ulong chestGemCost = GameData._pInstance._pChestGemCost;

        if (_txtGemCost != null)
        {
            _txtGemCost.text = chestGemCost.ToString();
        }

        if (_gemButtonCanvas != null && _gemPurchaseButton != null)
        {
            _gemButtonCanvas.alpha = chestGemCost <= ControllerCurrency._pGems ? 1.0f : 0.5f;
        }

        if (_adFreeObj != null && _adWatchObj != null)
        {
            if (FtueWatchAds._pInstance != null && FtueWatchAds._pInstance.ShouldShowFtueForVideoAd(FtueWatchAds.eVideoAdLocation.TREASURE_CHEST))
            {
                _adFreeObj.SetActive(true);
                _adWatchObj.SetActive(false);
                _isWaitingForFtue   = true;

                Invoke("ShowFtue", 1.8f);
            }
            else
            {
                _adFreeObj.SetActive(false);
                _adWatchObj.SetActive(true);
            }
        }

        if (_giveRewardWithoutWatchingAd)
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT + "_tutorial", TreasureChestController._currentReward.ToString());
        }
        else
        {
            AnalyticsManager.OnAdPopupShown(ANALYTICS_AD_PLACEMENT, TreasureChestController._currentReward.ToString());
        }

        TurnOnInitialScreenElements(true);
        TurnOnElementsForRewardType();
        SetRewardValues();

        if (_containerCanvasGroup != null)
        {
            _containerCanvasGroup.alpha = 0.0f;
        }

        _animScreenIn?.Play();
    }

    protected override void OnExitScreen()
    {
        base.OnExitScreen();

        _OnChestRewardScreenClosed?.Invoke();
    }

    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        if (isHandled)
        {
            return;
        }

        isHandled = true;

        if (ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.FLOATING_CHEST)
        {
            //do not take away first floating play for the player!
            return;
        }

        OnSmallRewardPressed();
    }

    /// <summary>
    /// User may watch a video ad and should follow instructions on-screen
    /// </summary>
    private void ShowFtue()
    {
        if (ScreenLayer_Darken._pInstance != null)
        {
            ScreenFacade.Instance.ShowPopupOverlay(ScreenLayer_Darken._pInstance);

            ScreenLayer_Darken.IgnoreUIElement(_watchVideoButton.gameObject);

            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.ACTIVE, _watchVideoButton.GetComponent<RectTransform>());
        }

        _giveRewardWithoutWatchingAd    = true;
        _isWaitingForFtue               = false;
    }

    /// <summary>
    /// User has pressed the watch video ad button and may win a large reward!
    /// </summary>
    public void OnVideoAdPressed()
    {
        if (_isWaitingForFtue)
        {
            return;
        }

        if (_isAdShowing)
        {
            return;
        }

        if (_animVideoBtn != null)
        {
            _animVideoBtn.Play();
        }

        _largeReward = true;

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        if (ScreenLayer_Darken._pInstance != null && ScreenLayer_Darken._pInstance._pIsShowing)
        {
            ScreenLayer_Darken._pInstance._pFtueWatchAdsHand.SetState(FtueWatchAdsHand.eState.IN_ACTIVE);

            ScreenLayer_Darken.UnignoreUIElement(_watchVideoButton.gameObject);

            ScreenLayer_Darken._pInstance.EndFlow();

            FtueWatchAds._pInstance.OnFtueForVideoAdComplete(FtueWatchAds.eVideoAdLocation.TREASURE_CHEST);

            if (_adFreeObj != null && _adWatchObj != null)
            {
                _adFreeObj.SetActive(false);
                _adWatchObj.SetActive(true);
            }
        }

        if (_giveRewardWithoutWatchingAd)
        {
            AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT + "_tutorial", "watch_ad", TreasureChestController._currentReward.ToString());
            _giveRewardWithoutWatchingAd = false;
            TurnOnCollectElements();

            return;
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "watch_ad", TreasureChestController._currentReward.ToString());

        if (AdFacade._pInstance != null && (!AdFacade._pInstance._pRewardVideoReady || GameData._pInstance._forceNoAdFoundProcedure))
        {
            _hasRVNotReady = true;

            if (Screen_NoAdvert._pInstance != null && !Screen_NoAdvert._pInstance._pIsShowing)
            {
                ScreenFacade.Instance.ShowPopupOverlay(Screen_NoAdvert._pInstance);

                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
                }
            }

            return;
        }

        if (_nonAdButtons != null)
        {
            for(int a = 0; a < _nonAdButtons.Length; ++a)
            {
                _nonAdButtons[a].interactable = false;
            }
        }
        
        _isAdShowing = true;

        ProjectAdFacade._pInstance.ShowRewardVideo(OnRewardVideoContinue, ANALYTICS_AD_PLACEMENT, ANALYTICS_AD_LOCATION);
    }

    private void OnRewardVideoContinue(bool rewarded)
    {
        if (_nonAdButtons != null)
        {
            for (int a = 0; a < _nonAdButtons.Length; ++a)
            {
                _nonAdButtons[a].interactable = true;
            }
        }

        _isAdShowing = false;

        if (rewarded)
        {
            TurnOnCollectElements();
        }
    }
    
    public void OnGemsPressed()
    {
        if (_isWaitingForFtue)
        {
            return;
        }

        if (ControllerFtue._pFtueActive || !_showScreen)
        {
            return;
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        _largeReward = true;

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "hard_currency", TreasureChestController._currentReward.ToString());

        if (GameData._pInstance == null)
        {
            return;
        }

        if (ControllerCurrency._pGems < GameData._pInstance._pChestGemCost)
        {
            AnalyticsManager.OnGemsLacking((int)GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.OPENING_CHEST);

            SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");

            //Drop off the player into the premium shop as they may want to buy some gems
            //All new players need to have access to this immediately to spend their accumulated gems on the chests when they are first available,
            //so do not have this feature switched off
            if (GameFeaturePermissions.CheckPermission(eFeature.SHOP_PREMIUM))
            {
                if (Screen_PremiumShop._pInstance != null && Screen_PremiumShop._OnSnapToElementIndex != null)
                {
                    Screen_PremiumShop._OnSnapToElementIndex.Invoke(1);
                }

                ScreenFacade.Instance.ShowPopupOverlay(Screen_PremiumShop._pInstance);
            }

            return;
        }

        if (_animGemsBtn != null)
        {
            _animGemsBtn.Play();
        }

        eEventCurrencyType countedGemType;
        ControllerCurrency.GemsRemove(GameData._pInstance._pChestGemCost, eEventReasonCurrencyHardSpend.OPENING_CHEST, out countedGemType);

        SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

        OnFinished(eEventReasonNomCreate.HARD_CURRENCY, countedGemType);
    }

    public void OnSmallRewardPressed()
    {
        if (_isWaitingForFtue || !_showScreen)
        {
            return;
        }

        //when the pre-ad dialog is displaying on top of this dialog at the point an ad fails to load, don't allow this dialog's close button to be clicked!
        if (ScreenLayer_Darken._pInstance._pIsShowing)
        {
            return;
        }

        if (_animCollectBtn != null)
        {
            _animCollectBtn.Play();
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect");
        }

        AnalyticsManager.OnAdPopupClicked(ANALYTICS_AD_PLACEMENT, "close", TreasureChestController._currentReward.ToString());

        _largeReward = false;
        OnFinished(eEventReasonNomCreate.FREE, eEventCurrencyType.FREE);
    }

    public void OnCollectPressed()
    {
        if (!_showScreen)
        {
            return;
        }

        Assert.IsTrue(_largeReward, this.name + " should not be pressing the collect button if a large reward is being given??");

        OnFinished(eEventReasonNomCreate.ADS, eEventCurrencyType.ADVERT);
    }

    private void TurnOnInitialScreenElements(bool initial)
    {
        if (_initialElements != null)
        {
            for (int a = 0; a < _initialElements.Length; ++a)
            {
                if (_initialElements[a] == null)
                {
                    continue;
                }
                _initialElements[a].SetActive(initial);
            }
        }

        if (_collectElements != null)
        {
            for (int a = 0; a < _collectElements.Length; ++a)
            {
                if (_collectElements[a] == null)
                {
                    continue;
                }
                _collectElements[a].SetActive(!initial);
            }
        }
    }

    private void TurnOnCollectElements()
    {
        //'Collect' actually means to progress the player through the the stages available after watching a video/using gems:
        // - After watching the video ad, the player should see what they are getting with a "press to continue" button at the bottom. NoAdvert is still active while in this state
        // - After pressing a "press to continue" button, switch to buttons that fade up from the bottom and prompt the player to claim their reward 
        if (Screen_NoAdvert._pInstance != null && Screen_NoAdvert._pInstance._pIsShowing)
        {
            Screen_NoAdvert._pInstance.EndFlow();
        }

        TurnOnInitialScreenElements(false);

        _collectScreen = true;
    }

    private void TurnOnElementsForRewardType()
    {
        GameDefines.eChestRewards currentReward = TreasureChestController._currentReward;

        if (_coinElements != null)
        {
            for (int a = 0; a < _coinElements.Length; ++a)
            {
                if (_coinElements[a] == null)
                {
                    continue;
                }

                _coinElements[a].SetActive(currentReward == GameDefines.eChestRewards.COINS);
            }
        }

        if (_gemElements != null)
        {
            for (int a = 0; a < _gemElements.Length; ++a)
            {
                if (_gemElements[a] == null)
                {
                    continue;
                }

                _gemElements[a].SetActive(currentReward == GameDefines.eChestRewards.GEMS);
            }
        }

        if (_presentElements != null)
        {
            for (int a = 0; a < _presentElements.Length; ++a)
            {
                if (_presentElements[a] == null)
                {
                    continue;
                }

                _presentElements[a].SetActive(currentReward == GameDefines.eChestRewards.CRATES);
            }
        }

        if (_goGemPurchase != null)
        {
            _goGemPurchase.SetActive(currentReward != GameDefines.eChestRewards.CRATES);
        }
        
        if (_goRewardStar != null)
        {
            _goRewardStar.SetActive(currentReward != GameDefines.eChestRewards.CRATES);
        }
    }

    /// <summary>
    /// Set the small and large rewards to display on screen
    /// </summary>
    private void SetRewardValues()
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        GameDefines.eChestRewards currentReward = TreasureChestController._currentReward;

        if (_txtSmallReward != null)
        {
            _txtSmallReward.text = GameData._pInstance.GetChestRewardValue(currentReward, false).DoubleToFormattedString(GameData._pInstance._pCurrencyColour);
        }

        if (_txtLargeReward != null)
        {
            _txtLargeReward.text = GameData._pInstance.GetChestRewardValue(currentReward, true).DoubleToFormattedString(GameData._pInstance._pCurrencyColour);
        }

        if (_txtCollectReward != null)
        {
            _txtCollectReward.text = GameData._pInstance.GetChestRewardValue(currentReward, true).DoubleToFormattedString(GameData._pInstance._pCurrencyColour);
        }

        if (_txtMultiplier != null)
        {
            _txtMultiplier.text = "x" + GameData._pInstance.GetChestLargeRewardMultiplierToDisplay(currentReward);
        }

        if (currentReward == GameDefines.eChestRewards.COINS || currentReward == eChestRewards.CRATES)
        {
            if (_raysGoldTrans != null && _raysGemsTrans != null)
            { 
                _raysGoldTrans.SetActive(true);
                _raysGemsTrans.SetActive(false);
            }
        }
        else
        {
            if (_raysGoldTrans != null && _raysGemsTrans != null)
            {
                _raysGoldTrans.SetActive(false);
                _raysGemsTrans.SetActive(true);
            }
        }
    }

    private void OnFinished(eEventReasonNomCreate purchaseMethod1, eEventCurrencyType purchaseMethod2)
    {
        _showScreen = false;

        TreasureChestController._OnScreenClosed?.Invoke();

        TreasureChestController._OnGiveReward?.Invoke(_largeReward, purchaseMethod1, purchaseMethod2);

        CreateUIRewards();
    }

    private void CreateUIRewards()
    {
        if (ScreenInRoom._pInstance != null)
        {
            if (GameData._pInstance != null && _uiCamera != null && _rewardTrans != null)
            {
                Vector2 spawnScreenPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _collectScreen ? _rewardCollectTrans.position : _largeReward ? _rewardLargeTrans.position : _rewardTrans.position);

                ScreenInRoom.eUIRewardType  uiRewardType    = ScreenInRoom.eUIRewardType.COINS;
                ScreenInRoom.eUIRewardMovement uiMovement   = ScreenInRoom.eUIRewardMovement.EXPLODE;
                int                         maxCoinsToSpawn = 0;
                float                       fxScale         = 1.0f;

                switch(TreasureChestController._currentReward)
                {
                    case GameDefines.eChestRewards.GEMS:
                        maxCoinsToSpawn = (int)GameData._pInstance.GetChestRewardValue(TreasureChestController._currentReward, _largeReward);
                        uiRewardType    = ScreenInRoom.eUIRewardType.GEMS;
                        uiMovement      = ScreenInRoom.eUIRewardMovement.EXPLODE;
                        break;

                    case GameDefines.eChestRewards.CRATES:
                        maxCoinsToSpawn = _largeReward ? 4 : 1;
                        uiRewardType    = _largeReward ? ScreenInRoom.eUIRewardType.GOLDGIFT : ScreenInRoom.eUIRewardType.REGULARGIFT;
                        uiMovement      = ScreenInRoom.eUIRewardMovement.GIFT;
                        break;

                    case GameDefines.eChestRewards.COINS:
                        maxCoinsToSpawn = _largeReward ? 20 : 8;
                        uiRewardType    = ScreenInRoom.eUIRewardType.COINS;
                        uiMovement      = ScreenInRoom.eUIRewardMovement.EXPLODE;
                        break;
                }

                for (int a = 0; a < maxCoinsToSpawn; ++a)
                {
                    ScreenInRoom._pInstance.CreateUIReward(spawnScreenPos, uiRewardType, uiMovement);
                }

                ScreenInRoom._pInstance.CreateUIRewardFX(spawnScreenPos, uiRewardType, fxScale);
            }
        }
    }
}
