using LitJson;
using UnityEngine;

/// <summary>
/// The instant gold packs of the premium shop (hours of earnings for gems), filled from the game data's
/// "Gold Shop" rows. Their prices and hours are GameData's _pInstantGold* values.
/// </summary>
public class GoldShop : ScriptableObject
{
	public enum eGoldBundleType
	{
		SMALL,
		MEDIUM,
		LARGE,
	}

	[SerializeField] private GoldShopItem[] _goldShopItems = new GoldShopItem[0];

	public GoldShopItem[] _pGoldShopItems { get { return _goldShopItems; } }

	public bool Configure(JsonData configData)
	{
		return GameData.ConfigureRows(ref _goldShopItems, configData, (row, data) => row.Configure(data));
	}
}
