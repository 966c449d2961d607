/*
 * Fills one premium shop tile for a single gem bundle type and runs its real-money purchase. Setup
 * looks up the bundle in GameData by the serialized bundle type and writes the gem amount, store
 * price and bonus into the tile's texts. The purchase button asks ControllerIAP to buy that
 * bundle's product id and shows a loading spinner on Screen_PremiumShop while it waits. On success
 * it plays a sound, spawns flying gem visuals from the button's screen position, reports analytics
 * and raises the static _OnGemBundlePurchased event. Setup must have found a bundle before the
 * button does anything.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
using PrinoLix.Purchasing;

/*
================================================================================================
GemShopSlot
================================================================================================
*/
public class GemShopSlot : MonoBehaviour
{
    // Constants.............

    private const string DEBUG_LOG_PREFIX = "[GemShopSlot] ";

    // Inspector vars.............

    [SerializeField]
    private GemShop.eGemBundleType _bundleType;
    [SerializeField]
    private TMP_Text _gemAmountText;
    [SerializeField]
    private TMP_Text _costText;
    [SerializeField]
    private TMP_Text _bonusText;
    [SerializeField]
    private GameObject _bonusObj;
    [SerializeField]
    private Animation _buttonAnim;

    /// <summary>
    /// Stays null until Setup finds a bundle whose type matches _bundleType; the purchase button
    /// does nothing while it is null.
    /// </summary>
    private GemShopItem _gemShopItem;

    // Events
    public static Action _OnGemBundlePurchased;

    // Setup methods
    // -------------
    public void Setup()
    {
        // If any link in the chain to the bundle list is missing, the tile is left untouched.
        if( GameData._pInstance == null )
            return;

        if ( GameData._pInstance._gemShop == null )
            return;

        if ( GameData._pInstance._gemShop._pGemShopItemsInGame == null )
            return;

        if ( GameData._pInstance._gemShop._pGemShopItemsInGame.Length == 0 )
            return;

        string priceSymbol = "£";
        
        // Grab the size of bundle we're after
        foreach ( GemShopItem gemShopItem in GameData._pInstance._gemShop._pGemShopItemsInGame )
        {
            // The first item whose type matches wins; later items of the same type are ignored.
            if ( gemShopItem._pBundleType == _bundleType )
            {
                _gemShopItem = gemShopItem;
                break;
            }
        }
        
        if ( _gemShopItem != null )
        {
            if ( _gemAmountText != null )
                _gemAmountText.text = _gemShopItem._pRoundedGems.ToString();    // Display the rounded value

            // Fallback text, the price symbol followed by INVALID, shown when the purchase facade
            // is absent or has no info for this product id.
            string bundlePriceString = priceSymbol + "INVALID";
                        
            if ( PrinoLix.Purchasing.PurchaseFacade._pInstance != null )
            {
                // The cast assumes GetProductInfo returns either a ProductInfo or null.
                PrinoLix.Purchasing.ProductInfo bundlePrice = (PrinoLix.Purchasing.ProductInfo)PrinoLix.Purchasing.PurchaseFacade._pInstance.GetProductInfo( _gemShopItem._pProductId );
                if( bundlePrice != null )
                    bundlePriceString = bundlePrice._pPriceString;
            }
                        
            if ( _costText != null )
                _costText.text = bundlePriceString;

            // A bonus of 0 or less hides the bonus badge. A positive bonus shows the badge with a
            // leading plus and the percentage formatted by GlobalDefines.
            if ( _gemShopItem._pBonus > 0 )
            {
                // Set the Bonus object
                if ( _bonusObj != null )
                    _bonusObj.SetActive( true );

                // Set the Bonus text
                if ( _bonusText != null )
                    _bonusText.text = "+" + GameDefines.GlobalDefines.PercentageToFormattedString( _gemShopItem._pBonus );
            }
            else
            {
                if ( _bonusObj != null )
                    _bonusObj.SetActive( false );
            }
        }
    }

    // Callbacks
    // -------------
    public void BtnOnGemBundlePurchase()
    {
        if( _gemShopItem == null )
        {
    		return;
        }

        // The button animation plays before the IAP checks, so a tap gets feedback even when the
        // purchase is then refused.
        if(_buttonAnim!=null)
		{
			_buttonAnim.Play();
		}

        if ( ControllerIAP._pInstance == null )
            return;

        // When purchases are not possible, this call shows its own popup and no spinner appears.
        if( !ControllerIAP._pInstance.CheckCanMakePurchasesAndShowPopUp() )
        {
            return;
        }

        // Add a loading screen
        if(Screen_PremiumShop._pInstance != null)
        {
            Screen_PremiumShop._pInstance.ShowLoadingSpinner();
        }

        // Make the purchase
        ControllerIAP._pInstance.MakePurchase( _gemShopItem._pProductId, ( bool success ) => 
        {
            // Remove loading screen
            if(Screen_PremiumShop._pInstance != null)
            {
                // The spinner is hidden first, on both success and failure.
                Screen_PremiumShop._pInstance.HideLoadingSpinner();
            }

            if( success == true )
            {
                if(SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseSuccess" );
                }

                if(ScreenInRoom._pInstance != null && Screen_PremiumShop._pInstance != null)
                {
                	// Converts the button's world position to screen space through the shop's UI
                	// camera, so the effects start at the tapped tile.
                	Vector2 screenPosition = RectTransformUtility.WorldToScreenPoint(Screen_PremiumShop._pInstance._pUiCamera,_buttonAnim.gameObject.transform.position);
                	ScreenInRoom._pInstance.CreateUIRewardFX(screenPosition, ScreenInRoom.eUIRewardType.GEMS, 0.5f);
                	
                	// Only sets how many gem visuals fly out; nothing in this method adds gems. A
                	// bundle type not listed keeps 1, and for example a LARGE bundle spawns 15.
                	int numGems = 1;
	                // number of gem rewards to show
	                switch ( _bundleType )
	                {
	                case GemShop.eGemBundleType.SMALL:
	                    {
	                        numGems = 5;
	                    }
	                    break;
	                case GemShop.eGemBundleType.MEDIUM:
	                    {
	                        numGems = 10;
	                    }
	                    break;
	                case GemShop.eGemBundleType.LARGE:
	                    {
	                        numGems = 15;
	                    }
	                    break;
	                case GemShop.eGemBundleType.GIANT:
	                    {
	                        numGems = 20;
	                    }
	                    break;
	                case GemShop.eGemBundleType.SUPER:
	                    {
	                        numGems = 35;
	                    }
	                    break;
	                case GemShop.eGemBundleType.MEGA:
	                    {
	                        numGems = 50;
	                    }
	                    break;
	                }
	
	                // The analytics call and the purchased event sit inside the screen-existence
	                // check, so they fire only when both ScreenInRoom and Screen_PremiumShop
	                // exist.
	                AnalyticsManager.OnPremiumShopPurchaseAdded(_gemShopItem._pProductId);
	                for(int i=0;i<numGems;i++)
	                {
                    	ScreenInRoom._pInstance.CreateUIReward(screenPosition, ScreenInRoom.eUIRewardType.GEMS, ScreenInRoom.eUIRewardMovement.EXPLODE);
	                }

	                if(_OnGemBundlePurchased!=null)
	                {
						_OnGemBundlePurchased.Invoke();
	                }
	            }
            }
            else
            {
                if(SoundFacade._pExists)
                {
                    SoundFacade._pInstance.PlayOneShotSFX( "GuiPurchaseFail" );
                }
                // Purchase failed
            }
        });
    }
}
