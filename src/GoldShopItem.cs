using LitJson;
using UnityEngine;

/// <summary>
/// One instant gold pack of the gold shop; a GoldShopSlot shows the pack of its own bundle type.
/// </summary>
[System.Serializable]
public class GoldShopItem
{
	[SerializeField] private GoldShop.eGoldBundleType _bundleType;

	public GoldShop.eGoldBundleType _pBundleType { get { return _bundleType; } }

	/// <summary>Applies the keys the row names; the others keep their values.</summary>
	public bool Configure(JsonData data)
	{
		return GameData.ReadEnum(data, "Bundle Type", ref _bundleType);
	}
}
