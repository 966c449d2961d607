using System;
using UnityEngine;
using TMPro;
using PrinoLix.Purchasing;

/// <summary>
/// Popup for a gem spend the player cannot afford: it tells how many gems are missing and offers the smallest gem
/// bundle that covers them (the largest when none does). Buying it raises _OnMissingGemBundlePurchased and
/// closes the popup; the spend itself is left to the player to try again.
/// </summary>
public class Screen_GemPurchasePopup : ScreenFadingPopup
{
	private const string DEBUG_LOG_PREFIX = "[Screen_GemPurchasePopup] ";

	/// <summary>Raised when the bundle offered here is bought.</summary>
	public static Action _OnMissingGemBundlePurchased;

	private static Screen_GemPurchasePopup _instance;

	public static Screen_GemPurchasePopup _pInstance
	{
		get { return _instance; }
	}

	[SerializeField]
	private TextMeshProUGUI _missingGemsText = null;
	[SerializeField]
	private TextMeshProUGUI _bundleGemsText = null;
	[SerializeField]
	private TextMeshProUGUI _bundleCostText = null;
	[SerializeField]
	private GameObject _loadingSpinner = null;
	[SerializeField]
	private Animation _btnBuyAnim = null;
	[SerializeField]
	private Animation _btnCloseAnim = null;

	private ulong _missingGems;
	private GemShopItem _offeredItem;
	private bool _isPurchasing;

	/// <summary>
	/// True when the player has the gems for the spend. Otherwise the popup opens with a bundle that covers the
	/// shortfall, and false is returned.
	/// </summary>
	public static bool CheckIfCanAffordGemPurchase(ulong cost)
	{
		ulong gems = ControllerCurrency._pGems;
		if (gems >= cost)
		{
			return true;
		}

		Debug.Log(DEBUG_LOG_PREFIX + "Cannot afford " + cost + " gems (has " + gems + ")");

		if (_instance != null && !_instance._pIsShowing && Facades<ScreenFacade>.Instance != null)
		{
			_instance._missingGems = cost - gems;
			Facades<ScreenFacade>.Instance.ShowPopupOverlay(_instance);
		}

		return false;
	}

	protected override void Awake()
	{
		base.Awake();
		_instance = this;
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	protected override void OnShowScreen()
	{
		base.OnShowScreen();

		_isPurchasing = false;
		if (_loadingSpinner != null)
		{
			_loadingSpinner.SetActive(false);
		}

		_offeredItem = FindBundleFor(_missingGems);

		if (_missingGemsText != null)
		{
			_missingGemsText.text = _missingGems.ToString();
		}
		if (_bundleGemsText != null)
		{
			_bundleGemsText.text = _offeredItem != null ? _offeredItem._pRoundedGems.ToString() : "";
		}
		if (_bundleCostText != null)
		{
			ProductInfo productInfo = _offeredItem != null && PurchaseFacade._pInstance != null ? PurchaseFacade._pInstance.GetProductInfo(_offeredItem._pProductId) as ProductInfo : null;
			_bundleCostText.text = productInfo != null ? productInfo._pPriceString : "";
		}
	}

	/// <summary>The smallest in-game gem bundle holding at least the missing gems, else the largest one.</summary>
	private static GemShopItem FindBundleFor(ulong missingGems)
	{
		if (GameData._pInstance == null || GameData._pInstance._gemShop == null || GameData._pInstance._gemShop._pGemShopItemsInGame == null)
		{
			return null;
		}

		GemShopItem best = null;
		GemShopItem largest = null;
		foreach (GemShopItem item in GameData._pInstance._gemShop._pGemShopItemsInGame)
		{
			if (item == null)
			{
				continue;
			}

			if (largest == null || item._pRoundedGems > largest._pRoundedGems)
			{
				largest = item;
			}

			if ((ulong)Mathf.Max(item._pRoundedGems, 0) >= missingGems && (best == null || item._pRoundedGems < best._pRoundedGems))
			{
				best = item;
			}
		}

		return best ?? largest;
	}

	protected override void OnDeviceBackButtonPressed(ref bool isHandled)
	{
		if (isHandled)
		{
			return;
		}

		isHandled = true;
		BtnClose();
	}

	public void BtnBuy()
	{
		if (_pIsExiting || _isPurchasing || _offeredItem == null)
		{
			return;
		}

		PlayButtonAnimation(_btnBuyAnim);

		if (ControllerIAP._pInstance == null || !ControllerIAP._pInstance.CheckCanMakePurchasesAndShowPopUp())
		{
			return;
		}

		_isPurchasing = true;
		if (_loadingSpinner != null)
		{
			_loadingSpinner.SetActive(true);
		}

		ControllerIAP._pInstance.MakePurchase(_offeredItem._pProductId, success =>
		{
			_isPurchasing = false;
			if (_loadingSpinner != null)
			{
				_loadingSpinner.SetActive(false);
			}

			if (!success)
			{
				if (SoundFacade._pExists)
				{
					SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseFail");
				}
				return;
			}

			if (SoundFacade._pExists)
			{
				SoundFacade._pInstance.PlayOneShotSFX("GuiPurchaseSuccess");
			}

			AnalyticsManager.OnPremiumShopPurchaseAdded(_offeredItem._pProductId);
			_OnMissingGemBundlePurchased?.Invoke();
			Exit();
		});
	}

	public void BtnClose()
	{
		if (_pIsExiting || _isPurchasing)
		{
			return;
		}

		Exit(PlayButtonAnimation(_btnCloseAnim));
		if (SoundFacade._pExists)
		{
			SoundFacade._pInstance.PlayOneShotSFX("GuiBack");
		}
	}
}
