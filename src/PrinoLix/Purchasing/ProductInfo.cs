namespace PrinoLix.Purchasing {
/// <summary>
/// A store product as the store describes it in one storefront: the numeric price in its
/// currency and the string the store formats for display.
/// </summary>
public class ProductInfo : IProductInfo {
	public string _pProductId { get; }
	public string _pStoreProductId { get; }
	public EPurchaseType _pPurchaseType { get; }
	public string _pTitle { get; }
	public string _pDescription { get; }
	public decimal _pPrice { get; }
	public string _pCurrencyCode { get; }
	public string _pPriceString { get; }

	public ProductInfo(string productId, string storeProductId, EPurchaseType purchaseType, string title, string description,
		decimal price, string currencyCode, string priceString) {
		_pProductId = productId;
		_pStoreProductId = storeProductId;
		_pPurchaseType = purchaseType;
		_pTitle = title;
		_pDescription = description;
		_pPrice = price;
		_pCurrencyCode = currencyCode;
		_pPriceString = priceString;
	}
}
}
