using LitJson;
using UnityEngine;

/// <summary>
/// One level of a permanent upgrade (or one double gold pack). The amount is what owning this level gives:
/// a percentage for Tasty (gold per second), Discount (creature prices) and Idle Gathering (offline
/// earnings), hours of offline storage for Idle Storage, hours of double gold for a Double Gold pack.
/// The cost is its price in coins in the shop's upgrades tab. Owned and status are worked out by
/// ControllerUpgrades from the saved levels.
/// </summary>
[System.Serializable]
public class Upgrade
{
	public enum eUpgradeType
	{
		TASTY,
		DISCOUNT,
		IDLE_GATHERING,
		IDLE_STORAGE,
		DOUBLE_GOLD,
	}

	public enum eUpgradeStatus
	{
		LOCKED,
		AVAILABLE,
		OWNED,
	}

	[SerializeField] private eUpgradeType _upgradeType;
	[SerializeField] private int _upgradeLevel;
	[SerializeField] private float _upgradeLevelAmount;
	[SerializeField] private double _upgradeCost;
	[SerializeField] private string _descriptionNode;

	public eUpgradeType _pUpgradeType { get { return _upgradeType; } }
	/// <summary>0-based level within its type.</summary>
	public int _pUpgradeLevel { get { return _upgradeLevel; } }
	public float _pUpgradeLevelAmount { get { return _upgradeLevelAmount; } }
	public double _pUpgradeCost { get { return _upgradeCost; } }
	/// <summary>Text node of the description; "(A)" stands for the amount.</summary>
	public string _pDescriptionNode { get { return _descriptionNode; } }
	/// <summary>Whether this is the last level of its type (set by UpgradeData).</summary>
	public bool _pUpgradeMaxLevel { get; set; }

	public bool _pUpgradeOwned { get; set; }
	public eUpgradeStatus _pUpgradeStatus { get; set; } = eUpgradeStatus.LOCKED;

	/// <summary>Applies the keys the row names; the others keep their values.</summary>
	public bool Configure(JsonData data)
	{
		bool changed = false;
		changed |= GameData.ReadEnum(data, "Type", ref _upgradeType);
		changed |= GameData.Read(data, "Level", ref _upgradeLevel);
		changed |= GameData.Read(data, "Amount", ref _upgradeLevelAmount);
		changed |= GameData.Read(data, "Cost", ref _upgradeCost);
		changed |= GameData.Read(data, "Description Node", ref _descriptionNode);
		return changed;
	}
}
