/*
 * Connects the game to PrinoLix.Purchasing.PurchaseFacade. It starts purchases and turns each
 * successful or restored product into rewards by looking up its id in GameData: membership id,
 * daily offers, bundles, gem shop, welcome and super bundles, then the gold statue bundle ids, in
 * that order. A restore grants only lasting unlocks such as hats, no-ads and the statue totem,
 * while a fresh purchase also grants gems, gifts, boosts and coins. It also keeps the store
 * currency code once the facade initialises and converts prices to US dollars through a fixed
 * factor table.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ControllerIAP : MonoBehaviour
{
    // Constants: Private
    private const string DEBUG_LOG_PREFIX = "[ControllerIAP] ";

    /// <summary>
    /// The presence of this key, not its value, marks that a purchase succeeded on this device.
    /// </summary>
    private const string SAVE_KEY_MADE_PURCHASE = "ciapmp";
    /// <summary>
    /// Set to 1 once a bundle containing NO_ADS is bought or restored; copied into GameData on
    /// Awake.
    /// </summary>
    private const string SAVE_KEY_PURCHASED_NO_ADS = "ciapna";

    // Variables: Private
    private static ControllerIAP _instance;

    /// <summary>
    /// Multipliers from a local currency to US dollars, looked up with the upper-cased store code.
    /// Codes missing from the table are unsupported.
    /// </summary>
    private static readonly Dictionary<string, float> s_toUsdConversionFactor = new Dictionary<string, float>
    {
        { "USD", 1.0f },
        { "SEK", 0.1f },
        { "DKK", 0.15f },
        { "BRL", 0.25f },
        { "GBP", 1.22f },
    };

    // Properties: Public
    public static ControllerIAP _pInstance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// True from the first successful MakePurchase callback onward; restores do not set it.
    /// </summary>
    public bool _pHasMadeAnyPurchaseOnThisDevice
    {
        get
        {
            return PlayerPrefs.HasKey(SAVE_KEY_MADE_PURCHASE);
        }
    }

    // Properties: Public Static
    public static string _pCurrencyCode
    {
        get;
        private set;
    }

    // Functions: Unity
    private void Awake()
    {
        // Singleton
        if (_instance == null)
        {
            _instance = this;
        }

        // Register event listener
        PrinoLix.Purchasing.PurchaseFacade._pOnPurchaseRestored += ProcessProductRestore;

        // Object
        PrinoLix.Purchasing.PurchaseFacade._pOnInitialised += OnPurchaseFacadeInitialized;

        // The saved no-ads flag is applied only if GameData exists when this component wakes;
        // otherwise it is not loaded here.
        if ( GameData._pInstance != null )
        {
            GameData._pInstance._pNoAdsPurchased = PlayerPrefs.GetInt( SAVE_KEY_PURCHASED_NO_ADS, 0 ) == 1;
        }
    }

    // Functions: Local Static
    private static void OnPurchaseFacadeInitialized()
    {
        InitCurrencyCode();
    }

    /// <summary>
    /// Reads the code from the facade, so it must run after initialisation. An unknown or null code
    /// is logged but still stored, which makes ConvertToUsd return -1.
    /// </summary>
    private static void InitCurrencyCode()
    {
        // Find
        _pCurrencyCode = PrinoLix.Purchasing.PurchaseFacade._pInstance.FindCurrencyCode();

        // Local Debug
        Debug.Log( DEBUG_LOG_PREFIX + "InitCurrencyCode: " + _pCurrencyCode );

        // Sanity Check
        if ( !_pHasSupportedCurrencyCode )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "InitCurrencyCode: Unsupported currency code: " + _pCurrencyCode );
        }
    }

    // Functions: Public
    public bool CanPurchaseAnyProduct()
    {
        return PrinoLix.Purchasing.PurchaseFacade._pInstance != null && PrinoLix.Purchasing.PurchaseFacade._pInstance._pIsInitialised;
    }

    /// <summary>
    /// False once the facade reports the product as purchased, and also when the facade is missing
    /// or not initialised.
    /// </summary>
    public bool CanPurchaseSpecificProduct( string productId )
    {
        return PrinoLix.Purchasing.PurchaseFacade._pInstance != null && PrinoLix.Purchasing.PurchaseFacade._pInstance._pIsInitialised && PrinoLix.Purchasing.PurchaseFacade._pInstance.IsPurchased( productId ) == false;
    }

    /// <summary>
    /// If the facade is not ready, onComplete is called with false at once; otherwise it is called
    /// from the facade's result callback. On SUCCESS the purchase marker is set and the product is
    /// processed as a fresh purchase before onComplete(true), so rewards are in place when the
    /// caller reacts.
    /// </summary>
    public void MakePurchase( string productId, Action<bool> onComplete )
    {
        if ( PrinoLix.Purchasing.PurchaseFacade._pInstance == null || !PrinoLix.Purchasing.PurchaseFacade._pInstance._pIsInitialised )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "MakePurchase: PurchaseFacade not ready" );
            if ( onComplete != null )
            {
                onComplete( false );
            }
            return;
        }

        PrinoLix.Purchasing.PurchaseFacade._pInstance.MakePurchase( productId, delegate ( PrinoLix.Purchasing.EPurchaseResult result )
        {
            if ( result == PrinoLix.Purchasing.EPurchaseResult.SUCCESS )
            {
                PlayerPrefs.SetInt( SAVE_KEY_MADE_PURCHASE, 1 );
                ProcessProductPurchase( productId, false );
                if ( onComplete != null )
                {
                    onComplete( true );
                }
            }
            else
            {
                if ( onComplete != null )
                {
                    onComplete( false );
                }
            }
        } );
    }

    /// <summary>
    /// Applies a bundle's rewards. Without MergeManager or ControllerUpgrades it returns false
    /// before granting anything, including no-ads. Consumable rewards are skipped on restore.
    /// NO_ADS is applied in both cases and saved at once, and the loop stops at the first NO_ADS
    /// entry.
    /// </summary>
    private bool ProcessLevelBundlePurchase( Reward[] rewards, bool isRestore )
    {
        // Requirement
        if ( MergeManager._pInstance == null )
        {
            return false;
        }

        //require upgrades as the gold/second refers to these :)
        if ( ControllerUpgrades.instance == null )
        {
            return false;
        }

        if ( !isRestore )
        {
            for ( int i = 0; i < rewards.Length; i++ )
            {
                switch ( rewards[ i ]._pBundleItem )
                {
                    case ControllerBundles.eBundleItem.GEMS:
                        // Add
                        ControllerCurrency.GemsAdd( (ulong)rewards[ i ]._pValue, eEventReasonCurrencyHardGain.PURCHASE, eEventCurrencyType.PAID );
                        break;

                    case ControllerBundles.eBundleItem.REGULAR_GIFT:
                        MergeManager._pInstance.GiveCrates( rewards[ i ]._pValue, MergeSlot.eGiftType.PURCHASED, eEventReasonNomCreate.IAP, eEventPlacementNewNom.BUNDLE );
                        break;

                    case ControllerBundles.eBundleItem.PREMIUM_GIFT:
                        MergeManager._pInstance.GiveCrates( rewards[ i ]._pValue, MergeSlot.eGiftType.PREMIUM, eEventReasonNomCreate.IAP, eEventPlacementNewNom.BUNDLE );
                        break;

                    case ControllerBundles.eBundleItem.DAILY_GIFT:
                        MergeManager._pInstance.GiveTimedChestCrates( rewards[ i ]._pValue, eEventReasonNomCreate.IAP );
                        break;

                    case ControllerBundles.eBundleItem.SPEED_BOOST_ACTUALLY_DOUBLE_GOLD:
                        SpeedBoostController.AddToDuration( rewards[ i ]._pValue, eEventReasonNomCreate.IAP, eEventCurrencyType.PAID );
                        break;

                    // The reward value is passed to GetGoldFromTotalHours, and the resulting gold
                    // is added as paid coins.
                    case ControllerBundles.eBundleItem.EARNINGS:
                        // Coins earned
                        double gold = ControllerEarningsPerSecond._pInstance.GetGoldFromTotalHours( rewards[ i ]._pValue, true );

                        ControllerCurrency.CoinsAdd( gold, eEventReasonCurrencySoftGain.PURCHASE, eEventCurrencyType.PAID );
                        break;
                }
            }
        }

        //anything that has to run whether free or paid


        for ( int i = 0; i < rewards.Length; i++ )
        {
            if ( rewards[ i ]._pBundleItem == ControllerBundles.eBundleItem.NO_ADS )
            {
                GameData._pInstance._pNoAdsPurchased = true;
                PlayerPrefs.SetInt( SAVE_KEY_PURCHASED_NO_ADS, 1 );
                PlayerPrefs.Save();
                break;
            }
        }

        return true;
    }

    /// <summary>
    /// Gems are granted only on a fresh purchase. The hat unlock runs on restore too, and is
    /// skipped when no OmNomController exists.
    /// </summary>
    private bool ProcessDailyOfferPurchase( DailyOffer dailyOffer, bool isRestore )
    {
        if ( !isRestore )
        {
            ControllerCurrency.GemsAdd( (ulong)dailyOffer._pGems, eEventReasonCurrencyHardGain.PURCHASE, eEventCurrencyType.PAID );
        }

        OmNomController._pInstance?.UnlockHat( dailyOffer._pHatType );

        return true;
    }

    /// <summary>
    /// The gem shop passes its rounded gem count; on restore nothing is granted.
    /// </summary>
    private bool ProcessGemBundlePurchase( ulong gemAmount, bool isRestore )
    {
        if ( !isRestore )
        {
            ControllerCurrency.GemsAdd( gemAmount, eEventReasonCurrencyHardGain.PURCHASE, eEventCurrencyType.PAID );
        }

        return true;
    }

    /// <summary>
    /// Grants nothing; ControllerSubscription polls the facade for the membership instead.
    /// </summary>
    private bool ProcessMembershipPurchase()
    {
        return true;
    }

    /// <summary>
    /// Only opens the restore screen when one exists. Restored products are handled through
    /// ProcessProductRestore, subscribed in Awake.
    /// </summary>
    public void RestorePurchases()
    {
        if ( Screen_RestorePurchases._pInstance != null )
        {
            Facades<ScreenFacade>.Instance.ShowPopupOverlay( Screen_RestorePurchases._pInstance );
        }
    }

    private void OnDestroy()
    {
        if ( _instance == this )
        {
            _instance = null;
        }
    }

    private void ProcessProductRestore( string productId )
    {
        ProcessProductPurchase( productId, true );
    }

    /// <summary>
    /// The first match ends the routing, so an id listed in two places is handled by the earliest
    /// check. The gold statue ids set ControllerTotem._pTotemActive whether or not this is a
    /// restore. An id that matches nothing is only logged.
    /// </summary>
    private void ProcessProductPurchase( string productId, bool isRestore )
    {
        if ( productId == GameData._pInstance._pMembershipProductId )
        {
            ProcessMembershipPurchase();

            return;
        }

        // Daily Offers
        DailyOffer dailyOffer = GameData._pInstance._dailyOffers.FindOfferByProductId( productId );
        if ( dailyOffer != null )
        {
            ProcessDailyOfferPurchase( dailyOffer, isRestore );

            return;
        }

        // Bundles Purchases
        {
            // Gems, Gifts, Boosts etc
            Bundle levelBundle = GameData._pInstance._bundles.FindBundleByProductId( productId );
            if ( levelBundle != null )
            {
                ProcessLevelBundlePurchase( levelBundle._pRewards, isRestore );

                return;
            }
        }

        // Gem Shop Purchases
        {
            GemShopItem gemShopItem = GameData._pInstance._gemShop.FindItemByProductId( productId );
            if ( gemShopItem != null )
            {
                ProcessGemBundlePurchase( (ulong)gemShopItem._pRoundedGems, isRestore );

                return;
            }
        }

        // Welcome Bundle
        {
            Bundle welcomeBundle = GameData._pInstance._bundles.FindWelcomeBundleByProductId( productId );
            if ( welcomeBundle != null )
            {
                ProcessLevelBundlePurchase( welcomeBundle._pRewards, isRestore );

                return;
            }
        }

        // Super bundle
        {
            Bundle superBundle = GameData._pInstance._bundles.FindSuperBundleByProductId(productId);
            if (superBundle != null)
            {
                ProcessLevelBundlePurchase(superBundle._pRewards, isRestore);

                return;
            }
        }

        // Check event bundles
        if (productId == GameData._pInstance._bundles._pGoldStatueBundle1ProductId ||
            productId == GameData._pInstance._bundles._pGoldStatueBundle2ProductId ||
            productId == GameData._pInstance._bundles._pGoldStatueBundle3ProductId)
        {
            // Activate totem
            ControllerTotem._pTotemActive = true;

            return;
        }

        // Something wrong, cannot find product
        Debug.LogError( DEBUG_LOG_PREFIX + "ProcessPurchaseProduct: Failed to find purchase product: " + productId );
    }

    /// <summary>
    /// False until the facade reports a code, and for any code missing from the factor table. The
    /// check ignores letter case, so gbp counts as GBP.
    /// </summary>
    public static bool _pHasSupportedCurrencyCode
    {
        get
        {
            // Requirement
            if ( _pCurrencyCode == null )
            {
                return false;
            }

            // Check
            return s_toUsdConversionFactor.ContainsKey( _pCurrencyCode.ToUpper() );
        }
    }

    /// <summary>
    /// Multiplies by the table factor: 100 SEK gives 10, and 10 GBP gives 12.2. A result of -1
    /// marks an unsupported or unknown code.
    /// </summary>
    public static float ConvertToUsd(float value )
    {
        // Sanity Check
        if ( !_pHasSupportedCurrencyCode )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "ConvertToUsd: Unsupported currency code: " + _pCurrencyCode );

            return -1.0f;
        }

        // For Analytics
        return value * s_toUsdConversionFactor[ _pCurrencyCode.ToUpper() ];
    }

    /// <summary>
    /// Returns the store's price for the product in the player's currency, along with that
    /// currency's code. It returns -1 and a null code when the facade or the product info is
    /// missing.
    /// </summary>
    public static float GetPrice( string productId, out string currencyCodeOut )
    {
        // Requirement Check
        if ( PrinoLix.Purchasing.PurchaseFacade._pInstance == null )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "GetUsdPrice: No PurchaseFacade instance" );

            currencyCodeOut = null;

            return -1.0f;
        }

        // Find
        PrinoLix.Purchasing.IProductInfo productInfo = PrinoLix.Purchasing.PurchaseFacade._pInstance.GetProductInfo(productId);

        // Sanity Check
        if ( productInfo == null )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "GetUsdPrice: No US product info: " + productId );

            currencyCodeOut = null;

            return -1.0f;
        }

        currencyCodeOut = productInfo._pCurrencyCode;

        return (float)productInfo._pPrice;
    }

    /// <summary>
    /// Asks the facade for the product's fixed US-locale info rather than the player's store
    /// listing, so the price needs no conversion; -1 on failure.
    /// </summary>
    public static float GetUsdPrice( string productId )
    {
        // Requirement Check
        if ( PrinoLix.Purchasing.PurchaseFacade._pInstance == null )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "GetUsdPrice: No PurchaseFacade instance" );

            return -1.0f;
        }

        // Find
        PrinoLix.Purchasing.IProductInfo productInfo = PrinoLix.Purchasing.PurchaseFacade._pInstance.GetStaticLocaleProductInfo(productId, "US");

        // Sanity Check
        if ( productInfo == null )
        {
            Debug.LogError( DEBUG_LOG_PREFIX + "GetUsdPrice: No US product info: " + productId );

            return -1.0f;
        }

        return (float)productInfo._pPrice;
    }

    /// <summary>
    /// Checks run in order: offline first, then facade readiness. Each failure shows its popup when
    /// that screen exists, plays the GuiPurchaseFail sound when a SoundFacade exists, and returns
    /// false.
    /// </summary>
    public bool CheckCanMakePurchasesAndShowPopUp()
    {
        // Check is online
        if ( !InternetCheckFacade._pIsOnline )
        {
            if ( Screen_OfflinePopup._pInstance != null )
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay( Screen_OfflinePopup._pInstance );
            }

            if ( SoundFacade._pExists )
            {
                SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseFail" );
            }

            return false;
        }

        if ( !CanPurchaseAnyProduct() )
        {
            if ( Screen_PurchaseFailPopup._pInstance != null )
            {
                Facades<ScreenFacade>.Instance.ShowPopupOverlay( Screen_PurchaseFailPopup._pInstance );
            }

            if ( SoundFacade._pExists )
            {
                SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseFail" );
            }

            return false;
        }


        //  Can make purchase
        return true;
    }

}
