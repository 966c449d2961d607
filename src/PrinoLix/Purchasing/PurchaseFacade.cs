using System;
using System.Collections.Generic;
using Billing;
using InitialisationProxy;
using UnityEngine;

namespace PrinoLix.Purchasing {
/// <summary>
/// Singleton entry point to the store's in-app billing. Initialised through InitialisationProxy
/// after the game data: it registers the game's product ids with the store, keeps the store's
/// product info, runs one purchase at a time, and once initialised restores what the store
/// account owns through _pOnPurchaseRestored.
/// </summary>
public class PurchaseFacade : MonoBehaviour, ITarget {
	private const string LOG_TAG = "[PurchaseFacade] ";

	//================================================================================
	// Events

	/// <summary>
	/// Raised once the store has answered with the products, before the owned ones are restored.
	/// </summary>
	public static event Action _pOnInitialised;

	/// <summary>
	/// Raised for every owned non-consumable and live subscription on each restore, so the
	/// handler must be safe to run again for the same product.
	/// </summary>
	public static event DOnPurchaseRestored _pOnPurchaseRestored;

	//================================================================================
	// Variables

	private readonly Dictionary<string, ProductInfo> _products = new Dictionary<string, ProductInfo>();
	private InitialisationState _initState;

	//================================================================================
	// Properties

	public static PurchaseFacade _pInstance { get; private set; }

	public bool _pIsInitialised { get; private set; }

	/// <summary>
	/// True while the store's purchase sheet is up, from MakePurchase until its answer.
	/// </summary>
	public bool _pIsMakingPurchase { get; private set; }

	//================================================================================
	// MonoBehaviour Methods

	private void Awake() {
		if (_pInstance != null) {
			Debug.LogError(LOG_TAG + "Instance already exists");
			UnityEngine.Object.Destroy(gameObject);
			return;
		}

		_pInstance = this;
	}

	private void OnDestroy() {
		if (_pInstance == this) {
			_pInstance = null;
		}
	}

	//================================================================================
	// Public

	/// <summary>
	/// Whether the store account owns the product now. Consumables and products unknown to the
	/// store are never owned, and nothing is owned before initialisation.
	/// </summary>
	public bool IsPurchased(string productId) {
		ProductInfo productInfo = GetProductInfo(productId);
		if (!_pIsInitialised || productInfo == null || productInfo._pPurchaseType == EPurchaseType.CONSUMABLE) {
			return false;
		}

		return StoreStandIn.IsOwned(productId);
	}

	/// <summary>
	/// The product as the account's storefront shows it; null before initialisation or for an id
	/// the store does not sell.
	/// </summary>
	public ProductInfo GetProductInfo(string productId) {
		ProductInfo productInfo;
		if (productId == null || !_products.TryGetValue(productId, out productInfo)) {
			return null;
		}

		return productInfo;
	}

	/// <summary>
	/// The product as a fixed storefront (e.g. "US") prices it, whatever the account's own
	/// storefront; null when the product or the storefront is unknown.
	/// </summary>
	public IProductInfo GetStaticLocaleProductInfo(string productId, string countryCode) {
		ProductInfo productInfo = GetProductInfo(productId);
		if (productInfo == null) {
			return null;
		}

		StoreProduct storeProduct = StoreStandIn.GetProduct(productId, countryCode);
		return (storeProduct != null) ? ToProductInfo(storeProduct, productInfo._pPurchaseType) : null;
	}

	/// <summary>
	/// The currency the store prices the products in, taken from the first product that names
	/// one; null before initialisation.
	/// </summary>
	public string FindCurrencyCode() {
		foreach (ProductInfo productInfo in _products.Values) {
			if (!string.IsNullOrEmpty(productInfo._pCurrencyCode)) {
				return productInfo._pCurrencyCode;
			}
		}

		return null;
	}

	/// <summary>
	/// Opens the store's purchase sheet. onResult gets SUCCESS only when the store took payment;
	/// it is called at once with a failure when purchasing is unavailable, another purchase is
	/// under way, or the product is unknown.
	/// </summary>
	public void MakePurchase(string productId, DOnPurchaseResult onResult) {
		EPurchaseResult refusal = EPurchaseResult.NULL;
		if (!_pIsInitialised) {
			refusal = EPurchaseResult.FAIL_PURCHASING_UNAVAILABLE;
		} else if (_pIsMakingPurchase) {
			refusal = EPurchaseResult.FAIL_BUSY;
		} else if (GetProductInfo(productId) == null) {
			refusal = EPurchaseResult.FAIL_INVALID_PRODUCT;
		}

		if (refusal != EPurchaseResult.NULL) {
			Debug.LogError(LOG_TAG + "MakePurchase " + productId + ": " + refusal);
			onResult?.Invoke(refusal);
			return;
		}

		Debug.Log(LOG_TAG + "MakePurchase: " + productId);
		_pIsMakingPurchase = true;
		StoreStandIn.Purchase(productId, (PurchaseAnswer answer) => {
			_pIsMakingPurchase = false;

			EPurchaseResult result = ToPurchaseResult(answer);
			Debug.Log(LOG_TAG + "MakePurchase " + productId + ": " + result);
			onResult?.Invoke(result);
		});
	}

	/// <summary>
	/// Asks the store what the account owns and raises _pOnPurchaseRestored for each of the
	/// game's products among them.
	/// </summary>
	public void RestorePurchases() {
		if (!_pIsInitialised) {
			Debug.LogError(LOG_TAG + "RestorePurchases: not initialised");
			return;
		}

		foreach (string productId in StoreStandIn.OwnedProducts()) {
			if (GetProductInfo(productId) == null) {
				continue;
			}

			Debug.Log(LOG_TAG + "RestorePurchases: " + productId);
			_pOnPurchaseRestored?.Invoke(productId);
		}
	}

	//================================================================================
	// Private

	private void Init() {
		Dictionary<string, EPurchaseType> gameProducts = CollectGameProducts();
		if (gameProducts.Count == 0) {
			Debug.LogError(LOG_TAG + "Init: no product ids in the game data; purchasing unavailable");
			return;
		}

		List<KeyValuePair<string, ProductKind>> definitions = new List<KeyValuePair<string, ProductKind>>();
		foreach (KeyValuePair<string, EPurchaseType> product in gameProducts) {
			definitions.Add(new KeyValuePair<string, ProductKind>(product.Key, ToProductKind(product.Value)));
		}

		_products.Clear();
		foreach (StoreProduct storeProduct in StoreStandIn.Connect(definitions)) {
			EPurchaseType purchaseType;
			if (gameProducts.TryGetValue(storeProduct.Id, out purchaseType)) {
				_products[storeProduct.Id] = ToProductInfo(storeProduct, purchaseType);
			}
		}

		if (_products.Count == 0) {
			Debug.LogError(LOG_TAG + "Init: the store sells none of the game's products; purchasing unavailable");
			return;
		}

		_pIsInitialised = true;
		Debug.Log(LOG_TAG + "Init: " + _products.Count + " products, currency " + FindCurrencyCode());

		_pOnInitialised?.Invoke();

		// Owned non-consumables and subscriptions come back on every start, as the store replays
		// them.
		RestorePurchases();
	}

	/// <summary>
	/// The product ids the game data names: the membership is a subscription, the gem packs are
	/// consumables, and the daily offers and the level, welcome, super and gold statue bundles are
	/// bought once. An id met twice keeps its first type.
	/// </summary>
	private static Dictionary<string, EPurchaseType> CollectGameProducts() {
		Dictionary<string, EPurchaseType> products = new Dictionary<string, EPurchaseType>();
		GameData gameData = GameData._pInstance;
		if (gameData == null) {
			return products;
		}

		AddProduct(products, gameData._pMembershipProductId, EPurchaseType.SUBSCRIPTION);

		if (gameData._gemShop != null && gameData._gemShop._pGemShopItems != null) {
			foreach (GemShopItem gemShopItem in gameData._gemShop._pGemShopItems) {
				AddProduct(products, gemShopItem?._pProductId, EPurchaseType.CONSUMABLE);
			}
		}

		if (gameData._dailyOffers != null && gameData._dailyOffers._pOffers != null) {
			foreach (DailyOffer dailyOffer in gameData._dailyOffers._pOffers) {
				AddProduct(products, dailyOffer?._pProductId, EPurchaseType.NONCONSUMABLE);
			}
		}

		Bundles bundles = gameData._bundles;
		if (bundles != null) {
			if (bundles._pBundles != null) {
				foreach (Bundle bundle in bundles._pBundles) {
					AddProduct(products, bundle?._pProductId, EPurchaseType.NONCONSUMABLE);
				}
			}

			AddProduct(products, bundles._pWelcomeBundle1InGame?._pProductId, EPurchaseType.NONCONSUMABLE);
			AddProduct(products, bundles._pWelcomeBundle2InGame?._pProductId, EPurchaseType.NONCONSUMABLE);
			AddProduct(products, bundles._pSuperBundleInGame?._pProductId, EPurchaseType.NONCONSUMABLE);
			AddProduct(products, bundles._pGoldStatueBundle1ProductId, EPurchaseType.NONCONSUMABLE);
			AddProduct(products, bundles._pGoldStatueBundle2ProductId, EPurchaseType.NONCONSUMABLE);
			AddProduct(products, bundles._pGoldStatueBundle3ProductId, EPurchaseType.NONCONSUMABLE);
		}

		return products;
	}

	private static void AddProduct(Dictionary<string, EPurchaseType> products, string productId, EPurchaseType purchaseType) {
		if (!string.IsNullOrEmpty(productId) && !products.ContainsKey(productId)) {
			products.Add(productId, purchaseType);
		}
	}

	private static ProductKind ToProductKind(EPurchaseType purchaseType) {
		switch (purchaseType) {
			case EPurchaseType.CONSUMABLE:
				return ProductKind.Consumable;
			case EPurchaseType.SUBSCRIPTION:
				return ProductKind.Subscription;
			default:
				return ProductKind.NonConsumable;
		}
	}

	private static EPurchaseResult ToPurchaseResult(PurchaseAnswer answer) {
		switch (answer) {
			case PurchaseAnswer.Paid:
				return EPurchaseResult.SUCCESS;
			case PurchaseAnswer.Cancelled:
				return EPurchaseResult.FAIL_CANCELLED;
			case PurchaseAnswer.AlreadyOwned:
				return EPurchaseResult.FAIL_DECLINED;
			case PurchaseAnswer.UnknownProduct:
				return EPurchaseResult.FAIL_INVALID_PRODUCT;
			default:
				return EPurchaseResult.FAIL_GENERAL;
		}
	}

	private static ProductInfo ToProductInfo(StoreProduct storeProduct, EPurchaseType purchaseType) {
		return new ProductInfo(storeProduct.Id, storeProduct.Id, purchaseType, storeProduct.Title, storeProduct.Description,
			storeProduct.Price, storeProduct.CurrencyCode, storeProduct.PriceString);
	}

	//================================================================================
	// ITarget

	InitialisationState ITarget._pInitialisationState {
		get => _initState;
		set => _initState = value;
	}

	void ITarget.OnStartInitialising() {
		_initState = InitialisationState.INITIALISING;
		Init();
		// The store stand-in answers the product query at once; a failed initialisation still
		// finishes, leaving purchasing unavailable.
		_initState = InitialisationState.FINISHED;
	}

	InitialisationState ITarget.OnUpdateInitialising() {
		return _initState;
	}
}
}
