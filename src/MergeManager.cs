using System;
using System.Collections.Generic;
using GameSparks.Api.Requests;
using UnityEngine;
using UnityEngine.UI;
using PrinoLix.Ads;
using PrinoLix;
using PrinoLix.Analytics;
using TMPro;

public class MergeManager : MonoBehaviour
{
    #region Public Variables
    //Object Links
    [Header("Object Links")]
    public Transform _mergeSlotParent;
    public GameObject _mergeSlotPrefab;
    public Image _quickBuyMonsterIcon;
    public Image _quickBuyCoinIcon;
    public Image _quickBuyLevelLabelFG;
    public Image _quickBuyLevelLabelBG;
    public TextMeshProUGUI _quickbuyLevelText;
    public Button _quickPurchaseBtn;
    public Animation _quickBuyAnim;
    public MergeSlot _cloneSlot;
    public float _fastGiftTimer = 4;
    // Sprites for the different states of the _gameBoard slot
    [Header("Slot Sprites")]
    public Sprite _slotEmptySprite;
    public Sprite _slotFullSprite;
    public Sprite _slotInPlaySprite;
    public Sprite _slotLockedSprite;
    public Sprite _slotSubscriptionSprite;

    [Header("Gift Sprites")]
    public Sprite _giftSprite;
    public Sprite _giftPurchaseSprite;
    public Sprite _giftPremiumSprite;
    public Sprite _giftMegaSprite;
    public Sprite _giftAdSprite;

    [Header("Merge Animation Settings")]
    public float _iconMergeTime;
    public AnimationCurve _iconMergeYPosition;
    public AnimationCurve _iconMergeYScale;
    public AnimationCurve _iconMergeXScale;

    [Header("Gift Fall Animation Settings")]
    public float _giftFallTime;
    public AnimationCurve _giftFallYPosition;
    public AnimationCurve _giftFallYScale;
    public AnimationCurve _giftFallXScale;
    public AnimationCurve _giftFallAlpha;

    public float _giftCounter;
    public float _giftCounterMax;

    public float _fastGiftCounter = 0;
    
    public bool _rewardDoubleAds = false;

    // Raised when a gift has been placed in a merge slot
    public static Action<MergeSlot> _OnGiftCreated;
    // Raised when a quick purchase has been made
    public static Action _OnQuickPurchaseMade;
    // Raised when a nom has been gained
    public static Action _OnNomGained;
    // Raised when a nom has been purchased
    public static Action _OnNomPurchased;
    #endregion

    #region Private Variables
    // Reference to the MergeSlot being dragged.
    private MergeSlot _draggedSlot;

    private static MergeManager _instance;
    // Is the player dragging a slot?
    private bool _dragging;
    private float _giftAdCounter;
    private const int NUM_SLOTS_FULL_GRID = 15;
    private const int NUM_SLOTS_MINIMUM = 4;

    // The list of statically created mergeslots.
    private List<MergeSlot> _mergeSlots;

    // The queue of gifts that need to be rewarded
    private Queue<BankedGift> _bankedGifts = new Queue<BankedGift>();

    // The dictionary that stores the purchase count for each nommie level
    private Dictionary<int, int> _monsterPurchaseCount = new Dictionary<int, int>();

    // The dictionary that stores the merge count for each nommie level
    private Dictionary<int, int> _monsterMergeCount = new Dictionary<int, int>();

    // The selected nommies in-room oscillating scale value
    private float _selectorScaleCounter = 0;
    private float _selectorScale;

    private int? _shopPurchaseWithCoinsCount = null;
    private int? _shopVisitCount = null;

    // The PlayerPrefs monster dictionaries are stored as "level!count~level!count~"
    private const string DEBUG_LOG_PREFIX = "MergeManager - ";
    private const string SAVE_KEY_NOM_COUNT = "MCT";
    private const string SAVE_KEY_NOM_MERGE = "MMG";
    private const string SAVE_KEY_NOM_DISCOVER = "MDV";
    private const string SAVE_KEY_MERGE_SLOT = "MS";
    private const string SAVE_KEY_SHOP_PURCHASE_WITH_COINS_COUNT = "MSPC";
    private const string SAVE_KEY_SHOP_VISIT_COUNT = "MSVC";
    private const string SAVE_KEY_LAST_SESSION = "MM_LS";
    private const string SAVE_KEY_BANKED_GIFTS = "MM_BG";
    // The length of time (in seconds) we should wait before calculating offline gifts after foregrounding
    private const float OFFLINE_GIFT_DELAY_CHECK = 1;
    private const float OFFLINE_EARNINGS_BASE_HOURS = 1;
    // The current quick purchase nom level
    private int _currentQuickPurchaseLevel = 0;
    // Should we calculate the offline free gifts after backgragounding the application?
    private bool _calculateOfflineFreeGiftsAfterBackgrounding = false;
    // A timer for delaying the free gift calculation on foregrounding
    private float _calculateOfflineGiftsTimer;
    private double _offlineEarnings;
    // Are we pausing for a full screen ad?
    private bool _isPausingForAd;
    // The number of premium slots
    private const int PREMIUM_SLOT_COUNT = 5;

    private GameData _gameData;
    private GameBoard _gameBoard;
    // The slot an ad gift should be placed in
    private MergeSlot _giftAdMergeSlot;
    // The controller for start up idle reminders
    private ControllerMergeReminder _mergeReminder;
    #endregion

    #region Public Properties
    public static MergeManager _pInstance { get { return _instance; } }
    public int _pMergeSlotCount { get { return (_mergeSlots != null) ? _mergeSlots.Count : 0; } }
    public bool _pSetUp { get { return (_mergeSlots != null); } }
    public int _pTotalBankedGifts { get { return _bankedGifts.Count; } }
    public int _pTotalFreeSlots
    {
        get
        {
            return _mergeSlots.FindAll(x => x._state == MergeSlot.eMergeSlotState.EMPTY).Count;
        }
    }
    public bool _pDragging
    {
        get { return _dragging; }
        set { _dragging = value; }
    }
    public MergeSlot _pDraggedSlot
    {
        get { return _draggedSlot; }
        set { _draggedSlot = value; }
    }
    public float _pSelectorScale { get { return _selectorScale; } }
    public bool _pCanMakeQuickPurchase
    {
        get
        {
            return (ControllerCurrency._pCoins >= GetPurchaseCost(_currentQuickPurchaseLevel)) && IsThereFreeMergeSlot();
        }
    }
    public int _pMonstersInInventory
    {
        get
        {
            if (_mergeSlots == null)
            {
                return 0;
            }
            MergeSlot slot;
            int _count = 0;
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                slot = _mergeSlots[i];
                if (slot != null)
                {
                    if (slot._state == MergeSlot.eMergeSlotState.FULL || slot._state == MergeSlot.eMergeSlotState.GIFT)
                    {
                        _count++;
                    }
                }
            }
            return _count;
        }
    }
    public bool _pGiftAdActive
    {
        get
        {
            if (_mergeSlots == null)
            {
                return false;
            }
            MergeSlot slot = null;
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                slot = _mergeSlots[i];
                if (slot != null)
                {
                    if (slot._state == MergeSlot.eMergeSlotState.GIFT && slot._pGiftType == MergeSlot.eGiftType.AD)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
    public int _pMonstersInPlay
    {
        get
        {
            if (_mergeSlots == null)
            {
                return 0;
            }
            int _count = 0;
            MergeSlot slot;
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                slot = _mergeSlots[i];
                if (slot != null)
                {
                    if (slot._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        _count++;
                    }
                }
            }
            return _count;
        }
    }
    public int _pShopPurchaseWithCoinsCount
    {
        get
        {
            if (_shopPurchaseWithCoinsCount == null)
            {
                _shopPurchaseWithCoinsCount = PlayerPrefs.GetInt(SAVE_KEY_SHOP_PURCHASE_WITH_COINS_COUNT, 0);
            }
            return _shopPurchaseWithCoinsCount.Value;
        }
        private set
        {
            // A null cache counts as a change, so the first assignment always saves.
            if (_shopPurchaseWithCoinsCount == null || _shopPurchaseWithCoinsCount.Value != value)
            {
                _shopPurchaseWithCoinsCount = value;
                PlayerPrefs.SetInt(SAVE_KEY_SHOP_PURCHASE_WITH_COINS_COUNT, _shopPurchaseWithCoinsCount.Value);
            }
        }
    }
    public int _pShopVisitCount
    {
        get
        {
            if (_shopVisitCount == null)
            {
                _shopVisitCount = PlayerPrefs.GetInt(SAVE_KEY_SHOP_VISIT_COUNT, 0);
            }
            return _shopVisitCount.Value;
        }
        private set
        {
            if (_shopVisitCount == null || _shopVisitCount.Value != value)
            {
                _shopVisitCount = value;
                PlayerPrefs.SetInt(SAVE_KEY_SHOP_VISIT_COUNT, _shopVisitCount.Value);
            }
        }
    }
	public float _pGiftAdCounter
	{
		get{ return _giftAdCounter; }
		set{ _giftAdCounter = value; }
	}
    public List<MergeSlot> _pMergeSlots
    {
        get { return _mergeSlots; }
    }
    public MergeSlot _pGiftAdMergeSlot
    {
        set { _giftAdMergeSlot = value; }
    }
    #endregion

    #region Unity Callbacks
    void Start()
    {
        _gameData = GameData._pInstance;
        _gameBoard = GameBoard._pInstance;

        _mergeSlots = new List<MergeSlot>();
        _cloneSlot.gameObject.SetActive(false);

        MergeSlot[] _slots = GetComponentsInChildren<MergeSlot>();

        // A full grid is the default. When the player level feature is on, the count comes from
        // the player level, but never fewer than NUM_SLOTS_MINIMUM.
        int iTo = NUM_SLOTS_FULL_GRID;

        if (!GameData._pInstance._pUsePlayerLevelFeature)
        {
            iTo = NUM_SLOTS_FULL_GRID;
        }
        else
        {
            // Cap the number of base slots based on the player level
            int _desiredBaseSlots = ControllerPlayerLevel._pInstance._pTotalMergeSlotCount;
            iTo = Mathf.Max(NUM_SLOTS_MINIMUM, _desiredBaseSlots);
        }

        // Initialise the merge slots
        for (int i = 0; i < iTo; i++)
        {
            MergeSlot _slot = null;
            // Slots already in the hierarchy are reused first. Extra ones are cloned, and
            // AddNewMergeSlot returns null once the grid holds NUM_SLOTS_FULL_GRID slots.
            if (i < _slots.Length)
            {
                _slot = _slots[i];
                _slot._state = MergeSlot.eMergeSlotState.EMPTY;
                _slot._monsterIndex = -1;
                _slot._premiumSlotIndex = IndexToPremiumSlotIndex(i);
                _slot.Initialise();
                _mergeSlots.Add(_slot);
            }
            else
            {
                _slot = AddNewMergeSlot();
            }

            // store state on first run only
            if (!PlayerPrefs.HasKey(SlotNumberToPrefsKey(i)))
            {
                StoreMergeSlot(_slot);
            }
        }
        // On the first game with FTUE inactive, a level-0 nom is seeded. It runs before the
        // restore, so the seeded record is then read back.
        if (GameBoard._pFirstGame)
        {
            FTUEDisabledInitCheck();
        }

        // Restore has to follow slot creation, because GetSlotIndex depends on the list order.
        // Banked gifts are restored before the offline calculation, which subtracts their count.
        RestoreAllMergeSlots();
        RestoreBankedGifts();
        CalculateOfflineFreeGifts();
        AddDebugMenu();
    }

    // Create a new slot instance and parent it to the grid
    public MergeSlot AddNewMergeSlot()
    {
        if (_mergeSlots == null)
        {
            _mergeSlots = new List<MergeSlot>();
        }
        // Returns null once the grid is full, so callers must check the result.
        if (_mergeSlots.Count >= NUM_SLOTS_FULL_GRID)
        {
            return null;
        }
        GameObject _newSlotGO = (GameObject)GameObject.Instantiate(_cloneSlot.gameObject);
        MergeSlot _slot = _newSlotGO.GetComponent<MergeSlot>();

        _newSlotGO.SetActive(true);

        // Passing false for worldPositionStays keeps the local layout the clone was built with,
        // instead of its world position.
        _slot.transform.SetParent(_cloneSlot.transform.parent, false); // this enables us to set a different sibling order, so clone slot is at the top
        _slot._state = MergeSlot.eMergeSlotState.EMPTY;
        _slot._monsterIndex = -1;
        _slot._premiumSlotIndex = IndexToPremiumSlotIndex(_mergeSlots.Count);
        _slot.Initialise();
        _mergeSlots.Add(_slot);

        // Setup the cost if necessary
        if ((_slot._premiumSlotIndex) >= 0)
        {
            if (_slot._premiumSlotIndex == 0)
            {
                _slot._cost = GameData._pInstance._pLockedSlot1;
            }
            else if (_slot._premiumSlotIndex == 1)
            {
                _slot._cost = GameData._pInstance._pLockedSlot2;
            }
            else if (_slot._premiumSlotIndex == 2)
            {
                _slot._cost = GameData._pInstance._pLockedSlot3;
            }
            else if (_slot._premiumSlotIndex == 3)
            {
                _slot._cost = GameData._pInstance._pLockedSlot4;
            }
            else if (_slot._premiumSlotIndex == 4)
            {
                _slot._cost = GameData._pInstance._pLockedSlot5;
            }

            // Set the locked state if the game does not have this slot unlocked
            if (GameBoard._pInstance != null)
            {
                if (_slot._premiumSlotIndex >= GameBoard._pInstance._pPremiumSlotsUnlocked)
                {
                    _slot._state = MergeSlot.eMergeSlotState.LOCKED;
                }
            }
        }

        // The name ends in the new list count. SetDraggedSlot finds slots by name, so names must
        // stay unique.
        _slot.name = "MergeSlot " + _mergeSlots.Count.ToString();

        return _slot;
    }

    void OnEnable()
    {
        if (_pSetUp)
        {
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                MergeSlot _slot = _mergeSlots[i];
                if (_slot != null)
                {
                    if (_slot._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        _slot.PutNommieInPlay();
                    }
                }
            }
        }
    }

    void Awake()
    {
        _instance = this;
        _dragging = false;
        SetGiftWaitTime();
        SetGiftAdWaitTime();
        RestoreNomPurchaseCountDictionary();
        RestoreNomMergeCountDictionary();
        _mergeReminder = new ControllerMergeReminder(this);
        ScreenOfflineEarnings._OnRewardsClaimed += OnOfflineEarningsClaimed;
    }

    void OnDestroy()
    {
        ScreenOfflineEarnings._OnRewardsClaimed -= OnOfflineEarningsClaimed;
    }

    void Update()
    {
        float _dt = Time.deltaTime;

        if (_calculateOfflineFreeGiftsAfterBackgrounding)
        {
            // If we are back from backgrounding the application, wait a number of seconds to ensure we have resolved a possible ad state change, before resolving offline gift calculations
            _calculateOfflineGiftsTimer += _dt;
            if (_calculateOfflineGiftsTimer >= OFFLINE_GIFT_DELAY_CHECK)
            {
                CalculateOfflineFreeGifts();
                _calculateOfflineFreeGiftsAfterBackgrounding = false;
            }
        }
        RewardBankedGifts();
        DropGiftLogic(_dt);
        UpdateQuickPurchase();
        if (_mergeSlots != null)
        {
            if (_mergeSlots.Count > 0)
            {
                // Slots are updated from last to first.
                for (int i = _mergeSlots.Count - 1; i >= 0; i--)
                {
                    _mergeSlots[i].DoUpdate(_dt);
                }
            }
        }
        // update the controller for start up idle reminders
        if (_mergeReminder != null)
        {
            _mergeReminder.Update();
        }

        // Update the oscillating selection ring scale by applying the current scale to any selected nom in room
        _selectorScaleCounter = MathProject.Repeat(_selectorScaleCounter + _dt * 8, Mathf.PI * 2);
        // The sine wave gives a scale between 0.87 and 0.93, centred on 0.9. The counter wraps at
        // 2π so the float never grows without bound.
        _selectorScale = (Mathf.Sin(_selectorScaleCounter) + 1) * 0.03f + 0.9f;
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // The ad flag is recorded when pausing. On resume it decides whether offline gifts and
            // banked-gift restore run, so an ad break does not count as time away.
            _isPausingForAd = AdFacade._pInstance != null && AdFacade._pInstance._pIsShowingFullScreenAd; ;
            SessionEnd();
        }
        else
        {
            if (!_isPausingForAd)
            {
                // Restore banked gifts
                RestoreBankedGifts();

                // Set up the calculation for offline merge slot gift calculation timing
                _calculateOfflineGiftsTimer = 0;
                _calculateOfflineFreeGiftsAfterBackgrounding = true;
            }
        }
    }

    public void OnApplicationQuit()
    {
        SessionEnd();
    }
    #endregion

	public void ResetSubscriptionSlots()
	{
		// This acts on the last two slots. It needs at least two slots, or the start index goes
		// negative.
		for (int i = _mergeSlots.Count - 2; i < _mergeSlots.Count; i++)
		{
			if(_mergeSlots[i] != null)
			{
				if(_mergeSlots[i]._pHasCreature || _mergeSlots[i]._state == MergeSlot.eMergeSlotState.GIFT)
				{
					// A slot holding a creature or a gift has it banked as a FREE gift before the
					// slot is turned into a subscription slot (an empty, locked or subscription
					// slot holds none). The gift type stored is FREE whatever the original was.
					BankGift(MergeSlot.eGiftType.FREE, _mergeSlots[i]._monsterIndex, eEventReasonNomCreate.NULL, eEventPlacementNewNom.NULL);
				}
				
			}
		}
		
		SetSubscriptionSlots();
	}

    // Get the max monster level for nom purchasing
    public int MaxMonsterLevel()
    {
        if (_gameData != null)
        {
            return _gameData._monsterData._pMonsters.Length - 1;
        }
        return 0;
    }

    // Reset the struct back to null
    public void ResetDraggedSlot()
    {
        _draggedSlot = null;
    }

    // Set the actively dragged slot to the MergeSlot game object with the matching name
    public void SetDraggedSlot(string SlotName)
    {
        _draggedSlot = null;
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            MergeSlot _slot = _mergeSlots[i];
            if (_slot != null)
            {
                if (_slot.name == SlotName)
                {
                    _draggedSlot = _slot;
                    break;
                }
            }
        }
    }

    // Give the specified number of crates to the player as free gifts
    public bool GiveCrates(int amount, MergeSlot.eGiftType type, eEventReasonNomCreate reason, eEventPlacementNewNom screen)
    {
        bool _notBanked = false;
        int _monsterLevel = ControllerLevel._pMonsterLevelGiftChest;
        for (int i = 0; i < amount; i++)
        {
            _monsterLevel = ControllerLevel._pMonsterLevelGiftChest;

            if (type == MergeSlot.eGiftType.FREE)
            {
                _monsterLevel = ControllerLevel._pMonsterLevelGiftRegular;
            }
            else if (type == MergeSlot.eGiftType.MEGA)
            {
                // Mega gifts are two levels below the highest level seen, with a floor of 0.
                _monsterLevel = Mathf.Max(0, ControllerLevel._pHighestMonsterIndexSeen - 2);
            }

            bool _result = CreateGift(type, _monsterLevel, reason, screen);
            if (!_notBanked && _result)
            {
                _notBanked = true;
            }
        }
        return _notBanked;
    }
    // Give the specified number of crates to the player as free gifts
    public bool GiveTimedChestCrates(int amount, eEventReasonNomCreate paymentMethod)
    {
        bool _notBanked = false;
        int _monsterLevel = ControllerLevel._pMonsterLevelGiftChest;
        for (int i = 0; i < amount; i++)
        {
            _monsterLevel = Mathf.Max(0, ControllerLevel._pHighestMonsterIndexSeen - 2); ;

            bool _result = CreateGift(MergeSlot.eGiftType.MEGA, _monsterLevel, paymentMethod, eEventPlacementNewNom.DAILY_CHEST);
            if (!_notBanked && _result)
            {
                _notBanked = true;
            }
        }
        return _notBanked;
    }

    public bool IsThereFreeMergeSlot()
    {
        // Free slots are first reserved for banked gifts. With 3 empty slots and 3 banked gifts,
        // there is no room.
        if (_pTotalFreeSlots == 0)
        {
            return false;
        }
        if (_pTotalFreeSlots - _pTotalBankedGifts > 0)
        {
            return true;
        }
        return false;
    }

    // Purchase quick purchase nommie from the shop and try to merge it if possible, otherwise put it in their inventory
    public void QuickPurchase()
    {
        // Only run the method if the player has permissions for the feature
        if (!GameFeaturePermissions.CheckPermission(eFeature.QUICK_PURCHASE))
        {
            return;
        }

        // Check we have enough coins and a free slot
        bool _coinsOk = ControllerCurrency._pCoins >= GetPurchaseCost(_currentQuickPurchaseLevel);
        bool _slotOk = IsThereFreeMergeSlot();

        // If we can afford and place the nommie forage it and deduct the cost
        if (_coinsOk && _slotOk)
        {
            double _cost = GetPurchaseCost(_currentQuickPurchaseLevel);
            // Coins are taken only after the gift is created. CreateGift also returns true when
            // the gift is banked, so a banked purchase is charged too.
            if (CreateGift(MergeSlot.eGiftType.PURCHASED, _currentQuickPurchaseLevel, eEventReasonNomCreate.SOFT_CURRENCY, eEventPlacementNewNom.QUICK_BUY))
            {
                // Deduct the coins spent on the nom
                ControllerCurrency.CoinsRemove(_cost, eEventReasonCurrencySoftSpend.NOMMIES);

                // Increment the purchase count.
                IncreaseNomPurchaseCount(_currentQuickPurchaseLevel, 1);

                // Let anyone listenting know that we purchased a nom from the shop
                if (_OnQuickPurchaseMade != null)
                {
                    _OnQuickPurchaseMade();
                }
                
                if(_quickBuyAnim != null)
                {
                    _quickBuyAnim.Play();
                }

                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess", 0f, null, null, "SoundSpawnBehaviourBase");
                }
            }
            else
            {
                if (SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0f, null, null, "SoundSpawnBehaviourBase");
                }
            }

            HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
        }
        else
        {
            if (SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail", 0f, null, null, "SoundSpawnBehaviourBase");
            }
            if (!_coinsOk)
            {
                AnalyticsManager.OnCoinsLacking(GetPurchaseCost(_currentQuickPurchaseLevel), eEventReasonCurrencySoftSpend.NOMMIES);
            }
        }
    }

    // Purchase nommie from the shop and try to merge it if possible, otherwise put it in their inventory
    public bool ShopPurchaseWithCoins(int monsterLevel)
    {
        if (_gameBoard == null || _gameData == null)
        {
            return false;
        }

        double coinCost = GetPurchaseCost(monsterLevel);
        if (CreateGift(MergeSlot.eGiftType.PURCHASED, monsterLevel, eEventReasonNomCreate.SOFT_CURRENCY, eEventPlacementNewNom.SHOP))
        {
            // Deduct the coins spent on the nom
            ControllerCurrency.CoinsRemove(coinCost, eEventReasonCurrencySoftSpend.NOMMIES);

            // Increment the purchase count.
            IncreaseNomPurchaseCount(monsterLevel, 1);
            // The setter only writes to PlayerPrefs when the value changes. The getter loads the
            // count lazily on first use.
            _pShopPurchaseWithCoinsCount++;

            return true;
        }
        return false;
    }

    // Purchase nommie from the shop with dust
    public bool ShopPurchaseWithDust(int monsterLevel)
    {
        if (_gameData == null || _gameBoard == null)
        {
            return false;
        }

        int dustCost = _gameData.GetMonsterDustCost(monsterLevel);
        if (CreateGift(MergeSlot.eGiftType.PURCHASED, monsterLevel, eEventReasonNomCreate.SOFT_CURRENCY, eEventPlacementNewNom.SHOP))
        {
            // Deduct the dust spent on the nom
            ControllerCurrency.DustsRemove((ulong)dustCost, eEventReasonCurrencySoftSpend.NOMMIES);

            // Increment the purchase count.
            IncreaseNomPurchaseCount(monsterLevel, 1);

            return true;
        }
        return false;
    }

    // Purchase nommie from the shop with gems
    public bool ShopPurchaseWithGems(int monsterLevel)
    {
        if (_gameData == null || _gameBoard == null)
        {
            return false;
        }

        int gemCost = _gameData.GetMonsterGemCost(monsterLevel);
        if (CreateGift(MergeSlot.eGiftType.PURCHASED, monsterLevel, eEventReasonNomCreate.HARD_CURRENCY, eEventPlacementNewNom.SHOP))
        {
            // Deduct the gems spent on the nom
            ControllerCurrency.GemsRemove((ulong)gemCost, eEventReasonCurrencyHardSpend.NOMMIES);

            // Increment the purchase count.
            IncreaseNomPurchaseCount(monsterLevel, 1);

            return true;
        }
        return false;
    }

    // For watch ad, reward nom, either gold or regular
    public bool ShopRewardNom(int monsterLevel, bool gold = false)
    {
        if (CreateGift(gold ? MergeSlot.eGiftType.MEGA : MergeSlot.eGiftType.AD, monsterLevel, eEventReasonNomCreate.ADS, eEventPlacementNewNom.SHOP))
        {
            return true;
        }
        return false;
    }

    // Reward a nom from a timed gift
    public bool TimedGiftRewardNom(int monsterLevel, eEventReasonNomCreate reason)
    {
        if (CreateGift(MergeSlot.eGiftType.PURCHASED, monsterLevel, reason, eEventPlacementNewNom.TIMED_GIFT))
        {
            return true;
        }
        return false;
    }

    // Get the coin cost for the nom given the number of times it has been purchased in the shop
    public double GetPurchaseCost(int monsterLevel)
    {
        float factor = 1f;

        if (_gameData != null)
        {
            factor = _gameData._purchaseCostIncrease;
        }

        // _gameData is dereferenced here even though the factor lookup above allowed it to be
        // null.
        double _cost = _gameData.GetMonsterBaseCost(monsterLevel);
        int _count = _monsterPurchaseCount.ContainsKey(monsterLevel) ? _monsterPurchaseCount[monsterLevel] : 0;
        // Cost grows geometrically with the purchase count for that level. With base 100, factor
        // 1.07 and 3 purchases, the cost is 100 × 1.07³ ≈ 122.5.
        double scaledCost = (_count == 0) ? _cost : _cost * Mathf.Pow(factor, _count);

        float _percent = _gameData.GetUpgradeAmount(Upgrade.eUpgradeType.DISCOUNT, ControllerUpgrades._pDiscountLevel);
        // The discount is a percentage taken off the scaled cost. A 10 percent discount turns
        // 122.5 into 110.25.
        return scaledCost - (scaledCost * _percent) / 100;
    }

    // Increase the nommie purchase count for the specified monster level
    public void IncreaseNomPurchaseCount(int monsterIndex, int increaseBy)
    {
        if (_monsterPurchaseCount.ContainsKey(monsterIndex))
        {
            int _count = _monsterPurchaseCount[monsterIndex];
            _count += increaseBy;
            _monsterPurchaseCount[monsterIndex] = _count;
        }
        else
        {
            _monsterPurchaseCount.Add(monsterIndex, increaseBy);
        }
        StoreNomPurchaseCountDictionary();
        if (increaseBy > 0)
        {
            if (_OnNomPurchased != null)
            {
                _OnNomPurchased();
            }
        }
    }

    // Get the nom total count for a given level
    public int GetNomPurchaseCount(int monsterLevel)
    {
        if (_monsterPurchaseCount.ContainsKey(monsterLevel))
        {
            return _monsterPurchaseCount[monsterLevel];
        }
        return 0;
    }

    // Get the full nommie purchase from merging history
    public int GetNomPurchaseCountTotal()
    {
        int _count = 0;
        Dictionary<int, int>.KeyCollection _keys = _monsterPurchaseCount.Keys;
        foreach (int _key in _keys)
        {
            _count += _monsterPurchaseCount[_key];
        }
        return _count;
    }
    // Increase the nommie merge count for the specified monster level
    public void IncreaseNomMergeCount(int monsterIndex, int increaseBy)
    {
        if (_monsterMergeCount.ContainsKey(monsterIndex))
        {
            int _count = _monsterMergeCount[monsterIndex];
            _count += increaseBy;
            _monsterMergeCount[monsterIndex] = _count;
        }
        else
        {
            _monsterMergeCount.Add(monsterIndex, increaseBy);
        }
        StoreNomMergeCountDictionary();
        if (increaseBy > 0)
        {
            if (_OnNomGained != null)
            {
                _OnNomGained();
            }
        }
    }

    // Get the nom total count for a given level
    public int GetNomMergeCount(int monsterLevel)
    {
        if (_monsterMergeCount.ContainsKey(monsterLevel))
        {
            return _monsterMergeCount[monsterLevel];
        }
        return 0;
    }

    // Get the full nommie purchase from merging history
    public int GetTotalNomMergeCount()
    {
        int _count = 0;
        Dictionary<int, int>.KeyCollection _keys = _monsterMergeCount.Keys;
        foreach (int _key in _keys)
        {
            int _value = 0;
            if(_monsterMergeCount.TryGetValue(_key, out _value))
            {
                _count += _value;
            }
        }
        return _count;
    }
    
    // Get the nom total count for a given level
    public int GetNomGainedCount(int monsterLevel)
    {
        int _total = GetNomMergeCount(monsterLevel) + GetNomPurchaseCount(monsterLevel);
        return _total;
    }

    public int GetInPlayCountByIndex(int monsterLevel)
    {
        int _count = 0;
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                if (monsterLevel != -1)
                {
                    if (_mergeSlots[i]._monsterIndex == monsterLevel && _mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        _count++;
                    }
                }
                else
                {
                    if (_mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        _count++;
                    }
                }
            }
        }
        return _count;
    }
    public int GetInPlayCountAny()
    {
        int _count = 0;
        if (_mergeSlots != null)
        {
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                if (_mergeSlots[i] != null)
                {
                    if (_mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        _count++;
                    }
                }
            }
        }
        else
        {
            return 0;
        }
        return _count;
    }
    
    // Restore the state for each merge slot from PlayerPrefs
    public void RestoreAllMergeSlots()
    {
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                RestoreMergeSlot(_mergeSlots[i]);
            }
        }
    }

    // Restore the state for an individual merge slot from PlayerPrefs
    public void RestoreMergeSlot(MergeSlot mergeSlot)
    {
        int _index = GetSlotIndex(mergeSlot);
		if (_index != -1)
        {
            string _key = SlotNumberToPrefsKey(_index);
            if (PlayerPrefs.HasKey(_key) && mergeSlot != null)
            {
                string _value = PlayerPrefs.GetString(_key);

                string[] _split = _value.Split(new char[] { '~' });

                bool _success = true;

                // A record must have exactly four '~' parts. Other records leave the slot as it
                // was and do not put a nom into play.
                if (_split.Length == 4)
                {
                    int _state;
                    if (int.TryParse(_split[0], out _state))
                    {
                        mergeSlot._state = (MergeSlot.eMergeSlotState)_state;
                        // A saved LOCKED state becomes EMPTY when premium slots are switched off.
                        if(mergeSlot._state == MergeSlot.eMergeSlotState.LOCKED)
                        {
                            if(!GameData._pInstance._pUsePremiumSlots)
                            {
                                mergeSlot._state = MergeSlot.eMergeSlotState.EMPTY;
                            }
                        }
                    }
                    else
                    {
                        Debug.LogWarning(DEBUG_LOG_PREFIX + "Could not restore _state from PlayerPrefs");
                        _success = false;
                    }

                    int _restoredMonLevel;
                    if (int.TryParse(_split[1], out _restoredMonLevel))
                    {
                        mergeSlot._monsterIndex = _restoredMonLevel;
                    }
                    else
                    {
                        Debug.LogWarning(DEBUG_LOG_PREFIX + "Could not restore _monsterLevel from PlayerPrefs");
                        _success = false;
                    }

                    int _restoredCost;
                    if (int.TryParse(_split[2], out _restoredCost))
                    {
                        mergeSlot._cost = _restoredCost;
                    }
                    else
                    {
                        Debug.LogWarning(DEBUG_LOG_PREFIX + "Could not restore _cost from PlayerPrefs");
                        _success = false;
                    }

                    int _restoredSlot;
                    // The fourth part is only checked for validity. The premium index is not
                    // restored from it.
                    if (!int.TryParse(_split[3], out _restoredSlot))
                    {
                        Debug.LogWarning(DEBUG_LOG_PREFIX + "Could not restore _slot from PlayerPrefs");
                        _success = false;
                    }
                }
                else
                {
                    _success = false;
                }

                if (_success)
                {
                    if (mergeSlot._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        mergeSlot.PutNommieInPlay();
                    }
                }
            }
            else //! Can happen after a subscription change
            {
                // There is no saved record for this index. Unless the slot is a subscription slot,
                // it is reset to an empty default with a recomputed premium index.
                if(mergeSlot._state != MergeSlot.eMergeSlotState.SUBSCRIPTION)
                {
                    mergeSlot._state = MergeSlot.eMergeSlotState.EMPTY;
                    mergeSlot._monsterIndex = -1;
                    mergeSlot._cost = 0;
                    mergeSlot._premiumSlotIndex = IndexToPremiumSlotIndex(_index);
                }
                
            }
        }
    }

    // Store the state for an individual merge slot to PlayerPrefs
    // Format: MS<index> = State~MonsterLevel~Cost~PremiumSlotIndex
    public void StoreMergeSlot(MergeSlot mergeSlot)
    {
        int _index = GetSlotIndex(mergeSlot);
        if (_index != -1)
        {
            string _key = SAVE_KEY_MERGE_SLOT + _index.ToString();
            string _value = string.Empty;

            // The stored numbers must match the enum values that restore casts back from: 0 empty,
            // 1 full or gift, 2 in play, 5 locked, 6 subscription. GIFT and any other state are
            // all saved as 1.
            int _state = -1;
            if (mergeSlot._state == MergeSlot.eMergeSlotState.EMPTY)
            {
                _state = 0;
            }
            else if (mergeSlot._state == MergeSlot.eMergeSlotState.INPLAY)
            {
                _state = 2;
            }
            else if (mergeSlot._state == MergeSlot.eMergeSlotState.LOCKED)
            {
                _state = 5;
            }
            else if (mergeSlot._state == MergeSlot.eMergeSlotState.SUBSCRIPTION)
            {
                _state = 6;
            }
            else
            {
                _state = 1;
            }
            _value += _state.ToString();
            _value += "~";

            int _nommieLevel = mergeSlot._monsterIndex;
            _value += _nommieLevel.ToString();
            _value += "~";

            _value += mergeSlot._cost.ToString(); 
            _value += "~";

            _value += mergeSlot._premiumSlotIndex.ToString(); 

            PlayerPrefs.SetString(_key, _value);
        }
    }

    // Initialise after ResetAll().
    private void InitialiseMergeSlots()
    {
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            _mergeSlots[i].ResetSlot();
            StoreMergeSlot(_mergeSlots[i]);
        }
    }

    // If the FTUE is disabled, set up a random nom in a Merge Slot
    private void FTUEDisabledInitCheck()
    {
        if (!ControllerFtue._pFtueActive)
        {
            // Picks a slot from those before the premium block. The upper bound of Random.Range
            // for ints is exclusive, so with 15 slots the index is 0 to 9; with fewer than 6 slots
            // the range is empty or negative.
            int _random = UnityEngine.Random.Range(0, _mergeSlots.Count - PREMIUM_SLOT_COUNT);
            // A slot is only seeded when the random index holds a non-null slot.
            if (_mergeSlots[_random] != null)
            {
                _mergeSlots[_random]._state = MergeSlot.eMergeSlotState.FULL;
                _mergeSlots[_random]._monsterIndex = 0;
                StoreMergeSlot(_mergeSlots[_random]);
            }
        }
    }

    // Clear, reset and re-init the MergeManager
    public void ResetAll()
    {
        SquadController.FreeAllCharacters();
        for (int i = 0; i < _mergeSlots.Count; i++)
            if (_mergeSlots[i] != null && _mergeSlots[i]._pGameMonster != null)
                GameObject.Destroy(_mergeSlots[i]._pGameMonster);

        // Delete the player prefs and initialise again
        PlayerPrefs.DeleteAll();
        if (_gameBoard != null)
        {
            _gameBoard.SetPlayerPrefsFirstGame();
        }
        if (_gameBoard != null)
        {
            _gameBoard.ResetAll();
        }
        if(ControllerAchievements._pInstance != null)
        {
            ControllerAchievements._pInstance.ResetAll();
        }
        PlayerPrefs.Save();

        // Runs after the wipe, so every slot is saved again as reset.
        InitialiseMergeSlots();

        SetGiftWaitTime();

        if (_monsterPurchaseCount != null)
        {
            _monsterPurchaseCount.Clear();
            StoreNomPurchaseCountDictionary();
        }

        if (_monsterMergeCount != null)
        {
            _monsterMergeCount.Clear();
            StoreNomMergeCountDictionary();
        }
    }

    // Generate a new merge game wait time or force it to the overridevalue if set.
    public void SetGiftWaitTime(float overrideValue = -1)
    {
        _giftCounter = 0;
        _fastGiftCounter = 0;
        // Only a positive override is used; 0 or below means a random wait. The ad version below
        // accepts 0 as an override.
        if (overrideValue > 0)
        {
            _giftCounterMax = overrideValue;
        }
        else
        {
            if (_gameData == null)
            {
                // Default wait times, in seconds, used before GameData is available.
                _giftCounterMax = 20;
            }
            else
            {
                _giftCounterMax = UnityEngine.Random.Range(_gameData._giftWaitTimeMin, _gameData._giftWaitTimeMax);
            }
        }
    }

    public RectTransform GetFirstSlotRectTrans()
    {
        if (!_pSetUp)
        {
            return null;
        }
        return _mergeSlots[0].GetComponent<RectTransform>();
    }

    // Generate a new gift wait time or force it to the overridevalue if set.
    public void SetGiftAdWaitTime(float overrideValue = -1)
    {
        // An override of 0 is allowed here and makes the ad gift due at once.
        if (overrideValue >= 0)
        {
            _giftAdCounter = overrideValue;
        }
        else
        {
            if (_gameData == null)
            {
                _giftAdCounter = 120;
            }
            else
            {
                _giftAdCounter = UnityEngine.Random.Range(_gameData._giftAdWaitTimeMin, _gameData._giftAdWaitTimeMax);
            }
        }
    }
    // Get the total earnings per second for all nommies in play
    public double GetTotalOfflineEarningsPerSecond()
    {
        double _earnings = 0;

        if (_mergeSlots != null)
        {
            MergeSlot _mergeSlot;
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                _mergeSlot = _mergeSlots[i];
                if (_mergeSlot != null)
                {
                    if (_mergeSlot._state == MergeSlot.eMergeSlotState.INPLAY)
                    {
                        if (_gameData != null)
                        {
                            double _slotEarnings = _gameData.GetMonsterOfflineEarningsPerSecond(_mergeSlot._monsterIndex);

                            float _rate = _gameData.GetUpgradeAmount(Upgrade.eUpgradeType.IDLE_GATHERING, ControllerUpgrades._pIdleGatheringLevel);
                            // The idle gathering upgrade adds a percentage per slot. 5 per second
                            // with a 20 percent rate gives 6 per second.
                            _earnings += _slotEarnings + (_slotEarnings * _rate) / 100;
                        }
                    }
                }
            }
        }
        return _earnings;
    }

    // Find the highest level nom waiting in a slot, just to encourage idling.
    public bool LookForIdleNoms(ref MergeSlot slotA)
    {
        int _nomLevel = -1;
        slotA = null;

        MergeSlot _slot;
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            _slot = _mergeSlots[i];
            if (_slot != null)
            {
                if (_slot._state == MergeSlot.eMergeSlotState.FULL)
                {
                    if (_slot._monsterIndex > _nomLevel)
                    {
                        slotA = _slot;
                        _nomLevel = _slot._monsterIndex;
                    }
                }
            }
        }

        return (slotA != null);
    }

    // Look for a possible merge between any two slots, starting from the lowest nom level
    public bool LookForPossibleMerges(ref MergeSlot slotA, ref MergeSlot slotB)
    {
        slotA = null;
        slotB = null;
        int _highestValidSlot = -1;

        // Scans upward from level 0 and returns the lowest level with two mergeable noms. The
        // variable name says highest, but it holds the lowest such level.
        for (int i = 0; i <= ControllerLevel._pHighestMonsterIndexSeen && i < GameData._pInstance._pMaxMonsterIndex; i++)
        {
            if (GetNumSlotsWithMergableNomes(i) >= 2)
            {
                _highestValidSlot = i;
                break;
            }
        }
        
        // If no nomies can be merged, return
        if (_highestValidSlot < 0)
        {
            return false;
        }
        GetMergableSlots(_highestValidSlot, ref slotA, ref slotB);

        return true;
    }

    // Find the slots holding the highest level noms that can be merged
    // Return value is the index of the noms found
    public int FindHighestIndexSlotsToMerge(ref List<MergeSlot> slots)
    {
        if (slots == null)
        {
            slots = new List<MergeSlot>();
        }
        else
        {
            slots.Clear();
        }

        if (_mergeSlots == null)
        {
            return -1;
        }

        // Scans downward from the highest level seen. The top level is skipped because nothing can
        // merge past MaxMonsterLevel.
        for (int i = ControllerLevel._pHighestMonsterIndexSeen; i >= 0; i--)
        {
            if (i < MaxMonsterLevel())
            {
                if (GetNumSlotsWithMergableNomes(i) >= 2)
                {
                    MergeSlot _slot;
                    for (int j = 0; j < _mergeSlots.Count; j++)
                    {
                        _slot = _mergeSlots[j];
                        if (_slot != null)
                        {
                            if (_slot._state == MergeSlot.eMergeSlotState.FULL || _slot._state == MergeSlot.eMergeSlotState.INPLAY)
                            {
                                if (_slot._monsterIndex == i)
                                {
                                    slots.Add(_slot);
                                }
                            }
                        }
                    }
                    return i;
                }
            }
        }
        return -1;
    }

    // Get the number of nomies of the same level in merge slots
    public int GetNumberOfNomsOfIndex(int index)
    {
        if (_mergeSlots == null)
        {
            return 0;
        }

        int _count = 0;
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                // GIFT slots are counted here, but not in the mergeable counts, which only use
                // FULL and INPLAY slots.
                if (_mergeSlots[i]._state == MergeSlot.eMergeSlotState.FULL || _mergeSlots[i]._state == MergeSlot.eMergeSlotState.GIFT || _mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                {
                    if (_mergeSlots[i]._monsterIndex == index)
                    {
                        _count++;
                    }
                }
            }
        }
        return _count;
    }

    // Record a visit to the shop screen for analytics tracking purposes
    public void OnVisitShop()
    {
        _pShopVisitCount++;
    }

    // Get the index of the merge slot
    public int GetSlotIndex(MergeSlot mergeSlot)
    {
        int _slotIndex = -1;

        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] == mergeSlot)
            {
                _slotIndex = i;
                break;
            }
        }
        return _slotIndex;
    }
    #region Private Functions


    // Take the slot number and convert it into a player prefs key
    private string SlotNumberToPrefsKey(int slotNumber)
    {
        return SAVE_KEY_MERGE_SLOT + slotNumber.ToString();
    }

    // Attempt to reward banked gifts
    private void RewardBankedGifts()
    {
        if (_bankedGifts == null)
        {
            return;
        }
        if (_bankedGifts.Count == 0)
        {
            return;
        }
        // Banked gifts wait until the room screen is current, so they only appear on the board.
        if (ScreenInRoom._pInstance != null && Facades<ScreenFacade>.Instance._pCurrentScreen != ScreenInRoom._pInstance)
        {
            return;
        }

        if (_pTotalFreeSlots > 0)
        {
            // Only one banked gift is released per frame. Each later frame drains another one
            // while the board is showing and slots are free.
            BankedGift _banked = _bankedGifts.Dequeue();
            // Passes the slot index saved at banking time. A gift restored from prefs has no index
            // and gets a random empty slot.
            CreateGift(_banked._pGiftType, _banked._pMonsterLevel, _banked._pReason, _banked._pPlacement, _banked._pAllocatedSlotIndex);
        }
    }

    // Set the subscription slot states
    private void SetSubscriptionSlots()
    {
        if(!GameData._pInstance._pMembershipIsAvailable)
        {
            return;
        }
        // The last two slots become subscription slots with no cost, and this is saved straight
        // away.
        for(int i = _mergeSlots.Count - 2; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                _mergeSlots[i]._state = MergeSlot.eMergeSlotState.SUBSCRIPTION;
                _mergeSlots[i]._cost = 0;
                StoreMergeSlot(_mergeSlots[i]);
            }
        }
    }
    // Get the number of slots with nomies matching the level that are not moving
    private int GetNumSlotsWithMergableNomes(int nomLevel)
    {
        if (_mergeSlots == null)
        {
            return 0;
        }
        int _count = 0;
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                if (_mergeSlots[i]._state == MergeSlot.eMergeSlotState.FULL || _mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                {
                    if (_mergeSlots[i]._monsterIndex == nomLevel)
                    {
                        _count++;
                    }
                }
            }
        }
        return _count;
    }

    // Get the slots with nomies matching the level that are not moving
    private void GetMergableSlots(int nomLevel, ref MergeSlot slotA, ref MergeSlot slotB)
    {
        slotA = null;
        slotB = null;

        if (_mergeSlots == null)
        {
            return;
        }
        
        for (int i = 0; i < _mergeSlots.Count; i++)
        {
            if (_mergeSlots[i] != null)
            {
                if (_mergeSlots[i]._state == MergeSlot.eMergeSlotState.FULL || _mergeSlots[i]._state == MergeSlot.eMergeSlotState.INPLAY)
                {
                    if (_mergeSlots[i]._monsterIndex == nomLevel)
                    {
                        if (slotA == null)
                        {
                            slotA = _mergeSlots[i];
                        }
                        else
                        {
                            slotB = _mergeSlots[i];
                            break;
                        }
                    }
                }
            }
        }
    }

    // Update the quick purchase button in the UI
    private void UpdateQuickPurchase()
    {
        UpdateNomLevelForQuickPurchaseButton();

        if (ScreenInRoom._pInstance != null)
        {
            // if the monster data is null just use previous colors shown.
            Color _levelLabelBGColor = (_gameData == null) ? _quickBuyLevelLabelBG.color : _gameData.GetMonsterColourBG(_currentQuickPurchaseLevel);
            Color _levelLabelFGColor = (_gameData == null) ? _quickBuyLevelLabelFG.color : _gameData.GetMonsterColour(_currentQuickPurchaseLevel);


            Color _mainTextColor = Color.white;

            bool _coinsEnough = ControllerCurrency._pCoins >= GetPurchaseCost(_currentQuickPurchaseLevel);
            Sprite _nomIconSprite = _gameData.GetMonsterIconSprite(_currentQuickPurchaseLevel);
            bool _isActive = false;
            bool _showWarning = false;
            float _buttonAlpha = 1;

            // Setup the label colors
            _levelLabelFGColor.a = 1;
            // An alpha above 1 makes this colour unequal to a stored colour with alpha 1. That
            // would fail the inequality check below on every frame and reassign the colour each
            // time.
            _levelLabelBGColor.a = 1.01f;
            _mainTextColor.a = 1;

            // The button starts non-interactable, and the branches below turn it back on. Each
            // assignment is guarded so the property is only written when its value actually
            // changes.
            if (_quickPurchaseBtn.interactable != false)
            {
                _quickPurchaseBtn.interactable = false;
            }

            if (_coinsEnough && IsThereFreeMergeSlot())
            {
                _isActive = true;
                _buttonAlpha = 1;
                if (_quickPurchaseBtn.interactable != true)
                {
                    _quickPurchaseBtn.interactable = true;
                }
                _showWarning = false;
            }
            else if (!IsThereFreeMergeSlot())
            {
                _isActive = false;
                _buttonAlpha = 0.6f;
                if (_quickPurchaseBtn.interactable != false)
                {
                    _quickPurchaseBtn.interactable = false;
                }
                _showWarning = false;
            }
            else
            {
                _isActive = true;
                _buttonAlpha = 0.6f;
                if (_quickPurchaseBtn.interactable != true)
                {
                    _quickPurchaseBtn.interactable = true;
                }
                _showWarning = true;
            }

            if (_quickBuyMonsterIcon.color != _mainTextColor)
            {
                _quickBuyMonsterIcon.color = _mainTextColor;
            }
            if (_quickBuyCoinIcon.color != _mainTextColor)
            {
                _quickBuyCoinIcon.color = _mainTextColor;
            }
            if (_quickbuyLevelText.color != _mainTextColor)
            {
                _quickbuyLevelText.color = _mainTextColor;
            }
            if (_quickBuyLevelLabelFG.color != _levelLabelFGColor)
            {
                _quickBuyLevelLabelFG.color = _levelLabelFGColor;
            }
            if (_quickBuyLevelLabelBG.color != _levelLabelBGColor)
            {
                _quickBuyLevelLabelBG.color = _levelLabelBGColor;
            }

            // Grey out quick purchase button if not permitted
            if (!GameFeaturePermissions.CheckPermission(eFeature.QUICK_PURCHASE))
            {
                _isActive = false;
                _buttonAlpha = 0.6f; 
            }

            ScreenInRoom._pInstance.UpdateQuickPurchaseButton(_nomIconSprite, GetPurchaseCost(_currentQuickPurchaseLevel), _currentQuickPurchaseLevel + 1, _isActive, _levelLabelFGColor, _levelLabelBGColor, _showWarning, _buttonAlpha);
        }
    }

    // Set the quick purchase nommie level if there's a cheaper one available.
    private void UpdateNomLevelForQuickPurchaseButton()
    {
        // The level is reset to the gift purchase level every frame before any search for a
        // cheaper level.
        _currentQuickPurchaseLevel = ControllerLevel._pMonsterLevelGiftPurchase;
        
        if (GameData._pInstance == null)
        {
            return;
        }
        if (!GameData._pInstance._pQuickBuyHighestAffordableNom)
        {
            return;
        }

        int _level = _currentQuickPurchaseLevel;
        double _coins = ControllerCurrency._pCoins;
        bool _atLeastOneCoin = (GetPurchaseCost(_level) <= _coins) ? true : false;

        while (!_atLeastOneCoin && _level > 0)
        {
            // Steps down through the levels until one is affordable. It stops at level 0 even if
            // that level is also too expensive, so _level never goes below 0.
            _level--;
            _atLeastOneCoin = (GetPurchaseCost(_level) <= _coins) ? true : false;
        }

        if (_level < 0)
        {
            return;
        }
        _currentQuickPurchaseLevel = _level;
    }

    // Restore the nom merge count directionary from PlayerPrefs
    private void RestoreNomMergeCountDictionary()
    {
        string _value = PlayerPrefs.HasKey(SAVE_KEY_NOM_MERGE) ? PlayerPrefs.GetString(SAVE_KEY_NOM_MERGE) : string.Empty;
        string[] _split = _value.Split(new char[] { '~' });

        _monsterMergeCount.Clear();

        for (int i = 0; i < _split.Length; i++)
        {
            int _count = 0;
            int _level = 0;

            string[] _monSplit = _split[i].Split(new char[] { '!' });
            // Entries are "level!count" and are joined by '~'. The empty piece after the final '~'
            // fails this check and is skipped.
            if (_monSplit.Length == 2)
            {
                if (int.TryParse(_monSplit[0], out _level))
                {
                    if (int.TryParse(_monSplit[1], out _count))
                    {
                        _monsterMergeCount.Add(_level, _count);
                    }
                }
            }
        }
    }

    // Restore the nom purchase count directionary from PlayerPrefs
    private void RestoreNomPurchaseCountDictionary()
    {
        string _value = PlayerPrefs.HasKey(SAVE_KEY_NOM_COUNT) ? PlayerPrefs.GetString(SAVE_KEY_NOM_COUNT) : string.Empty;
        string[] _split = _value.Split(new char[] { '~' });

        _monsterPurchaseCount.Clear();

        for (int i = 0; i < _split.Length; i++)
        {
            int _count = 0;
            int _level = 0;

            string[] _monSplit = _split[i].Split(new char[] { '!' });
            if (_monSplit.Length == 2)
            {
                if (int.TryParse(_monSplit[0], out _level))
                {
                    if (int.TryParse(_monSplit[1], out _count))
                    {
                        // Add throws if the stored string repeats a level key.
                        _monsterPurchaseCount.Add(_level, _count);
                    }
                }
            }
        }
    }

    // Store the nom merge count directionary to PlayerPrefs
    private void StoreNomMergeCountDictionary()
    {
        string _value = string.Empty;
        Dictionary<int, int>.KeyCollection _keys = _monsterMergeCount.Keys;
        foreach (int _key in _keys)
        {
            _value += _key.ToString();
            _value += "!";
            _value += _monsterMergeCount[_key].ToString();
            _value += "~";
        }

        PlayerPrefs.SetString(SAVE_KEY_NOM_MERGE, _value);
    }
    
    // The timer that will drop a gift into the inventory
    private void DropGiftLogic(float deltaTime)
    {
        if (_gameData == null)
        {
            return;
        }
        if (_rewardDoubleAds)
        {
            _giftCounter += deltaTime * _gameData._pAdGiftBarMultiplier;
            // Uses Time.deltaTime rather than the passed deltaTime, so the fast gift burst is
            // timed in real frames. It spawns a UI fast gift every 0.3 seconds until the timer
            // reaches 0.
            _fastGiftTimer = Mathf.Max(_fastGiftTimer - Time.deltaTime, 0);
            if (_fastGiftTimer > 0)
            {
                _fastGiftCounter -= deltaTime;
                if (_fastGiftCounter < 0)
                {
                    _fastGiftCounter = 0.3f;
                    if (ScreenInRoom._pInstance != null)
                    {
                        ScreenInRoom._pInstance.CreateUIFastGift();
                    }
                }
            }
            
        }
        else
        {
            _giftCounter += deltaTime;
        }
        
        // The gift timer keeps counting on other screens, but gifts are only dropped and effects
        // only shown while the room screen is current.
        if (Facades<ScreenFacade>.Instance._pCurrentScreen != ScreenInRoom._pInstance)
        {
            return;
        }
        // When the counter reaches the maximum but the board is full, the counter is not reset.
        // The "ready" effect keeps showing until a slot frees.
        if (_giftCounter >= _giftCounterMax)
        {
            if (IsThereFreeMergeSlot())
            {
                CreateGift(MergeSlot.eGiftType.FREE, ControllerLevel._pMonsterLevelGiftRegular, eEventReasonNomCreate.FREE, eEventPlacementNewNom.AUTO);
                SetGiftWaitTime();
                ScreenInRoom._pInstance.ShowFreeGiftAwardedEffect();
            }
            else
            {
                ScreenInRoom._pInstance.ShowFreeGiftReadyEffect();
            }
        }
        else
        {
            ScreenInRoom._pInstance.StopFreeGiftReadyEffect();
        }

        // The ad gift level is offset from the highest level seen, but never drops below the
        // regular gift level.
        int _level = ControllerLevel._pHighestMonsterIndexSeen + _gameData._storeLevelFromHighestDiscoveredForGiftAd;

        if (_level < ControllerLevel._pMonsterLevelGiftRegular)
        {
            _level = ControllerLevel._pMonsterLevelGiftRegular;
        }
        // The ad countdown only runs while no AD gift is on the board and ad gifts are permitted.
        // When no slot is free at zero, it stays at or below zero and retries every frame.
        if (!_pGiftAdActive && GameFeaturePermissions.CheckPermission(eFeature.AD_GIFTS))
        {
            _giftAdCounter -= deltaTime;
            if (_giftAdCounter <= 0)
            {
                if (IsThereFreeMergeSlot())
                {
                    CreateGift(MergeSlot.eGiftType.AD, _level, eEventReasonNomCreate.FREE, eEventPlacementNewNom.AUTO);
                    SetGiftAdWaitTime();
                }
            }
        }
    }

    // Create a gift in a free slot, or bank it if it cannot be placed now
    private bool CreateGift(MergeSlot.eGiftType giftType, int monsterLevel, eEventReasonNomCreate reason, eEventPlacementNewNom placement, int allocatedSlotIndex = -1)
    {
        // Only allow free gifts if the player has permission
        if(giftType == MergeSlot.eGiftType.FREE && !GameFeaturePermissions.CheckPermission(eFeature.FREE_GIFTS))
        {
            return false;
        }

        int _slot = -1;
        if (allocatedSlotIndex != -1)
        {
            _slot = allocatedSlotIndex;
        }
        
        // ftue overrides all
        if (ControllerFtue._pFtueActive)
        {
            _slot = ControllerFtue._pInstance._pSlotIndexOverride;
        }

        // A pending ad gift slot overrides both an allocated index and the FTUE override. The
        // field is cleared so that only the next gift uses it.
        if(_giftAdMergeSlot != null)
        {
            _slot = _mergeSlots.IndexOf(_giftAdMergeSlot);
            _giftAdMergeSlot = null;
        }

        int _desiredSlot = _slot;
        // if we do not have a desiredslot select a random empty slot
        if (_desiredSlot == -1)
        {
            List<int> _emptySlots = new List<int>();
            _emptySlots.Clear();
            for (int i = 0; i < _mergeSlots.Count; i++)
            {
                if (_mergeSlots[i] != null && _mergeSlots[i] != null && _mergeSlots[i]._state == MergeSlot.eMergeSlotState.EMPTY)
                {
                    _emptySlots.Add(i);
                }
            }
            if (_emptySlots.Count > 0)
            {
                _desiredSlot = _emptySlots[UnityEngine.Random.Range(0, _emptySlots.Count)];
            }
        }
        // Add the MergeSlot to the banked gifts if we are not in the ScreenInRoom and may be showing a banner screen
        if (ScreenInRoom._pInstance != null && Facades<ScreenFacade>.Instance._pCurrentScreen != ScreenInRoom._pInstance)
        {
            BankGift(giftType, monsterLevel, reason, placement, _slot);
            return true;
        }

        // If the chosen index is out of range or has no slot, the gift falls through to the bank.
        if (_desiredSlot != -1)
        {
            if (_desiredSlot >= 0 && _desiredSlot < _mergeSlots.Count && _mergeSlots[_desiredSlot] != null)
            {
                if (_mergeSlots[_desiredSlot] != null)
                {
                    _mergeSlots[_desiredSlot].CreateGift(giftType, monsterLevel);
                    
                    // If someone has registered for the OnGiftCreated delegate then inform them that a gift has been made.
                    if (_OnGiftCreated != null)
                    {
                        _OnGiftCreated(_mergeSlots[_desiredSlot]);
                    }

                    // If someone has registered for the OnNomGained delegate then inform them that a gift has been made.
                    if (_OnNomGained != null)
                    {
                        _OnNomGained();
                    }
                    
                    if (reason != eEventReasonNomCreate.NULL || placement != eEventPlacementNewNom.NULL)
                    {
                        AnalyticsManager.OnNomAttained(reason, placement);
                    }
                    return true;
                }
            }
        }
        // The gift is banked when no slot is available, so this method returns true whenever it
        // does not return false for the FREE permission. A true result therefore does not mean the
        // gift was placed.
        BankGift(giftType, monsterLevel, reason, placement, _slot);
        return true;
    }

    // Test to see whether the screen in room is showing or it's mainly the reward banner screen
    private bool IsScreenInRoomShowing()
    {
        if (ScreenInRoom._pInstance != null && ScreenRewardBanner._pInstance != null)
        {
            ScreenBase _currScreen = Facades<ScreenFacade>.Instance._pCurrentScreen;
            if (_currScreen != ScreenInRoom._pInstance && _currScreen != ScreenRewardBanner._pInstance)
            {
                // Counts as showing when either the room screen or the reward banner screen is
                // current.
                return false; // do not use normal timer to create gifts - not if screen not showing!
            }
            return true;
        }
        return false;
    }

    private void BankGift(MergeSlot.eGiftType giftType, int monsterLevel, eEventReasonNomCreate reason, eEventPlacementNewNom placement, int allocatedSlotIndex = -1)
    {
        BankedGift _banked = new BankedGift(giftType, monsterLevel, reason, placement, allocatedSlotIndex);
        _bankedGifts.Enqueue(_banked);
    }

    // Store the nom purchase count directionary to PlayerPrefs
    private void StoreNomPurchaseCountDictionary()
    {
        string _value = string.Empty;
        Dictionary<int, int>.KeyCollection _keys = _monsterPurchaseCount.Keys;
        foreach (int _key in _keys)
        {
            _value += _key.ToString();
            _value += "!";
            _value += _monsterPurchaseCount[_key].ToString();
            _value += "~";
        }
        PlayerPrefs.SetString(SAVE_KEY_NOM_COUNT, _value);
    }

    // Save the current Session data
    private void SessionEnd()
    {
        // Bank gifts so that they are not lost when the application closes
        SaveBankedGifts();

        // Save the Date Time
        DateTime _now = InternetTime._pFallbackNow;
        string _date = _now.ToString();
        PlayerPrefs.SetString(SAVE_KEY_LAST_SESSION, _date);
    }

    // Save the current rewards queue to PlayerPrefs"
    private void SaveBankedGifts()
    {
        // With an empty queue, nothing is written and any old key is left as it is.
        if (_bankedGifts != null && _bankedGifts.Count > 0)
        {
            string _value = string.Empty;

            foreach (BankedGift _gift in _bankedGifts)
            {
                // Each entry is stored as type|level|reason|placement, and entries are joined by
                // '~'. The allocated slot index is not saved.
                _value += ((int)_gift._pGiftType);
                _value += "|";
                _value += _gift._pMonsterLevel;
                _value += "|";
                _value += ((int)_gift._pReason);
                _value += "|";
                _value += ((int)_gift._pPlacement);
                _value += "~";
            }
            // remove final "~"
            _value = _value.Remove(_value.Length - 1);

            PlayerPrefs.SetString(SAVE_KEY_BANKED_GIFTS, _value);
            PlayerPrefs.Save();
            Debug.Log(DEBUG_LOG_PREFIX + "Banked Gifts Saved: " + _bankedGifts.Count);
        }
    }

    // Restore the current rewards queue from PlayerPrefs"
    private void RestoreBankedGifts()
    {
        if (!PlayerPrefs.HasKey(SAVE_KEY_BANKED_GIFTS))
        {
            return;
        }

        // The queue is cleared only when a saved key exists. Otherwise the gifts in memory are
        // kept.
        if (_bankedGifts != null)
        {
            _bankedGifts.Clear();
        }

        string _value = PlayerPrefs.GetString(SAVE_KEY_BANKED_GIFTS);
        string[] _split = _value.Split(new char[] { '~' });

        if (_split.Length > 0)
        {
            for (int i = 0; i < _split.Length; i++)
            {
                string[] _giftData = _split[i].Split(new char[] { '|' });

                // int.Parse throws on a malformed entry. The key is only deleted after the loop,
                // so a bad entry would stay and be read again next time.
                MergeSlot.eGiftType _giftType = (MergeSlot.eGiftType)int.Parse(_giftData[0]);
                int _monLevel = int.Parse(_giftData[1]);
                eEventReasonNomCreate _reason = (eEventReasonNomCreate)int.Parse(_giftData[2]);
                eEventPlacementNewNom _placement = (eEventPlacementNewNom)int.Parse(_giftData[3]);

                BankedGift _gift = new BankedGift(_giftType, _monLevel, _reason, _placement);
                _bankedGifts.Enqueue(_gift);
            }
        }

        // The key is deleted after loading, so the same gifts are not enqueued twice on a later
        // restore.
        PlayerPrefs.DeleteKey(SAVE_KEY_BANKED_GIFTS);
        PlayerPrefs.Save();
        Debug.Log(DEBUG_LOG_PREFIX + "Banked Gifts Loaded: " + _bankedGifts.Count);
    }

    // On application foregrounding calculate any gifts that should drop since the previous play session based on the timestamp of the last session
    private void CalculateOfflineFreeGifts()
    {
        // Don't banked any gifts if the player is still in FTUE
        if (ControllerFtue._pFtueActive)
        {
            return;
        }

        if (!PlayerPrefs.HasKey(SAVE_KEY_LAST_SESSION))
        {
            return;
        }

        // Real noms for offline gift calculation (no idle gift multipliers)
        float _randomTimedGiftTime = UnityEngine.Random.Range(GameData._pInstance._giftWaitTimeMin, GameData._pInstance._giftWaitTimeMax);

        DateTime _now = InternetTime._pFallbackNow;
        string _sessionString = PlayerPrefs.GetString(SAVE_KEY_LAST_SESSION);
        // Parses the string written by DateTime.ToString() in SessionEnd. Both sides use the
        // current culture; a value that no longer parses is treated as no saved session.
        DateTime _session;
        if (!DateTime.TryParse(_sessionString, out _session))
        {
            return;
        }
        TimeSpan _timeDif = _now - _session;
        ShowOfflineEarnings(_timeDif);
        // The number of whole gift intervals that passed while away. For example, 600 seconds
        // offline with a 40 second draw gives 15.0, which is then capped by the free slots.
        float _interval = ((float)_timeDif.TotalSeconds / _randomTimedGiftTime);

        // Restrict the number of awarded offline free gifts to the number of empty slots (incl banked gifts)
        int _emptySlots = _pTotalFreeSlots - _pTotalBankedGifts;

        // Clamp keeps the count between 0 and the free slot total, so a clock that moved backwards
        // gives no gifts rather than a negative loop count.
        int _offlineGiftCount = Mathf.Clamp((int)_interval, 0, _emptySlots);

        if (_offlineGiftCount > 0)
        {
            Debug.Log(DEBUG_LOG_PREFIX + "Awarding " + _offlineGiftCount + " offline gifts.");
            for (int i = 0; i < _offlineGiftCount; i++)
            {
                BankGift(MergeSlot.eGiftType.FREE, ControllerLevel._pMonsterLevelGiftRegular, eEventReasonNomCreate.FREE, eEventPlacementNewNom.AUTO);
            }
        }
    }

    // The coins the creatures in play earned while the player was away, for no longer than the idle storage hours
    // (OFFLINE_EARNINGS_BASE_HOURS without that upgrade), added to any not yet claimed and shown on the offline
    // earnings popup.
    private void ShowOfflineEarnings(TimeSpan away)
    {
        float hours = Mathf.Max(OFFLINE_EARNINGS_BASE_HOURS, _gameData.GetUpgradeAmount(Upgrade.eUpgradeType.IDLE_STORAGE, ControllerUpgrades._pIdleStoragelevel));
        _offlineEarnings += GetTotalOfflineEarningsPerSecond() * Math.Min(Math.Max(away.TotalSeconds, 0.0), hours * 3600.0);
        if (_offlineEarnings >= 1 && ScreenOfflineEarnings._pInstance != null)
        {
            ScreenOfflineEarnings._pInstance.SetOfflineEarnings(_offlineEarnings);
            if (!ScreenOfflineEarnings._pInstance._pIsShowing)
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay(ScreenOfflineEarnings._pInstance);
            }
        }
    }

    // The popup's claim: the multiple chosen there (1, or the gems or video multiple) of the earnings, in coins.
    private void OnOfflineEarningsClaimed(float multiplier, eEventCurrencyType paymentMethod)
    {
        ControllerCurrency.CoinsAdd(_offlineEarnings * multiplier, eEventReasonCurrencySoftGain.GAMEPLAY, paymentMethod);
        _offlineEarnings = 0;
    }

    // Convert an index into a premium slot index or -1 if not a premium slot
    private int IndexToPremiumSlotIndex(int index)
    {
        if (!GameData._pInstance._pUsePremiumSlots)
        {
            return -1;
        }

        // Premium slots are the last PREMIUM_SLOT_COUNT positions of the full grid. With 15 and 5,
        // index 10 maps to 0, index 14 maps to 4, and any index below 10 maps to -1.
        return Mathf.Max(-1, index - NUM_SLOTS_FULL_GRID + PREMIUM_SLOT_COUNT);
    }

    private void AddDebugMenu()
    {
        MirevexDebugMenu _levelCheatsMenu = new MirevexDebugMenu("LEVEL CHEATS");

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "RESET to 0", () => {
            ResetAll();
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "RETURN to 0", () => {
            CHEAT_SetLevel(ControllerLevel._pLevelCurrent);
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "+1", () => {
            CHEAT_SetLevel(ControllerLevel._pLevelCurrent + 1);
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "+10", () => {
            CHEAT_SetLevel(ControllerLevel._pLevelCurrent + 10);
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "-1", () => {
            // Lowering the level never goes below level 1.
            CHEAT_SetLevel(Mathf.Max(1, ControllerLevel._pLevelCurrent - 1));
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "-10", () => {
            CHEAT_SetLevel(Mathf.Max(1, ControllerLevel._pLevelCurrent - 10));
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "Toggle 1Fruit", () => {

            GameDefines.GlobalDefines._cheatSmallLevels = !GameDefines.GlobalDefines._cheatSmallLevels;
            CHEAT_SetLevel(ControllerLevel._pLevelCurrent);
        }));

        _levelCheatsMenu.AddButton(new MirevexDebugMenuButton(_levelCheatsMenu, "Discover!", () => {
            // Each press shows the next level, because discoverLevel is increased after use.
            GameBoard._pInstance.ShowUnlockedMonsterScreen(discoverLevel, false);
            discoverLevel++;
        }));

        MirevexDebugMenuManager.RegisterRootDebugMenu(_levelCheatsMenu);
    }

    private int discoverLevel = 1;

    private void CHEAT_SetLevel(int level)
    {
        if (ControllerWaves._pInstance != null)
        {
            ControllerWaves._pInstance.ShutDownLevel(true);
        }
        ActorDataEnemy.ReturnAllEnemies();
        ControllerLevel._pInstance.SetLevel(level);
        if (ControllerWaves._pInstance != null)
        {
            ControllerWaves._pInstance.SetUpNewLevel(Vector3.zero, true, true);
        }
    }
    #endregion
}
