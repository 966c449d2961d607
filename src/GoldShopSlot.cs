/*
 * Fills one tile of the instant-gold shop, where gems buy a lump of gold worth a set number of
 * hours of current earnings. For the SMALL, MEDIUM or LARGE bundle, Setup reads the gem cost and
 * hour count from GameData, works out the gold from the displayed earnings rate and fills the
 * texts. The purchase button then spends those gems and adds that gold through ControllerCurrency,
 * with sound, analytics and flying coin visuals. The price and gold are fixed when Setup runs, so
 * Setup must be called again for a changed earnings rate to show.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using PrinoLix.Purchasing;

/*
================================================================================================
GoldShopSlot
================================================================================================
*/
public class GoldShopSlot : MonoBehaviour
{
    // Constants.............

    private const string DEBUG_LOG_PREFIX = "[GoldShopSlot] ";

    /// <summary>
    /// Converts the configured hours into seconds to match the per-second earnings rate.
    /// </summary>
    private const int SECONDS_PER_HOUR = 3600;
    
    [SerializeField]
    private GoldShop.eGoldBundleType _bundleType;
    [SerializeField]
    private TMP_Text _gemAmountText;
    [SerializeField]
    private TMP_Text _hourText;
    [SerializeField]
    private Animation _buttonAnim;
    [SerializeField]
    private TMP_Text _earningsText;

    /// <summary>
    /// Only used to confirm the bundle exists; the cost and hours come from GameData fields, not
    /// from this item.
    /// </summary>
    private GoldShopItem _goldShopItem;

    /// <summary>
    /// Gem cost and gold reward cached by Setup and reused unchanged by the purchase.
    /// </summary>
    private ulong _gems;
    private double _gold;

    // Events
    public static Action _OnGoldBundlePurchased;

    // Setup methods
    // -------------
    public void Setup()
    {
        if( GameData._pInstance == null )
            return;

        if ( GameData._pInstance._goldShop == null )
            return;

        if ( GameData._pInstance._goldShop._pGoldShopItems == null )
            return;

        if ( GameData._pInstance._goldShop._pGoldShopItems.Length == 0 )
            return;

        // Grab the info
        foreach ( GoldShopItem goldShopItem in GameData._pInstance._goldShop._pGoldShopItems )
        {
            if ( goldShopItem._pBundleType == _bundleType )
            {
                _goldShopItem = goldShopItem;
                break;
            }
        }

        // The localised hour suffix is appended directly after the number, with no space added.
        string label = LocalisationFacade.Instance.GetString( "Short_Hour" );

        // A bundle type outside the three cases leaves _gems and _gold at their earlier values (0
        // if never set) and the hour and gem texts unchanged.
        switch(_bundleType)
        {
            case GoldShop.eGoldBundleType.SMALL:
            {
                _gems = (ulong)GameData._pInstance._pInstantGoldSmallGemCost;
                // Gold is rate × hours × 3600; for example, 2.5 gold per second over 2 hours gives
                // 2.5 × 2 × 3600 = 18000.
                _gold = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay * (double)GameData._pInstance._pInstantGoldSmallHoursEarning * SECONDS_PER_HOUR;

                // Gems
                if ( _gemAmountText != null )
                    _gemAmountText.text = GameData._pInstance._pInstantGoldSmallGemCost.ToString();

                // Hours
                if ( _hourText != null )
                    _hourText.text = GameData._pInstance._pInstantGoldSmallHoursEarning + label;
            }
            break;
            case GoldShop.eGoldBundleType.MEDIUM:
            {
                _gems = (ulong)GameData._pInstance._pInstantGoldMediumGemCost;
                _gold = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay * (double)GameData._pInstance._pInstantGoldMediumHoursEarning * SECONDS_PER_HOUR;

                // Gems
                if ( _gemAmountText != null )
                    _gemAmountText.text = GameData._pInstance._pInstantGoldMediumGemCost.ToString();

                // Hours
                if ( _hourText != null )
                    _hourText.text = GameData._pInstance._pInstantGoldMediumHoursEarning + label;
            }
            break;
            case GoldShop.eGoldBundleType.LARGE:
            {
                _gems = (ulong)GameData._pInstance._pInstantGoldLargeGemCost;
                _gold = ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay * (double)GameData._pInstance._pInstantGoldLargeHoursEarning * SECONDS_PER_HOUR;

                // Gems
                if ( _gemAmountText != null )
                    _gemAmountText.text = GameData._pInstance._pInstantGoldLargeGemCost.ToString();

                // Hours
                if ( _hourText != null )
                    _hourText.text = GameData._pInstance._pInstantGoldLargeHoursEarning + label;
            }
            break;
        }

        // Earned gold
        if ( _earningsText != null )
            _earningsText.text = GameDefines.GlobalDefines.DoubleToFormattedString( _gold, GameData._pInstance._pCurrencyColour );
    }

    // Callbacks
    // -------------
    public void BtnOnGoldBundlePurchase()
    {
        if( _goldShopItem == null )
        {
    		return;
        }

        // Check we can afford it
        if ( ControllerCurrency._pGems < _gems )
        {
            // Reports the full bundle cost, not the shortfall, then plays the fail sound and stops
            // without spending anything.
            AnalyticsManager.OnGemsLacking((int)_gems, eEventReasonCurrencyHardSpend.SHOP_INSTANT_GOLD);
            if(SoundFacade._pExists)
            {
                SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseFail" );
            }
            return;
        }

        if(_buttonAnim!=null)
		{
			_buttonAnim.Play();
		}

        if(SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseSuccess" );
        }
        
        Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Screen_PremiumShop._pInstance._pUiCamera,_buttonAnim.gameObject.transform.position);
        ScreenInRoom._pInstance.CreateUIRewardFX(screenPosition, ScreenInRoom.eUIRewardType.COINS, 0.5f);

        // SMALL keeps this default reason; MEDIUM and LARGE overwrite it below.
        eEventReasonCurrencyHardSpend reason = eEventReasonCurrencyHardSpend.GOLDBUNDLE_SMALL;

        // The coin count only sets how many visuals fly out; the gold actually added is _gold.
        int numCoins = 1;
        switch(_bundleType)
        {
            case GoldShop.eGoldBundleType.SMALL:
            {
                numCoins = 20;
            }
            break;
            case GoldShop.eGoldBundleType.MEDIUM:
            {
                reason = eEventReasonCurrencyHardSpend.GOLDBUNDLE_MEDIUM;
                numCoins = 50;
            }
            break;
            case GoldShop.eGoldBundleType.LARGE:
            {
                reason = eEventReasonCurrencyHardSpend.GOLDBUNDLE_LARGE;
                numCoins = 80;
            }
            break;
        }
        
        // Take gems
        ControllerCurrency.GemsRemove(_gems, reason);

        // Add the gold
        ControllerCurrency.CoinsAdd(_gold, eEventReasonCurrencySoftGain.SHOP_INSTANT_GOLD, eEventCurrencyType.GEMS);
        
        for(int i=0;i<numCoins;i++)
        {
            ScreenInRoom._pInstance.CreateUIReward(screenPosition,ScreenInRoom.eUIRewardType.COINS, ScreenInRoom.eUIRewardMovement.EXPLODE);
        }
    }
}
