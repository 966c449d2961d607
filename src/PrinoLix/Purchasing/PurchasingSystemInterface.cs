#pragma warning disable 0612

using System;

namespace PrinoLix.Purchasing
{
	/// <summary>
	/// Type of purchasable In-App Product
	/// </summary>
	public enum EPurchaseType
	{
		/// <summary>
		/// NULL is zero so an unset product type matches none of the store categories.
		/// </summary>
		NULL = 0,
		NONCONSUMABLE,
		CONSUMABLE,
		SUBSCRIPTION,
	}

	/// <summary>
	/// The result of the purchase
	/// </summary>
	public enum EPurchaseResult
	{
		/// <summary>
		/// NULL is zero, meaning no result yet; every other value besides SUCCESS is a failure
		/// reason.
		/// </summary>
		NULL = 0,
		SUCCESS,
		FAIL_GENERAL,
		FAIL_PURCHASING_UNAVAILABLE,
		FAIL_BUSY,
		FAIL_INVALID_PRODUCT,
		FAIL_CANCELLED,
		FAIL_DECLINED,
		FAIL_INVALID_RECEIPT,
	}

	/// <summary>
	/// Delegate for when a purchase has been attempted
	/// </summary>
	/// <param name="result"> The result of the purcase </param>
	public delegate void DOnPurchaseResult( EPurchaseResult result );

	/// <summary>
	/// Delegate for onPurchaseRestored
	/// </summary>
	/// <param name="productId">Id of the restored product</param>
	public delegate void DOnPurchaseRestored( string productId );

	/// <summary>
	/// Describes one store product; _pPrice gives the numeric amount in _pCurrencyCode, while
	/// _pPriceString is meant for display.
	/// </summary>
	public interface IProductInfo
	{
		/// <summary>
		/// Product Id
		/// </summary>
		string _pProductId { get; }

		/// <summary>
		/// Store Product Id (if different)
		/// </summary>
		string _pStoreProductId { get; }

		/// <summary>
		/// Type of Purchase
		/// </summary>
		EPurchaseType _pPurchaseType { get; }


		string _pTitle { get; }
		string _pDescription { get; }
		decimal _pPrice { get; }
		string _pCurrencyCode { get; }
		string _pPriceString { get; }
	}
}
