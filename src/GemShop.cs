/*
 * Holds the designer-set list of gem bundles as a ScriptableObject and builds a second, in-game
 * array from it that remote JSON can tune. Configure must run before _pGemShopItemsInGame is read,
 * because that array is null until then. FindItemByProductId searches the serialized list, not the
 * in-game one.
 */
using LitJson;
using UnityEngine;
using PrinoLix.Purchasing;

public class GemShop : ScriptableObject
{
    public enum eGemBundleType
    {
        SMALL,
        MEDIUM,
        LARGE,
        GIANT,
        SUPER,
        MEGA
    }
	
	[SerializeField] private GemShopItem[] _gemShopItems;
	public GemShopItem[] _pGemShopItems
	{
		get
		{
			return _gemShopItems;
		}
	}
	
	/// <summary>
	/// Array.Copy copies references here, so both arrays point at the same GemShopItem objects, and
	/// the tuning in Configure also changes what _pGemShopItems returns.
	/// </summary>
	private GemShopItem[] _gemShopItemsInGame;
	public GemShopItem[] _pGemShopItemsInGame
	{
		get
		{
			return _gemShopItemsInGame;
		}
	}
	
	//Find item by product id within the shop
	public GemShopItem FindItemByProductId(string productId)
	{
		return System.Array.Find(_gemShopItems, g => g._pProductId == productId);
	}
	
	const string DEBUG_LOG_PREFIX = "[GemShop] ";
	
	public void Configure(JsonData configData)
	{
		_gemShopItemsInGame = new GemShopItem[_gemShopItems.Length];
		System.Array.Copy(_gemShopItems, _gemShopItemsInGame, _gemShopItems.Length);

		if (configData == null)
			return;
		if (!configData.IsArray)
			return;
		// Overrides apply only to a JSON array with exactly one entry per item, matched by index;
		// with six items and a five-entry array nothing is changed.
		if (configData.Count != _gemShopItemsInGame.Length)
			return;

		const string KEY_PARAM_GEM_AMOUNT = "Gems";
		const string KEY_PARAM_BONUS = "Bonus";
		
		for (int i = 0; i < configData.Count; i++)
		{
			if (configData[i] != null && _gemShopItemsInGame[i] != null)
			{
				_gemShopItemsInGame[i]._pRoundedGems = configData[i].TryGetInt(KEY_PARAM_GEM_AMOUNT, _gemShopItemsInGame[i]._pRoundedGems);
				_gemShopItemsInGame[i]._pBonus = configData[i].TryGetInt(KEY_PARAM_BONUS, _gemShopItemsInGame[i]._pBonus);
			}
		}
	}
}

[System.Serializable]
public class GemShopItem
{
    [SerializeField] private GemShop.eGemBundleType _bundleType;
    public GemShop.eGemBundleType _pBundleType
    {
        get { return _bundleType; }
    }
	
	
	[SerializeField] private string _productId;
	public string _pProductId
	{
		get
		{
			return _productId;
		}
	}
	
    [SerializeField] private float _cost;
	
    [SerializeField] private int _baseGems;
    public int _pBaseGems
    {
        get { return _baseGems; }
    }

	
    [SerializeField] private int _bonus;

    [SerializeField] private float _purchasedGems;
    public float _pPurchasedGems
    {
        get { return _purchasedGems; }
    }

    /// <summary>
    /// Only this value and _bonus have setters; Configure writes them from the "Gems" and "Bonus"
    /// keys, passing the current value as the fallback.
    /// </summary>
    [SerializeField] private int _roundedGems;
	public int _pRoundedGems
    {
        get { return _roundedGems; }
		set { _roundedGems = value; }
    }
	public int _pBonus
    {
        get { return _bonus; }
		set { _bonus = value; }
    }

    [SerializeField] private string _tag;
    public string _pTag
    {
        get { return _tag; }
    }
}
