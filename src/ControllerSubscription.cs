using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PrinoLix.Localisation;

/// <summary>
/// Polls the store each frame. While the membership is owned, it gives the daily gems once in the
/// first session of a day, when the room screen is showing.
/// </summary>
public class ControllerSubscription : MonoBehaviour
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[ControllerSubscription] ";
    // The merge board's full grid (MergeManager); its last two slots are the members' slots.
    private const int FULL_BOARD_SLOTS = 15;

    // Variables: Private
    private static ControllerSubscription _instance;
    private bool _isPurchased;
    private bool _isFirstSessionToday;
    private bool _hasGivenDailyGems;
    private bool _isFirstSessionAsked;
    private bool _isPausingForAd;
    private string _productId;

    // Properties: Public
    public static ControllerSubscription _pInstance
    {
        get
        {
            return _instance;
        }
    }

    public bool _pIsPurchased
    {
        get
        {
            return _isPurchased;
        }
    }

    // Functions: Unity
    private void Awake()
    {
        // Singleton
        if ( _instance == null )
        {
            _instance = this;
        }

        // Product
        _productId = GameData._pInstance?._pMembershipProductId;

        // Get initial flags
        HandleSessionStart();
    }

    private void Update()
    {
        // Requirement Check
        if (GameData._pInstance == null)
        {
            return;
        }

        if (ScreenInRoom._pInstance == null)
        {
            return;
        }

        if (GameData._pInstance._pMembershipIsAvailable == false)
        {
            return;
        }

        // To be sure it works the same way, as on PurchasingFacade.IsInitialised ()
        if ( PrinoLix.Purchasing.PurchaseFacade._pInstance == null )
        {
            return;
        }

        if ( PrinoLix.Purchasing.PurchaseFacade._pInstance._pIsInitialised == false )
        {
            return;
        }

        // Refreshed only when every check above passes. Otherwise the last value stays.
        _isPurchased = PrinoLix.Purchasing.PurchaseFacade._pInstance.IsPurchased(_productId);

        // Without the membership the last two slots of the full board are membership slots (MergeSlot opens them for
        // members); when a membership ends they are taken back, their creatures banked as gifts.
        MergeManager mergeManager = MergeManager._pInstance;
        if (!_isPurchased && mergeManager != null && mergeManager._pSetUp && mergeManager._pMergeSlotCount >= FULL_BOARD_SLOTS
            && mergeManager._pMergeSlots[mergeManager._pMergeSlotCount - 1]._state != MergeSlot.eMergeSlotState.SUBSCRIPTION)
        {
            mergeManager.ResetSubscriptionSlots();
        }

        if (_isPurchased)
        {
            AwardDailyGems();
        }
    }

    // Local
    private void AwardDailyGems()
    {
        // Without ControllerDailyOffer, the first-session flag keeps its previous value, which is
        // false at first.
        if (!_isFirstSessionAsked && ControllerDailyOffer._pInstance != null)
        {
            // Daily Offer handles first session check as it comes from server dictating the day
            _isFirstSessionToday = ControllerDailyOffer._pInstance.IsFirstSessionToday();
            _isFirstSessionAsked = true;
        }

        // Req
        if (ScreenInRoom._pInstance._pIsShowing && _isFirstSessionToday && !_hasGivenDailyGems)
        {
            ControllerCurrency.GemsAdd((ulong)GameData._pInstance._pMembershipDailyGems, eEventReasonCurrencyHardGain.SUBSCRIPTION, eEventCurrencyType.PAID);
            // Blocks repeats within this session. HandleSessionStart clears it.
            _hasGivenDailyGems = true;
        }
    }

    private void OnDestroy()
    {
        if ( _instance != null )
        {
            _instance = null;
        }
    }

    // Local Funcs
    private void HandleSessionStart()
    {
        _hasGivenDailyGems = false;
        // Asked in the room (AwardDailyGems): ControllerDailyOffer loads the last session time in its Start, after this wakes.
        _isFirstSessionAsked = false;
    }

    private void PrepareForSessionEnd()
    {

    }

    private void OnApplicationPause(bool pause)
    {
        if (pause == false)
        {
            if (_isPausingForAd == false)
            {
                HandleSessionStart();
            }
        }
        else
        {
            // Resuming from a full-screen ad does not start a new session, so an ad cannot lead to
            // the gems being awarded again.
            _isPausingForAd = PrinoLix.Ads.AdFacade._pInstance != null && PrinoLix.Ads.AdFacade._pInstance._pIsShowingFullScreenAd;

            PrepareForSessionEnd();
        }
    }

    public void OnApplicationQuit()
    {
        PrepareForSessionEnd();
    }
}
