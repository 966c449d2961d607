using LitJson;
using UnityEngine;

/// <summary>
/// One kind of nomball, the creature hatched from eggs. Rarer kinds hatch from rarer eggs and take longer
/// to grow out of the ball; shards (from duplicates) level a nomball up. Its sprites, one per growth state,
/// are Resources paths loaded when first asked for.
/// </summary>
[System.Serializable]
public class Nomball
{
	[SerializeField] private string _analyticsID;
	[SerializeField] private string _displayName;
	[SerializeField] private string _displayNameNode;
	[SerializeField] private string _descriptionNode;
	[SerializeField] private GameDefines.eRarity _rewardRarity = GameDefines.eRarity.COMMON;
	[SerializeField] private float _timeAsBall;
	[SerializeField] private int _shardUpgradeBase;
	[SerializeField] private int _shardUpgradeMultiplier;
	[SerializeField] private string[] _stateSprites = new string[0];

	private Sprite[] _stateSpriteAssets;

	public string _pAnalyticsID { get { return _analyticsID; } }
	/// <summary>The name as data; it also tells kinds apart.</summary>
	public string _pDisplayName { get { return _displayName; } }
	public string _pDisplayNameNode { get { return _displayNameNode; } }
	public string _pDescriptionNode { get { return _descriptionNode; } }
	public GameDefines.eRarity _pRewardRarity { get { return _rewardRarity; } }
	/// <summary>Seconds a newly hatched nomball stays a ball.</summary>
	public float _pTimeAsBall { get { return _timeAsBall; } }
	/// <summary>Shards for the next level: base + multiplier × level (levels 0 and 1 alike).</summary>
	public int _pShardUpgradeBase { get { return _shardUpgradeBase; } }
	public int _pShardUpgradeMultiplier { get { return _shardUpgradeMultiplier; } }

	/// <summary>The sprite of a growth state; a state past the list shows the last one.</summary>
	public Sprite GetSpriteForState(GameDefines.eNomballState state)
	{
		if (_stateSprites == null || _stateSprites.Length == 0) { return null; }

		int index = Mathf.Clamp((int)state, 0, _stateSprites.Length - 1);
		if (_stateSpriteAssets == null || _stateSpriteAssets.Length != _stateSprites.Length)
		{
			_stateSpriteAssets = new Sprite[_stateSprites.Length];
		}
		if (_stateSpriteAssets[index] == null && !string.IsNullOrEmpty(_stateSprites[index]))
		{
			_stateSpriteAssets[index] = Resources.Load<Sprite>(_stateSprites[index]);
		}
		return _stateSpriteAssets[index];
	}

	/// <summary>Applies the keys the row names; the others keep their values.</summary>
	public bool Configure(JsonData data)
	{
		bool changed = false;
		changed |= GameData.Read(data, "Analytics ID", ref _analyticsID);
		changed |= GameData.Read(data, "Display Name", ref _displayName);
		changed |= GameData.Read(data, "Display Name Node", ref _displayNameNode);
		changed |= GameData.Read(data, "Description Node", ref _descriptionNode);
		changed |= GameData.ReadEnum(data, "Rarity", ref _rewardRarity);
		changed |= GameData.Read(data, "Time As Ball", ref _timeAsBall);
		changed |= GameData.Read(data, "Shard Upgrade Base", ref _shardUpgradeBase);
		changed |= GameData.Read(data, "Shard Upgrade Multiplier", ref _shardUpgradeMultiplier);
		if (GameData.Read(data, "Sprites", ref _stateSprites)) { _stateSpriteAssets = null; changed = true; }
		return changed;
	}
}
