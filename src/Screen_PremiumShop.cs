/*
 * Runs a premium shop popup. Each time it is shown, it rebuilds bundle slots from the bundle
 * controller's queue, sets up the gem, gold and dust slots, fills in the membership and daily
 * offer text, and fades the canvas in from zero. Update drives the fade, a per-frame daily offer
 * check and the removal animations that follow a successful purchase. Closing sets an exiting flag
 * that Update turns into a fade-out followed by EndFlow. Bundle add and remove handlers are
 * attached in OnShowScreen and detached in OnExitScreen, the midnight handler is attached in
 * Awake, and static actions let other code pick a scroll target and hear when the screen shows or
 * closes.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System;

#pragma warning disable 114

public class Screen_PremiumShop : ScreenBaseProject
{
    private const string DEBUG_LOG_PREFIX			= "[Screen_PremiumShop] ";

    /// <summary>
    /// Scroll target that SetSubScrollPosition writes to _snapToRectPosY when membership has not
    /// been purchased.
    /// </summary>
    private readonly float SCROLL_SUBSCRIPTION_POSY = 1400;
    private readonly float SCROLL_GEMS_POSY = 550;
    private const float SCROLL_PANEL_YPOS_FULL = -275;
    private const float SCROLL_PANEL_YPOS_PARTIAL = -745;

	private const	 string		LEVEL_BUNDLE_TITLE_NODE		= "LEVEL_BUNDLE_TITLE";
	private const	 string		LEVEL_BUNDLE_EARNINGS_NODE	= "LEVEL_BUNDLE_EARNINGS";
	private const	 string		DAILY_OFFER_TITLE_NODE		= "DAILY_OFFER_TITLE";
    /// <summary>
    /// Localisation key whose text can contain (A) and (B) placeholders, filled in OnShowScreen
    /// with the free days and the price string.
    /// </summary>
    private const    string     MEMBERSHIP_SUBLINE_NODE     = "SHOP_MEMBERSHIP_SUBLINE";
	
	private const decimal		PRICE_FAKE_MARKUP			= 4M;
	
	/// <summary>
	/// Holds the first instance to run Awake, and later instances leave it unchanged. OnDestroy on
	/// any instance clears it.
	/// </summary>
	private static Screen_PremiumShop		_instance	= null;
	public static Screen_PremiumShop		_pInstance	{ get { return _instance; } }

	//------------------------------------------------------------------------------------------------------------------------------------
	[Header("Screen Global")]
    [SerializeField]
    private RectTransform _scrollRect;
    [SerializeField]
    private Animation _closeButtonAnim;
    [SerializeField]
    private RectTransform _scrollContentRoot;
    [SerializeField]
    private GameObject _restorePurchaseButton;

    [SerializeField]
    private CanvasGroup _canvasGroup;

    [SerializeField]
    private GameObject _goDustShop;

	//------------------------------------------------------------------------------------------------------------------------------------
	[Header("Gold Statue Bundle")]
    [SerializeField]
    private GoldStatueBundleSlot _goldStatueBundleSlot;

	//------------------------------------------------------------------------------------------------------------------------------------
	[Header("Level Bundles")]
	[SerializeField]
	private LevelBundleSlot		_levelBundleSlotTemplate	= null;
    /// <summary>
    /// Clones of the level bundle template now in the scroll content. RefreshLevelBundles destroys
    /// and clears them before it builds new ones.
    /// </summary>
    private List<GameObject> _bundleRects = new List<GameObject>();

    //------------------------------------------------------------------------------------------------------------------------------------
    [Header("Welcome Bundle")]
    [SerializeField]
    private LevelBundleSlot _welcomeBundleSlotTemplate = null;

    //------------------------------------------------------------------------------------------------------------------------------------
    [Header("Super Bundle")]
	[SerializeField]
	private LevelBundleSlot		_superBundle				= null;

	//------------------------------------------------------------------------------------------------------------------------------------
	[Header("Daily Offer")]
	[SerializeField]
	private GameObject			_dailyOfferObj				= null;
	[SerializeField]
	private TMP_Text			_dailyOfferTimer			= null;
	[SerializeField]
	private TMP_Text			_dailyOfferTitle			= null;
	[SerializeField]
	private TMP_Text			_dailyOfferCost				= null;
	[SerializeField]
	private TMP_Text			_dailyOfferPrevCost			= null;
	[SerializeField]
	private TMP_Text			_dailyOfferValue			= null;
	[SerializeField]
	private TMP_Text			_dailyOfferGems				= null;
	[SerializeField]
	private TMP_Text			_dailyOfferPercentage		= null;
	[SerializeField]
	private GameObject			_dailyOfferPercentageObj	= null;
	[SerializeField]
	private Image				_dailyOfferOmnomImage		= null;
	[SerializeField]
	private Animation			_dailyOfferAnim				= null;
	[SerializeField]
	private Animation			_dailyOfferButtonAnim		= null;

	//------------------------------------------------------------------------------------------------------------------------------------
	[Header("Gem Shop")]
	[SerializeField]
	private GameObject			_gemPurchaseObj				= null;
	[SerializeField]
	private GemShopSlot[]		_gemShopSlots				= null;
	[SerializeField]
	private FreeGemSlot			_freeGemSlot				= null;

    //------------------------------------------------------------------------------------------------------------------------------------
    [Header("Gold Shop")]
    [SerializeField]
    private GoldShopSlot[]      _goldShopSlots              = null;


    //------------------------------------------------------------------------------------------------------------------------------------
    [Header("Membership")]
    [SerializeField]
    private TMP_Text            _membershipSublineText      = null;
    [SerializeField]
    private GameObject			_subscriptionObj			= null;
	[SerializeField]
	private Animation			_subscriptionAnim			= null;
	[SerializeField]
	private Animation			_subscriptionButtonAnim		= null;

    //------------------------------------------------------------------------------------------------------------------------------------
    private bool _exiting;

	//------------------------------------------------------------------------------------------------------------------------------------
	private float				_fadeDelay					= 0.0f;
	
	//------------------------------------------------------------------------------------------------------------------------------------
	private DailyOffer			_currentDailyOffer			= null;
	/// <summary>
	/// Makes DisplayDailyOffer run once per offer. After that, only the timer text is refreshed
	/// each frame.
	/// </summary>
	private bool				_hasSetupDailyOfferPanel	= false;

	private Camera				_uiCamera					= null;

	/// <summary>
	/// Each flag is set after a successful purchase. Update then plays that panel's removal
	/// animation and deactivates the panel once the clip length has elapsed.
	/// </summary>
	private bool				_removeSubscription			= false;
	private bool				_removeDailyOffer			= false;
	private bool				_removeLevelBundle			= false;

	/// <summary>
	/// Countdown seconds for the removal animations, set to the clip length when Update starts the
	/// clip.
	/// </summary>
	private float				_levelBundleAnimTime		= 0.0f;
	private float				_dailyOfferAnimTime			= 0.0f;
	private float				_subscriptionAnimTime		= 0.0f;

    /// <summary>
    /// Current clone of the welcome bundle template. RefreshWelcomeBundle destroys it before making
    /// a new one.
    /// </summary>
    private GameObject          _welcomeBundleRect = null;

    /// <summary>
    /// Vertical snap target: 0 for the top, or SCROLL_SUBSCRIPTION_POSY when the unpurchased
    /// membership panel is requested.
    /// </summary>
    private float               _snapToRectPosY = 0;

    //-------------------------------------------------------------
    private DustShopSlot[] _dustShopSlots; 

    //------------------------------------------------------------------------------------------------------------------------------------
    public Camera				_pUiCamera					{ get { return _uiCamera; } }

	//------------------------------------------------------------------------------------------------------------------------------------
	public static Action<int> _OnSnapToElementIndex		= null;
	/// <summary>
	/// _OnScreenShow is raised at the end of OnShowScreen and _OnScreenClose at the end of
	/// OnExitScreen, each only when something has subscribed.
	/// </summary>
	public static Action _OnScreenShow			= null;
	public static Action _OnScreenClose			= null;

	//------------------------------------------------------------------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();
		
		//	initialise singleton
		if (_instance == null)
		{
			_instance = this;
		}

        // Attached once per instance here and detached in OnDestroy only while the daily offer
        // controller still exists, so the cached offer is reset at midnight even while the screen
        // is hidden.
        ControllerDailyOffer._OnMidnight += OnMidnight;

        // Finds the scene object named UICamera. Its camera converts button world positions to
        // screen points for the reward effects.
        _uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

        

        // Index 0 sets the snap target to the top. Index 1 jumps to the gold statue bundle slot
        // when _gemPurchaseObj is assigned. Index 2 jumps there too when membership is
        // unavailable, and otherwise picks the subscription target. Any other index, or 1 with no
        // _gemPurchaseObj, changes nothing. Because the lambda is added to a static delegate, it
        // runs for every instance that has run Awake.
        _OnSnapToElementIndex += (index) =>
        {
            if (index == 0)
            {
                _snapToRectPosY = 0;
                return;
            }
			else if (index == 1)
			{
				if (_gemPurchaseObj != null)
				{
                    ScrollToToemPurchase();
                    return;
				}
            }
            else if (index == 2 && GameData._pInstance != null)
            {
                if (GameData._pInstance._pMembershipIsAvailable == false)
                {
                    ScrollToToemPurchase();
                    return;
                }

                SetSubScrollPosition();
            }
        };

        // The templates stay hidden, and only their clones are shown by the refresh methods.
        if (_levelBundleSlotTemplate != null)
        {
            _levelBundleSlotTemplate.gameObject.SetActive(false);
        }

        if (_welcomeBundleSlotTemplate != null)
        {
            _welcomeBundleSlotTemplate.gameObject.SetActive(false);
        }

        // Passing true includes inactive children, so slots under a disabled dust shop root are
        // still found.
        _dustShopSlots = GetComponentsInChildren<DustShopSlot>(true);

        if (_restorePurchaseButton != null)
        {
            _restorePurchaseButton.SetActive(false);
        }

        AddDebugMenu();
	}

    /// <summary>
    /// Moves the content so the gold statue bundle slot lines up with the viewport, setting the
    /// content's anchored y to -(viewport y + slot y). For example, a viewport at y 0 and a slot at
    /// local y -900 give a content y of 900, moving the content up by 900. ForceUpdateCanvases runs
    /// first so the layout positions read here are current.
    /// </summary>
    public void ScrollToToemPurchase()
    {
        if (_scrollRect == null || _goldStatueBundleSlot == null || _scrollContentRoot == null)
        {
            return;
        }

        Canvas.ForceUpdateCanvases();

        Vector2 viewport = _scrollRect.GetComponent<ScrollRect>().viewport.localPosition;
        Vector2 gemRect = _goldStatueBundleSlot.GetComponent<RectTransform>().localPosition;

        Vector2 normalizedDiff = new Vector2(0, -(viewport.y + gemRect.y));

        _scrollContentRoot.anchoredPosition = normalizedDiff;
    }

    /// <summary>
    /// Passing true starts a coroutine that scrolls to the gem purchase object and disables
    /// scrolling. Passing false re-enables the ScrollRect without moving the content.
    /// </summary>
    public void ClampScrollForFtue(bool clamp)
    {
        if (clamp == true)
        {
            StartCoroutine(ScrollToGemsAndDisable());
        }
        else
        {
            if (_scrollRect != null && _scrollRect.GetComponent<ScrollRect>() != null)
            {
                _scrollRect.GetComponent<ScrollRect>().enabled = true;
            }
        }
    }

    private IEnumerator ScrollToGemsAndDisable()
    {
        // Waits until the end of the frame so the layout from this frame has settled before
        // positions are read.
        yield return new WaitForEndOfFrame();

        if (_scrollRect != null && _gemPurchaseObj != null && _scrollContentRoot != null && _scrollRect.GetComponent<ScrollRect>() != null)
        {
            // Stops inertia so the ScrollRect does not carry the content away from the position
            // set below.
            _scrollRect.GetComponent<ScrollRect>().StopMovement();
            Canvas.ForceUpdateCanvases();

            Vector2 viewport = _scrollRect.GetComponent<ScrollRect>().viewport.localPosition;
            Vector2 gemRect = _gemPurchaseObj.GetComponent<RectTransform>().localPosition;

            Vector2 normalizedDiff = new Vector2(0, -(viewport.y + gemRect.y));

            _scrollContentRoot.anchoredPosition = normalizedDiff;

            // Disabling the ScrollRect locks the content at the gem section until
            // ClampScrollForFtue(false) runs.
            _scrollRect.GetComponent<ScrollRect>().enabled = false;
        }        
    }

    /// <summary>
    /// Picks 0 when membership is purchased and SCROLL_SUBSCRIPTION_POSY otherwise. With no
    /// subscription object or controller, the target keeps its previous value.
    /// </summary>
    private void SetSubScrollPosition()
    {
        if (_subscriptionObj != null && ControllerSubscription._pInstance != null)
        {
            if (ControllerSubscription._pInstance._pIsPurchased == true)
            {
                _snapToRectPosY = 0;
            }
            else
            {
                _snapToRectPosY = SCROLL_SUBSCRIPTION_POSY;
            }
        }
    }

    /// <summary>
    /// Clears the cached offer and the setup flag. The next Update then fetches the offer again and
    /// rebuilds the panel, or keeps the cache empty if the controller has none.
    /// </summary>
    private void OnMidnight()
    {
        RemoveDailyOffer();
    }

	//------------------------------------------------------------------------------------------------------------------------------------
	protected override void OnShowScreen()
	{
		base.OnShowScreen();

        // Paired with the removals in OnExitScreen, so bundle changes rebuild slots only while the
        // screen is shown.
        ControllerBundles._pInstance._OnLevelBundleAdded += OnLevelBundleAdded;
		ControllerBundles._pInstance._OnLevelBundleRemoved += OnLevelBundleRemoved;

        if (_canvasGroup != null)
        {
            // Starts transparent. Update raises alpha by 4 per second, so full opacity is reached
            // in about 0.25 seconds.
            _canvasGroup.alpha = 0.0f;
        }

        // Resets per-show state so an earlier close or removal does not carry over into this show.
        _exiting = false;
		_hasSetupDailyOfferPanel = false;

		_removeSubscription = false;
		_removeDailyOffer = false;
		_removeLevelBundle = false;

        if (_dailyOfferObj != null)
        {
            // Restores full opacity on the first CanvasGroup found on or under each panel, before
            // visibility is decided below.
            _dailyOfferObj.transform.GetComponentInChildren<CanvasGroup>().alpha = 1f;
        }

        if (_subscriptionObj != null)
        {
            _subscriptionObj.transform.GetComponentInChildren<CanvasGroup>().alpha = 1f;
        }

        // Level bundles are built before the welcome and super bundles. The welcome clone takes
        // sibling index 2 and the level bundle clones start at 3.
        RefreshGoldStatueBundleSlotVisibility();
        RefreshLevelBundles();	
		RefreshWelcomeBundle();
		RefreshSuperBundle();

		if (_gemShopSlots != null)
		{
			foreach (GemShopSlot curSlot in _gemShopSlots)
			{
				curSlot.Setup();
			}
		}

        if (_goldShopSlots != null)
        {
            foreach (GoldShopSlot curSlot in _goldShopSlots)
            {
                curSlot.Setup();
            }
        }

        // The dust shop root and its slots are shown and set up only when dust currency is on.
        // Null entries in the slot array are skipped.
        if (GameData._pInstance._pUseDustCurrency)
        {
            if (_goDustShop != null)
            {
                _goDustShop.SetActive(true);
            }

            if (_dustShopSlots != null)
            {
                for (int i = 0; i < _dustShopSlots.Length; i++)
                {
                    if (_dustShopSlots[i] == null)
                    {
                        continue;
                    }

                    _dustShopSlots[i].Setup();
                }
            }
        }
        else
        {
            if (_goDustShop != null)
            {
                _goDustShop.SetActive(false);
            }
        }

        if (_membershipSublineText != null && GameData._pInstance != null)
        {
            const string CURRENCY_SYMBOL = "£";
            // Without a price from the purchase facade, the text falls back to the pound sign plus
            // INVALID. For example, a localised line containing (A) and (B), with 7 free days and
            // a price string of £4.99, gets 7 and £4.99 in their places. A null or empty localised
            // string leaves the label unchanged.
            string costAsString = CURRENCY_SYMBOL + "INVALID";

            if (PrinoLix.Purchasing.PurchaseFacade._pInstance != null)
            {
                PrinoLix.Purchasing.ProductInfo productData = PrinoLix.Purchasing.PurchaseFacade._pInstance.GetProductInfo(GameData._pInstance._pMembershipProductId);
                if (productData != null)
                {
                    costAsString = productData._pPriceString;
                }
            }

            string localisedSubLine = LocalisationFacade.Instance?.GetString(MEMBERSHIP_SUBLINE_NODE);
            if (!string.IsNullOrEmpty(localisedSubLine))
            {
                localisedSubLine = localisedSubLine.Replace("(A)", GameData._pInstance._pMembershipFreeDays.ToString());
                localisedSubLine = localisedSubLine.Replace("(B)", costAsString);

                _membershipSublineText.text = localisedSubLine;
            }
        }

        // Scale is reset first. The panel is hidden when membership is unavailable and otherwise
        // shown only until it is purchased. With no subscription controller, its active state is
        // left as it was.
        if (_subscriptionObj != null && GameData._pInstance != null)
        {
            _subscriptionObj.transform.localScale = Vector3.one;

            if (ControllerSubscription._pInstance != null)
            {
                if (GameData._pInstance._pMembershipIsAvailable == false)
                {
                    _subscriptionObj.SetActive(false);
                }
                else
                {
                    _subscriptionObj.SetActive(!ControllerSubscription._pInstance._pIsPurchased);
                }
            }
        }

        // The daily offer panel needs _omNomActive, customisation turned on and a current offer
        // from the controller. Otherwise it is hidden.
        if (_dailyOfferObj != null)
        {
            if (GameData._pInstance != null && GameData._pInstance._omNomActive == true && GameData._pInstance._pCustomisationActive == true)
            {
                _dailyOfferObj.transform.localScale = Vector3.one;
                _dailyOfferObj.SetActive(ControllerDailyOffer._pInstance?._pCurrentDailyOffer != null);
            }
            else
            {
                _dailyOfferObj.SetActive(false);
            }
        }

		if (_freeGemSlot != null)
		{
			_freeGemSlot.Setup();
		}

		// Forces a canvas update so the new slots are laid out, then points the snap target back
		// at the top.
		SnapToPosition();

		AnalyticsManager.OnPremiumShopShown();

		if (_OnScreenShow != null)
		{
			_OnScreenShow();
		}
    }

	protected override void OnExitScreen()
	{
		base.OnExitScreen();

        ControllerBundles._pInstance._OnLevelBundleAdded -= OnLevelBundleAdded;
		ControllerBundles._pInstance._OnLevelBundleRemoved -= OnLevelBundleRemoved;

		// Raised after the bundle handlers are detached, so listeners see the screen with no
		// bundle subscriptions left.
		if (_OnScreenClose != null)
		{
			_OnScreenClose();
		}
	}

	/// <summary>
	/// Rebuilds all three bundle sections, because adding a level bundle can change what each of
	/// them shows.
	/// </summary>
	private void OnLevelBundleAdded(Bundle bundle)
	{
		RefreshLevelBundles();		
		RefreshWelcomeBundle();
		RefreshSuperBundle();
	}

	private void OnLevelBundleRemoved(Bundle bundle)
	{
		RefreshLevelBundles();		
		RefreshWelcomeBundle();
		RefreshSuperBundle();
        // A removal also re-checks the gold statue slot, then rebuilds the layout at once so the
        // content size and scroll area match the new slot count in the same frame.
        RefreshGoldStatueBundleSlotVisibility();
		LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollContentRoot);
        LayoutRebuilder.ForceRebuildLayoutImmediate(_scrollRect);
    }
    
    /// <summary>
    /// Leaves the super bundle untouched when game data, bundle data, the super bundle or the
    /// controller is missing. Otherwise it hides the bundle once purchased, and shows and sets it
    /// up only while the controller marks it active.
    /// </summary>
    private void RefreshSuperBundle()
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        if (GameData._pInstance._bundles == null)
        {
            return;
        }

        if (GameData._pInstance._bundles._pSuperBundleInGame == null)
        {
            return;
        }

        if (ControllerBundles._pInstance == null)
        {
            return;
        }

        if (ControllerBundles.HasPurchased(GameData._pInstance._bundles._pSuperBundleInGame._pProductId) == true)
        {
            _superBundle.gameObject.SetActive(false);
            return;
        }

        if (ControllerBundles._pInstance._pIsSuperBundleActive == true)
        {
            _superBundle.gameObject.SetActive(true);

            if (_superBundle != null)
            {
                _superBundle.Setup(GameData._pInstance._bundles._pSuperBundleInGame);
            }
        }
        else
        {
            _superBundle.gameObject.SetActive(false);
        }
    }
	
	/// <summary>
	/// Replaces the welcome bundle clone. The old one is destroyed, and a new one is made from the
	/// template only when a current welcome bundle exists and has not been purchased. The new clone
	/// goes to sibling index 2 in the scroll content.
	/// </summary>
	private void RefreshWelcomeBundle()
    {
        if (_welcomeBundleRect != null)
        {
            Destroy(_welcomeBundleRect);
        }

        if (ControllerBundles._pInstance != null)
        {
            if (ControllerBundles._pInstance._pCurrentWelcomeBundle != null)
            {
                if (ControllerBundles.HasPurchased(ControllerBundles._pInstance._pCurrentWelcomeBundle._pProductId) == true)
                {
                    return;
                }
                GameObject newSlot = Instantiate(_welcomeBundleSlotTemplate.gameObject, _scrollContentRoot);
                _welcomeBundleRect = newSlot;

                newSlot.SetActive(true);

                LevelBundleSlot bundle = newSlot.GetComponent<LevelBundleSlot>();
                bundle.GetComponent<RectTransform>().SetSiblingIndex(2);

                if (bundle != null)
                {
                    bundle.Setup(ControllerBundles._pInstance._pCurrentWelcomeBundle);
                }
            }

        }
    }
    
	/// <summary>
	/// Destroys earlier level bundle clones and builds new ones from the controller's queued list.
	/// In stacked mode, each unpurchased bundle gets a clone at sibling index 3 plus its queue
	/// index. With three queued bundles and the second one purchased, clones go to indices 3 and 5.
	/// Otherwise only the first queued bundle is considered, and nothing is shown if it is
	/// purchased.
	/// </summary>
	private void RefreshLevelBundles()
	{
		if (ControllerBundles._pInstance != null)
		{
            if (_bundleRects.Count > 0)
            {
                foreach (var bundle in _bundleRects)
                {
                    Destroy(bundle);
                }
                _bundleRects.Clear();
            }

			// Works on a copy of the queue, so the loop reads a fixed snapshot.
			List<Bundle> bundles = new List<Bundle>(ControllerBundles._pInstance._pQueuedLevelBundles);

			if (bundles != null && bundles.Count > 0)
			{
                if (GameData._pInstance != null)
                {
                    if (GameData._pInstance._pStackLevelBundles == true)
                    {
                        for (int i = 0; i < bundles.Count; i++)
                        {
                            if (ControllerBundles.HasPurchased(bundles[i]._pProductId) == false)
                            {
                                GameObject newSlot = Instantiate(_levelBundleSlotTemplate.gameObject, _scrollContentRoot);
                                _bundleRects.Add(newSlot);

                                newSlot.SetActive(true);

                                LevelBundleSlot bundle = newSlot.GetComponent<LevelBundleSlot>();
                                bundle.GetComponent<RectTransform>().SetSiblingIndex(3 + i);

                                if (bundle != null)
                                {
                                    bundle.Setup(bundles[i]);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (ControllerBundles.HasPurchased(bundles[0]._pProductId) == false)
                        {
                            GameObject newSlot = Instantiate(_levelBundleSlotTemplate.gameObject, _scrollContentRoot);
                            _bundleRects.Add(newSlot);

                            newSlot.SetActive(true);

                            LevelBundleSlot bundle = newSlot.GetComponent<LevelBundleSlot>();
                            bundle.GetComponent<RectTransform>().SetSiblingIndex(3);

                            if (bundle != null)
                            {
                                bundle.Setup(bundles[0]);
                            }
                        }
                    }
                }
                
			}
		}
	}

    private void SnapToPosition()
    {
        Canvas.ForceUpdateCanvases();
        _snapToRectPosY = 0;
    }

	//------------------------------------------------------------------------------------------------------------------------------------
	protected override void Update()
	{
		base.Update();

        // If the bundle controller, the daily offer controller or localisation is missing, the
        // rest of Update is skipped, including both fades. The exit fade and EndFlow then wait
        // until all three exist.
        if (ControllerBundles._pInstance == null)
        {
            return;
        }

		if (ControllerDailyOffer._pInstance == null)
		{
			return;
		}

		if(LocalisationFacade.Instance == null)
		{
			return;
		}

        if(_canvasGroup != null)
        {
            if(!_exiting)
            {
                _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 1.0f, 4.0f * Time.deltaTime);
            }
            else
            {
                // On exit, _fadeDelay counts down first. Alpha then drops by 4 per second, so from
                // 1 it reaches 0 in about 0.25 seconds, and EndFlow closes the screen.
                _fadeDelay = Mathf.Max(_fadeDelay - Time.deltaTime, 0.0f);
                if (_fadeDelay == 0.0f)
                {
                    _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, 0.0f, 4.0f * Time.deltaTime);
                    if(_canvasGroup.alpha.Approximately(0.0f))
                    {
                        EndFlow();
                    }
                }
            }
        }

		UpdateLevelBundleTimers();

        // The daily offer is not refreshed while its removal animation runs, so the panel is not
        // set up again partway through the removal.
        if(_removeDailyOffer == false)
        {
            DailyOffer();
        }

		if (_removeDailyOffer == true)
		{
			if (_dailyOfferObj != null)
			{
				if(_dailyOfferAnim != null)
				{
					// The clip starts only when nothing is playing, and the countdown is set to
					// the clip's length. Without an animation, the countdown starts from its last
					// value. From 0 it ends on the first frame and the panel is hidden at once.
					if (!_dailyOfferAnim.isPlaying)
					{
						_dailyOfferAnim.Rewind();
						_dailyOfferAnim.Play();

						_dailyOfferAnimTime = _dailyOfferAnim.clip.length;
					}
				}
				
				_dailyOfferAnimTime -= Time.deltaTime;

				if (_dailyOfferAnimTime <= 0.0f)
				{
                    _dailyOfferObj.SetActive(false);
                    _removeDailyOffer = false;
                }
			}
		}	

		if (_removeSubscription == true)
		{
			// The membership panel goes through the same play, count-down and deactivate sequence
			// as the daily offer panel above.
			if (_subscriptionObj != null)
			{
				if(_subscriptionAnim != null)
				{
					if (!_subscriptionAnim.isPlaying)
					{
						_subscriptionAnim.Rewind();
						_subscriptionAnim.Play();

						_subscriptionAnimTime = _subscriptionAnim.clip.length;
					}
				}
				
				_subscriptionAnimTime -= Time.deltaTime;

				if (_subscriptionAnimTime <= 0.0f)
				{
                    _subscriptionObj.SetActive(false);
                    _removeSubscription = false;
                }
			}
		}

		if(_removeLevelBundle == true)
		{
            Debug.Log ("_removeLevelBundle");
		}
	}
    
    /// <summary>
    /// Runs every frame unless a removal is in progress, and does nothing unless _omNomActive and
    /// customisation are both on. It reads the controller's current offer and builds the panel once
    /// per offer, or clears the cached state when there is no offer. It refreshes the timer text
    /// whenever an offer exists.
    /// </summary>
    private void DailyOffer()
    {
        if (GameData._pInstance == null)
        {
            return;
        }

        if (GameData._pInstance._omNomActive == false)
        {
            return;
        }


        if(GameData._pInstance._pCustomisationActive == false)
        {
            return;
        }

        GetDailyOffer();

        if (_currentDailyOffer != null)
        {
			if(_hasSetupDailyOfferPanel == false)
			{
				DisplayDailyOffer();
			}
		}
		else
		{
			RemoveDailyOffer();
		}

		if (_currentDailyOffer != null)
		{
			UpdateDailyOfferTimer();
		}
    }

	private void GetDailyOffer()
	{
		_currentDailyOffer = ControllerDailyOffer._pInstance._pCurrentDailyOffer;
	}

	/// <summary>
	/// Activates the panel and writes each label only when its text differs from the new value,
	/// which avoids needless text rebuilds.
	/// </summary>
	private void DisplayDailyOffer()
	{
		if (_dailyOfferObj != null)
		{
			if (_dailyOfferObj.activeSelf == false)
			{
				_dailyOfferObj.SetActive(true);
			}
			_dailyOfferObj.transform.localScale = Vector3.one;
		}

		const	string	CURRENCY_SYMBOL	= "£";

		if(_dailyOfferTitle != null)
		{
			string	localisedTitle	= LocalisationFacade.Instance.GetString(_currentDailyOffer._pLocalNode);
			if(_dailyOfferTitle.text != localisedTitle)
			{
				_dailyOfferTitle.text = localisedTitle;
			}
		}

		// Without product data, both prices show the pound sign plus INVALID.
		string	costAsString	= CURRENCY_SYMBOL + "INVALID";
		string	worthAsString	= CURRENCY_SYMBOL + "INVALID";

		if (PrinoLix.Purchasing.PurchaseFacade._pInstance != null && _currentDailyOffer != null)
		{
			PrinoLix.Purchasing.ProductInfo productData = PrinoLix.Purchasing.PurchaseFacade._pInstance.GetProductInfo(_currentDailyOffer._pProductId);
			if (productData != null) 
			{
				costAsString	= productData._pPriceString;
				// Worth is the price times (1 + the value multiplier), formatted with two decimals
				// and no currency symbol. For example, a price of 4.99 and a multiplier of 3 give
				// 4.99 + 14.97 = 19.96.
				worthAsString	= (productData._pPrice + (productData._pPrice * _currentDailyOffer._pValueTimes)).ToString("N2");
			}
		}
		
		if (_dailyOfferCost != null && _dailyOfferCost.text != costAsString) 
		{
			_dailyOfferCost.text = costAsString;
		}
		
		if (_dailyOfferPrevCost != null && _dailyOfferPrevCost.text != worthAsString) 
		{
			_dailyOfferPrevCost.text = worthAsString;
		}

		if (_dailyOfferValue != null)
		{
			string valueTimes = _currentDailyOffer._pValueTimes.ToString() + "x";
			if (_dailyOfferValue.text != valueTimes)
			{
				_dailyOfferValue.text = valueTimes;
			}
		}
		
		if (_dailyOfferGems != null) 
		{
			string gamsAmount = _currentDailyOffer._pGems.ToString();
			if (_dailyOfferGems.text != gamsAmount) 
			{
				_dailyOfferGems.text = gamsAmount;
			}
		}
		
		if (_dailyOfferPercentage != null)
		{
			// A bonus percentage above zero shows the badge with a plus sign. Zero or less hides
			// the badge and leaves the label text as it was.
			if (_currentDailyOffer._pPercentage > 0)
			{
				if (_dailyOfferPercentageObj != null) 
				{
					_dailyOfferPercentageObj.SetActive(true);
				}
				string percentageAmount = "+" + GameDefines.GlobalDefines.PercentageToFormattedString((int)_currentDailyOffer._pPercentage);

				if(_dailyOfferPercentage.text != percentageAmount)
				{
					_dailyOfferPercentage.text = percentageAmount;
				}
			} 
			else if (_dailyOfferPercentageObj != null)
			{
				_dailyOfferPercentageObj.SetActive(false);
			}
		}

		if (_dailyOfferOmnomImage != null) 
		{
			_dailyOfferOmnomImage.sprite = _currentDailyOffer._pOmNomSprite;
		}

		// Marks the panel as built, so later frames only refresh the timer.
		_hasSetupDailyOfferPanel = true;
    }
    
    /// <summary>
    /// Only clears cached state; the panel's active state does not change here.
    /// </summary>
    private void RemoveDailyOffer()
    {
		_currentDailyOffer = null;
		_hasSetupDailyOfferPanel = false;
    }

    private void UpdateLevelBundleTimers()
	{
		if(ControllerBundles._pInstance == null)
		{
			return;
		}
    }

	/// <summary>
	/// Copies the controller's remaining-time string into the label each frame.
	/// </summary>
	private void UpdateDailyOfferTimer()
	{
		if (_dailyOfferTimer != null)
		{
			_dailyOfferTimer.text = ControllerDailyOffer._pTimeTillExpire;
		}
	}

    /// <summary>
    /// Purchases the cached offer. The spinner is shown before the request and hidden first in the
    /// callback, whatever the outcome. On success, it plays a sound, starts a gem effect at the
    /// button's screen position, reports analytics, tells the controller to drop the offer and
    /// flags the removal animation. On failure, it plays only the failure sound.
    /// </summary>
    public void BtnOnDailyOfferPurchase()
    {
		if (ControllerIAP._pInstance == null)
		{
			return;
		}

		if (_currentDailyOffer == null)
		{
			return;
		}

        if (_dailyOfferButtonAnim != null)
        {
            _dailyOfferButtonAnim.Rewind();
            _dailyOfferButtonAnim.Play();
        }
        
        ShowLoadingSpinner();

        ControllerIAP._pInstance.MakePurchase(_currentDailyOffer._pProductId, (bool success) =>
        {
            HideLoadingSpinner();
            
            if (success == true)
            {
                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0, null);
                }

                if (ScreenInRoom._pInstance != null)
                {
                    Vector2 position = RectTransformUtility.WorldToScreenPoint(_uiCamera, _dailyOfferButtonAnim.gameObject.transform.position);
                    ScreenInRoom._pInstance.CreateUIRewardFX(position, ScreenInRoom.eUIRewardType.GEMS, 1f);
                }

                // Analytics reads the product id before the cached offer is cleared below, so this
                // order matters.
                AnalyticsManager.OnPremiumShopPurchaseAdded(_currentDailyOffer._pProductId);

                ControllerDailyOffer._pInstance.RemoveCurrentOffer();
                _currentDailyOffer = null;
                _removeDailyOffer = true;
            }
            else
            {
                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0, null);
                }
            }
            
        });
	}

    /// <summary>
    /// On success, three reward effects (gems, coins and gold gift) start from the button's screen
    /// position, with last arguments of 0.5, 1 and 1.5. Analytics is then reported and the panel's
    /// removal animation is flagged.
    /// </summary>
    public void BtnOnMembershipPurchase()
    {
        if (ControllerIAP._pInstance == null)
        {
            return;
        }

        if (_subscriptionButtonAnim != null)
        {
            _subscriptionButtonAnim.Rewind();
            _subscriptionButtonAnim.Play();
        }

        ShowLoadingSpinner();

        ControllerIAP._pInstance.MakePurchase(GameData._pInstance._pMembershipProductId, (bool success) =>
        {
            HideLoadingSpinner();

            if(success == true)
            {
                if(SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0, null);
                }

                if (ScreenInRoom._pInstance != null)
                {
                    Vector2 position = RectTransformUtility.WorldToScreenPoint(_uiCamera, _subscriptionButtonAnim.gameObject.transform.position);
                    ScreenInRoom._pInstance.CreateUIRewardFX(position, ScreenInRoom.eUIRewardType.GEMS, 0.5f);
                    ScreenInRoom._pInstance.CreateUIRewardFX(position, ScreenInRoom.eUIRewardType.COINS, 1f);
                    ScreenInRoom._pInstance.CreateUIRewardFX(position, ScreenInRoom.eUIRewardType.GOLDGIFT, 1.5f);
                }

                AnalyticsManager.OnPremiumShopPurchaseAdded(GameData._pInstance._pMembershipProductId);

                _removeSubscription = true;
            }
            else
            {
                if(SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0, null);
                }
            }
        });
    }

    /// <summary>
    /// Always marks the back press as handled, so it never reaches other handlers. A press while
    /// already exiting does nothing.
    /// </summary>
    protected override void OnDeviceBackButtonPressed(ref bool isHandled)
    {
        isHandled = true;

        //  disable hardware back button on FTUE because it skips close animation
        if(ControllerFtue._pFtueStage == ControllerFtue.eFtueStage.SHOP_PREMIUM)
        {
            return;
        }

        if (_exiting == false)
        {
            BtnOnClose();
        }
    }
    
    /// <summary>
    /// Ignored while either removal animation plays. Otherwise it clears the new-content flags on
    /// both controllers and takes the delay returned for the close button animation as the wait
    /// before the fade-out. It then sets the exiting flag that Update acts on.
    /// </summary>
    public void BtnOnClose()
    {
        if (_dailyOfferAnim != null && _dailyOfferAnim.isPlaying)
        {
            return;
        }

        if (_subscriptionAnim != null && _subscriptionAnim.isPlaying)
        {
            return;
        }

        if (ControllerBundles._pInstance != null)
        {
            ControllerBundles._pInstance._pNewLevelBundle = false;
        }

        if (ControllerDailyOffer._pInstance != null)
        {
            ControllerDailyOffer._pInstance._pNewDailyOffer = false;
        }

        _fadeDelay = PlayButtonAnimation(_closeButtonAnim);
        CloseScreen();

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiBack", 0, null);
        }
    }
    
    private void CloseScreen()
    {
        _exiting = true;
    }

    /// <summary>
    /// Clears the singleton whichever instance is destroyed, and detaches the midnight handler only
    /// while the daily offer controller exists.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance != null)
        {
            _instance = null;
        }

        if (ControllerDailyOffer._pInstance != null)
        {
            ControllerDailyOffer._OnMidnight -= OnMidnight;
        }
    }

    /// <summary>
    /// Shows the purchase spinner as a popup overlay when it exists.
    /// </summary>
    public void ShowLoadingSpinner()
    {
        if (Screen_PurchaseSpinner._pInstance != null)
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay(Screen_PurchaseSpinner._pInstance);
        }
    }

    /// <summary>
    /// Ends the spinner only when it exists and is showing.
    /// </summary>
    public void HideLoadingSpinner()
    {
        if (Screen_PurchaseSpinner._pInstance != null && Screen_PurchaseSpinner._pInstance._pIsShowing)
        {
            Screen_PurchaseSpinner._pInstance.EndFlow();
        }
    }

    /// <summary>
    /// Plays a select sound and asks the IAP controller to restore purchases. Does nothing when
    /// there is no controller.
    /// </summary>
    public void BtnOnRestorePurchases()
    {
        if (ControllerIAP._pInstance == null)
        {
            return;
        }

        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX("GuiSelect", 0, null);
        }

        ControllerIAP._pInstance.RestorePurchases();
    }

    /// <summary>
    /// Hidden when the bundle controller marks the gold statue bundle as purchased or the totem is
    /// active, and otherwise shown and set up. The three product checks that follow run afterwards
    /// and hide the slot if any of those products is purchased, overriding the earlier show.
    /// </summary>
    private void RefreshGoldStatueBundleSlotVisibility()
    {
        if (_goldStatueBundleSlot == null)
        {
            return;
        }

        if (ControllerBundles._pInstance._pIsGoldStatueBundlePurchased == true
            || ControllerTotem._pTotemActive == true)
        {
            _goldStatueBundleSlot.gameObject.SetActive(false);
        }
        else
        {
            _goldStatueBundleSlot.gameObject.SetActive(true);

            _goldStatueBundleSlot.Setup();
        }

        if (PrinoLix.Purchasing.PurchaseFacade._pInstance.IsPurchased(GameData._pInstance._bundles._pGoldStatueBundle1ProductId))
        {
            _goldStatueBundleSlot.gameObject.SetActive(false);
        }

        if (PrinoLix.Purchasing.PurchaseFacade._pInstance.IsPurchased(GameData._pInstance._bundles._pGoldStatueBundle2ProductId))
        {
            _goldStatueBundleSlot.gameObject.SetActive(false);
        }

        if (PrinoLix.Purchasing.PurchaseFacade._pInstance.IsPurchased(GameData._pInstance._bundles._pGoldStatueBundle3ProductId))
        {
            _goldStatueBundleSlot.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Registers a SHOP debug menu whose SHOW button opens this screen as a popup overlay when it
    /// is not already showing.
    /// </summary>
    private void AddDebugMenu()
    {
        MirevexDebugMenu screenShopDebugMenu = new MirevexDebugMenu("SHOP");
        screenShopDebugMenu.AddButton(new MirevexDebugMenuButton(screenShopDebugMenu, "SHOW", () =>
        {
            if (!_pIsShowing)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(this);
            }
        }));
        MirevexDebugMenuManager.RegisterRootDebugMenu(screenShopDebugMenu);
    }
}
