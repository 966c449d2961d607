/*
 * Shows the price of one gold statue offer and buys it when its button is pressed. Setup picks the
 * product id from game data and fills the price texts. BtnOnPurchasePressed needs that id, so a
 * press before a successful Setup does nothing. A successful purchase plays feedback, reports
 * analytics and schedules RemoveBundle, which asks ControllerBundles to drop the offer.
 */
using PrinoLix.Purchasing;
using GameDefines;
using TMPro;
using UnityEngine;

public class GoldStatueBundleSlot : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "[GoldStatueBundleSlot] ";

    [SerializeField] private TMP_Text _bundleCostText;
    [SerializeField] private TMP_Text _bundlePrevCostText;
    [SerializeField] private Animation _bundleButtonAnim;

    [SerializeField] private Animation _purchasedAnim;

    /// <summary>
    /// Set only in the success callback; after that, every later press returns early.
    /// </summary>
    private bool _hasBeenPurchased = false;
    private string _productId;
    private Camera _uiCamera;

	public void Setup()
	{
		if (GameData._pInstance == null)
		{
			return;
		}

		if (GameData._pInstance._bundles == null)
		{
			return;
		}

		_uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();

		// A value of 1 or 2 selects that bundle; any other value, including 0, falls through to
		// the third.
		if(GameData._pInstance._pGoldStatueBundleToUse == 1)
		{
			_productId = GameData._pInstance._bundles._pGoldStatueBundle1ProductId;
		}
		else if(GameData._pInstance._pGoldStatueBundleToUse == 2)
		{
			_productId = GameData._pInstance._bundles._pGoldStatueBundle2ProductId;
		}
		else
		{
			_productId = GameData._pInstance._bundles._pGoldStatueBundle3ProductId;
		}

		if (string.IsNullOrEmpty(_productId))
		{
			Debug.LogError("Gold Statue Product Id is null or empty");
			return;
		}
		
		string currencySymbol = "£";
		// These placeholders stay on screen when the purchase facade or the product info is
		// missing.
		string poundPriceString = currencySymbol + "INVALID";
		
        string poundPostPriceString = currencySymbol + "INVALID";
		
        if (PurchaseFacade._pInstance != null)
		{
			ProductInfo productInfo = PurchaseFacade._pInstance.GetProductInfo(_productId) as ProductInfo;
			
			if(productInfo != null)
			{
				poundPriceString = productInfo._pPriceString;
				// The second price is the price plus the price times the multiplier, formatted
				// with two decimals and no currency sign: a price of 4.99 with a multiplier of 2
				// gives 4.99 + 9.98 = "14.97".
				poundPostPriceString = (productInfo._pPrice + (productInfo._pPrice) * (decimal)GameData._pInstance._pGoldStatueBundleTimesValue).ToString("N2");
			}
		}

        // Text is assigned only when it differs, so a repeated Setup leaves unchanged labels
        // alone.
        if (_bundleCostText != null && _bundleCostText.text != poundPriceString)
        {
            _bundleCostText.text = poundPriceString;
        }

        if (_bundlePrevCostText != null && _bundlePrevCostText.text != poundPostPriceString)
        {
            _bundlePrevCostText.text = poundPostPriceString;
        }
    }

    //Triggered by Pressing Button
    public void BtnOnPurchasePressed()
    {
        //Early out if Ftue is Active
        if (ControllerFtue._pFtueActive == true)
            return;

        if (_hasBeenPurchased == true)
            return;

        if (ControllerUpgrades.instance == null)
            return;
        if (MergeManager._pInstance == null)
            return;

        if (ControllerIAP._pInstance == null)
            return;

        if (string.IsNullOrEmpty(_productId))
            return;
		
        // The press animation plays even when the store check below then refuses the purchase.
        if (_bundleButtonAnim != null)
        {
            _bundleButtonAnim.Rewind();
            _bundleButtonAnim.Play();
        }

        // If Purchasing isn't available or store is not on track, show appropriate pop up and do not make purchase
        if (ControllerIAP._pInstance.CheckCanMakePurchasesAndShowPopUp() == false)
            return;

        Screen_PremiumShop._pInstance.ShowLoadingSpinner();
        // The callback hides the spinner first, for both success and failure.
        ControllerIAP._pInstance.MakePurchase(_productId, delegate(bool success)
        {
            Screen_PremiumShop._pInstance.HideLoadingSpinner();

            if (success)
            {
                if (SoundFacade._pExists == true)
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");

                Vector2 spawnPos;

                if (ScreenInRoom._pInstance != null)
                {
                    // The reward effect starts at the button's screen position, as seen by the UI
                    // camera found in Setup.
                    spawnPos = RectTransformUtility.WorldToScreenPoint(_uiCamera, _bundleButtonAnim.gameObject.transform.position);

                    ScreenInRoom._pInstance.CreateUIRewardFX(spawnPos, ScreenInRoom.eUIRewardType.COINS, 1f);
                }

                //Analytics - Send Purchase
                AnalyticsManager.OnPremiumShopPurchaseAdded(_productId);

                // Invoke looks the method up by name after 2.2 seconds, which leaves time for the
                // purchased animation; renaming RemoveBundle breaks this without a compile error.
                Invoke("RemoveBundle", 2.2f);
				
                if (_purchasedAnim != null)
                {
                    _purchasedAnim.Play();
                }
				
				_hasBeenPurchased = true;
            }
            else
            {
                if (SoundFacade._pExists == true)
                    SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");
            }
        });
    }
	
	private void RemoveBundle()
	{
		ControllerBundles._pInstance.RemoveBundle(_productId);
	}
}
