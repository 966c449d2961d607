using LitJson;
using UnityEngine;

/// <summary>
/// One achievement (or daily mission): what to count, how many, and the reward. The type data is a
/// creature level (1-based), a forest level or a spell, as the type needs. The item name keys the saved
/// progress, so it must stay the same across versions.
/// </summary>
[System.Serializable]
public class Achievement
{
	public enum eAchievementType
	{
		MERGE_DM,
		MERGE_TO_MAKE_TYPE,
		NOM_DISCOVERED_TYPE,
		NOM_IN_PLAY_ANY_DM,
		NOM_IN_PLAY_TYPE,
		NOM_PURCHASED_TYPE,
		NOM_PURCHASED_ANY_DM,
		NOM_GAINED_ANY_DM,
		CHESTS_OPENED_DM,
		FRUIT_EATEN_DM,
		BOSSES_DEFEATED_DM,
		ADS_WATCHED_DM,
		LEVEL_REACHED,
		SPELLS_CAST_TOTAL_DM,
		SPELL_CAST_TYPE,
		GAME_TIME_DIE,
	}

	[SerializeField] private string _itemName;
	[SerializeField] private eAchievementType _type;
	[SerializeField] private int _typeData;
	[SerializeField] private int _count;
	[SerializeField] private int _rewardCoins;
	[SerializeField] private int _rewardGems;
	[SerializeField] private string _descriptionNode;
	[SerializeField] private string _description;
	[SerializeField] private int _dependencyId;

	public string _pItemName { get { return _itemName; } }
	public eAchievementType _pType { get { return _type; } }
	public int _pTypeData { get { return _typeData; } }
	public int _pCount { get { return _count; } }
	public int _pRewardCoins { get { return _rewardCoins; } }
	public int _pRewardGems { get { return _rewardGems; } }
	/// <summary>Text node of the description; "(A)" and "(B)" stand for the count and the type data.</summary>
	public string _pDescriptionNode { get { return _descriptionNode; } }
	/// <summary>The description as plain text, shown when there is no text for the node.</summary>
	public string _pDescription { get { return _description; } }
	/// <summary>1-based index of the achievement that must be complete first; 0 for none.</summary>
	public int _pDependencyId { get { return _dependencyId; } }

	/// <summary>Applies the keys the row names; the others keep their values.</summary>
	public bool Configure(JsonData data)
	{
		bool changed = false;
		changed |= GameData.Read(data, "Item Name", ref _itemName);
		changed |= GameData.ReadEnum(data, "Type", ref _type);
		changed |= GameData.Read(data, "Type Data", ref _typeData);
		changed |= GameData.Read(data, "Count", ref _count);
		changed |= GameData.Read(data, "Reward Coins", ref _rewardCoins);
		changed |= GameData.Read(data, "Reward Gems", ref _rewardGems);
		changed |= GameData.Read(data, "Description Node", ref _descriptionNode);
		changed |= GameData.Read(data, "Description", ref _description);
		changed |= GameData.Read(data, "Dependency Id", ref _dependencyId);
		return changed;
	}
}
