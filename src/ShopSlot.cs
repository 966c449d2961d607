using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix;

/// <summary>
/// A row of the creature shop, for the creature level given by _pIndex (ScreenShop's pooled list
/// sets it, then calls Initialise). What the row sells for follows the best level seen, as the room
/// screen's store hint does: low levels for coins (their price rising with each purchase), the band
/// above for a rewarded video, the band above that for gems (or dust, when the game uses dust and
/// the player has enough); levels not yet discovered stay locked. Every few coin purchases
/// ControllerLevel may turn the purchase into the free-upgrade offer.
/// </summary>
public class ShopSlot : MonoBehaviour
{
    public enum eShopSlotState
    {
        LOCKED,          // not discovered yet
        UNAVAILABLE,     // discovered, but not sold at this level now
        COIN_PURCHASE,
        VIDEO_PURCHASE,
        GEM_PURCHASE,
        DUST_PURCHASE
    }

    // The row the shop tutorial points at: the second level, which FtueModShop makes affordable.
    private const int FTUE_SLOT_INDEX = 1;
    private const string UNDISCOVERED_NAME = "?";

    // Raised with the creature level after each purchase: by what paid for it, then for any kind.
    public static Action<int> _OnNomShopPurchaseAny;
    public static Action<int> _OnNomShopPurchaseCoins;
    public static Action<int> _OnNomShopPurchaseGems;
    public static Action<int> _OnNomShopPurchaseDusts;
    public static Action<int> _OnNomShopPurchaseVideo;

    // The row of FTUE_SLOT_INDEX while it is in the list.
    public static ShopSlot _slotUsedInFtue;

    // The row whose creature Screen_NommieOffer is offering, and its level.
    private static ShopSlot _offeringSlot;
    private static int _offeringLevel;

    [SerializeField] private Image _iconImage;
    [SerializeField] private Image _levelLabel;
    [SerializeField] private TextMeshProUGUI _levelText;
    [SerializeField] private TextMeshProUGUI _nameText;
    [SerializeField] private TextMeshProUGUI _goldPerSecText;
    [SerializeField] private Image _currencyImage;
    [SerializeField] private TextMeshProUGUI _priceText;
    [SerializeField] private Button _buyButton;
    [SerializeField] private RectTransform _buyBtnFtueHook;
    [SerializeField] private Animation _buyBtnAnim;

    private int _index;
    private bool _initialised;
    private eShopSlotState _state = eShopSlotState.LOCKED;
    private bool _shownValid;
    private bool _shownDiscovered;
    private string _shownPrice;

    public int _pIndex
    {
        get { return _index; }
        set { _index = value; }
    }
    public eShopSlotState _pState { get { return _state; } }
    public RectTransform _pBuyBtnFtueHook { get { return _buyBtnFtueHook; } }

    void Awake()
    {
        if (_buyButton != null)
        {
            _buyButton.onClick.AddListener(BtnOnPurchase);
        }
    }

    void Update()
    {
        // Prices rise after a purchase and bands move with discoveries, so a shown row keeps up.
        if (_initialised)
        {
            Refresh(false);
        }
    }

    void OnDestroy()
    {
        if (_slotUsedInFtue == this)
        {
            _slotUsedInFtue = null;
        }
    }

    public void Initialise()
    {
        _initialised = true;
        if (_index == FTUE_SLOT_INDEX)
        {
            _slotUsedInFtue = this;
        }
        else if (_slotUsedInFtue == this)
        {
            _slotUsedInFtue = null;
        }
        Refresh(true);
    }

    public void UnInitialise()
    {
        _initialised = false;
        if (_slotUsedInFtue == this)
        {
            _slotUsedInFtue = null;
        }
    }

    // The row's buy button.
    public void BtnOnPurchase()
    {
        if (!_initialised || GameData._pInstance == null || MergeManager._pInstance == null)
        {
            return;
        }
        if (!GameFeaturePermissions.CheckPermission(eFeature.SHOP_PURCHASE))
        {
            PlaySound("GuiDecline");
            return;
        }

        Refresh(false);
        int level = _index;
        if (_state == eShopSlotState.LOCKED || _state == eShopSlotState.UNAVAILABLE)
        {
            PlaySound("GuiDecline");
            return;
        }
        // The board needs room for the gift (after the gifts already waiting for a slot).
        if (!MergeManager._pInstance.IsThereFreeMergeSlot())
        {
            if (ScreenShop._pInstance != null)
            {
                ScreenShop._pInstance.ShowNoSlots();
            }
            PlaySound("GuiPurchaseFail");
            return;
        }

        switch (_state)
        {
            case eShopSlotState.COIN_PURCHASE:
                BuyWithCoins(level);
                break;
            case eShopSlotState.GEM_PURCHASE:
                BuyWithGems(level);
                break;
            case eShopSlotState.DUST_PURCHASE:
                BuyWithDust(level);
                break;
            case eShopSlotState.VIDEO_PURCHASE:
                BuyWithVideo(level);
                break;
        }
    }

    private void BuyWithCoins(int level)
    {
        double cost = MergeManager._pInstance.GetPurchaseCost(level);
        if (ControllerCurrency._pCoins < cost)
        {
            AnalyticsManager.OnCoinsLacking(cost, eEventReasonCurrencySoftSpend.NOMMIES);
            PlaySound("GuiPurchaseFail");
            return;
        }
        if (OfferFreeUpgrade(level))
        {
            OnPurchased(level, _OnNomShopPurchaseCoins);
            return;
        }
        if (MergeManager._pInstance.ShopPurchaseWithCoins(level))
        {
            OnPurchased(level, _OnNomShopPurchaseCoins);
        }
    }

    private void BuyWithGems(int level)
    {
        int cost = GameData._pInstance.GetMonsterGemCost(level);
        if (ControllerCurrency._pGems < (ulong)Mathf.Max(0, cost))
        {
            AnalyticsManager.OnGemsLacking(cost, eEventReasonCurrencyHardSpend.NOMMIES);
            PlaySound("GuiPurchaseFail");
            // The premium shop, on its gems.
            if (ScreenInRoom._pInstance != null)
            {
                ScreenInRoom._pInstance.OnBtnGemPurchase();
            }
            return;
        }
        if (OfferFreeUpgrade(level))
        {
            OnPurchased(level, _OnNomShopPurchaseGems);
            return;
        }
        if (MergeManager._pInstance.ShopPurchaseWithGems(level))
        {
            OnPurchased(level, _OnNomShopPurchaseGems);
        }
    }

    private void BuyWithDust(int level)
    {
        int cost = GameData._pInstance.GetMonsterDustCost(level);
        if (ControllerCurrency._pDusts < (ulong)Mathf.Max(0, cost))
        {
            PlaySound("GuiPurchaseFail");
            return;
        }
        if (OfferFreeUpgrade(level))
        {
            OnPurchased(level, _OnNomShopPurchaseDusts);
            return;
        }
        if (MergeManager._pInstance.ShopPurchaseWithDust(level))
        {
            OnPurchased(level, _OnNomShopPurchaseDusts);
        }
    }

    // The video row offers its creature in Screen_NommieOffer (a video, or the chest gem cost); the
    // creature counts as the row's purchase once the collect popup has given it.
    private void BuyWithVideo(int level)
    {
        Screen_NommieOffer offer = Screen_NommieOffer._pInstance;
        if (offer == null || offer._pIsShowing)
        {
            PlaySound("GuiDecline");
            return;
        }

        PlaySound("GuiSelect");
        _offeringSlot = this;
        _offeringLevel = level;
        Screen_NommieCollect._OnRewardGiven -= OnOfferCollected;
        Screen_NommieCollect._OnRewardGiven += OnOfferCollected;
        offer.SetLevel(level);
        Facades<ScreenFacade>.Instance.ShowPopupOverlay(offer);
    }

    private static void OnOfferCollected()
    {
        Screen_NommieCollect._OnRewardGiven -= OnOfferCollected;
        if (Screen_NommieCollect._cameFromTimedGift)
        {
            return;
        }
        // Starts the wait before the shop offers a video again.
        if (GameBoard._pInstance != null)
        {
            GameBoard._pInstance.UpdateShopVideoTime();
        }
        if (_offeringSlot != null)
        {
            _offeringSlot.OnPurchased(_offeringLevel, _OnNomShopPurchaseVideo);
        }
    }

    // When ControllerLevel turns this purchase into the free-upgrade offer, the offer screen gives
    // the creature and takes the coins, so the shop only reports the purchase.
    private bool OfferFreeUpgrade(int level)
    {
        return ControllerLevel.IsFreeUpgrade(level, _state) && Screen_FreeUpgrade._pInstance != null;
    }

    private void OnPurchased(int level, Action<int> purchasedWith)
    {
        PlaySound("GuiPurchaseSuccess");
        if (_buyBtnAnim != null)
        {
            _buyBtnAnim.Play();
        }
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);

        if (purchasedWith != null)
        {
            purchasedWith(level);
        }
        if (_OnNomShopPurchaseAny != null)
        {
            _OnNomShopPurchaseAny(level);
        }
        Refresh(true);
    }

    private eShopSlotState GetState()
    {
        GameData gameData = GameData._pInstance;
        int highest = ControllerLevel._pHighestMonsterIndexSeen;
        if (gameData == null || _index > highest)
        {
            return eShopSlotState.LOCKED;
        }

        // The bands are offsets from the best level seen; coins always reach level 2.
        int levelForGold = Mathf.Max(1, highest + gameData._storeLevelFromHighestDiscoveredForGold);
        int levelForAds = gameData._storeVideoPurchase ? highest + gameData._storeLevelFromHighestDiscoveredForAds : -1;
        int levelForGems = highest + gameData._storeLevelFromHighestDiscoveredForGems;

        if (_index <= levelForGold)
        {
            return eShopSlotState.COIN_PURCHASE;
        }
        if (_index <= levelForAds)
        {
            return IsShopVideoDue() ? eShopSlotState.VIDEO_PURCHASE : eShopSlotState.UNAVAILABLE;
        }
        if (_index <= levelForGems)
        {
            // With dust in the game, a player holding enough dust pays with it rather than gems.
            bool dustEnough = gameData._pUseDustCurrency && ControllerCurrency._pDusts >= (ulong)Mathf.Max(0, gameData.GetMonsterDustCost(_index));
            return dustEnough ? eShopSlotState.DUST_PURCHASE : eShopSlotState.GEM_PURCHASE;
        }
        return eShopSlotState.UNAVAILABLE;
    }

    // After a shop video the next one waits _minimumShopVideoTime seconds.
    private bool IsShopVideoDue()
    {
        string videoTime = (GameBoard._pInstance != null) ? GameBoard._pInstance.GetShopVideoTime() : null;
        DateTime lastVideo;
        if (string.IsNullOrEmpty(videoTime) || !DateTime.TryParse(videoTime, out lastVideo))
        {
            return true;
        }
        return (InternetTime._pFallbackNow - lastVideo).TotalSeconds >= GameData._pInstance._minimumShopVideoTime;
    }

    private string GetPriceText(eShopSlotState state)
    {
        GameData gameData = GameData._pInstance;
        switch (state)
        {
            case eShopSlotState.COIN_PURCHASE:
                return GameDefines.GlobalDefines.DoubleToFormattedString(MergeManager._pInstance.GetPurchaseCost(_index), gameData._pCurrencyColour);
            case eShopSlotState.GEM_PURCHASE:
                return gameData.GetMonsterGemCost(_index).ToString();
            case eShopSlotState.DUST_PURCHASE:
                return gameData.GetMonsterDustCost(_index).ToString();
            case eShopSlotState.VIDEO_PURCHASE:
                return LocalisationFacade.Instance.GetString("FREE_TEXT");
        }
        return string.Empty;
    }

    private Sprite GetCurrencySprite(eShopSlotState state)
    {
        ScreenShop screenShop = ScreenShop._pInstance;
        if (screenShop == null)
        {
            return null;
        }
        switch (state)
        {
            case eShopSlotState.COIN_PURCHASE: return screenShop._purchaseSlotCoinsSprite;
            case eShopSlotState.GEM_PURCHASE: return screenShop._purchaseSlotGemsSprite;
            case eShopSlotState.DUST_PURCHASE: return screenShop._purchaseSlotDustsSprite;
            case eShopSlotState.VIDEO_PURCHASE: return screenShop._purchaseSlotVideoSprite;
        }
        return screenShop._purchaseSlotLockedSprite;
    }

    private void Refresh(bool force)
    {
        GameData gameData = GameData._pInstance;
        if (gameData == null || MergeManager._pInstance == null)
        {
            return;
        }

        eShopSlotState state = GetState();
        string price = GetPriceText(state);
        bool discovered = _index <= ControllerLevel._pHighestMonsterIndexSeen;
        if (!force && _shownValid && state == _state && price == _shownPrice && discovered == _shownDiscovered)
        {
            return;
        }
        _state = state;
        _shownPrice = price;
        _shownDiscovered = discovered;
        _shownValid = true;

        if (_iconImage != null)
        {
            _iconImage.sprite = gameData.GetMonsterIconSprite(_index);
            // An undiscovered creature shows as a silhouette.
            _iconImage.color = discovered ? Color.white : new Color(0.0f, 0.0f, 0.0f, 1.0f);
        }
        if (_levelText != null)
        {
            _levelText.text = (_index + 1).ToString();
        }
        if (_levelLabel != null)
        {
            _levelLabel.color = gameData.GetMonsterColour(_index);
        }
        if (_nameText != null)
        {
            _nameText.text = discovered ? gameData.GetMonsterDisplayNameNode(_index) : UNDISCOVERED_NAME;
        }
        if (_goldPerSecText != null)
        {
            _goldPerSecText.text = discovered ? GameDefines.GlobalDefines.DoubleToFormattedString(gameData.GetMonsterGoldPerSecond(_index), gameData._pCurrencyColour) + LocalisationFacade.Instance.GetString("TOURNAMENT_SEC") : string.Empty;
        }
        if (_currencyImage != null)
        {
            _currencyImage.sprite = GetCurrencySprite(state);
        }
        if (_priceText != null)
        {
            _priceText.text = price;
        }
        if (_buyButton != null)
        {
            _buyButton.interactable = (state != eShopSlotState.LOCKED && state != eShopSlotState.UNAVAILABLE);
        }
    }

    private void PlaySound(string soundGroup)
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX(soundGroup);
        }
    }
}
