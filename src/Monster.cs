/*
 * Holds the tuning values of one creature level. Unity serializes them, and Configure overwrites
 * them from one game-data row. The icon and text material are stored as Resources paths. On first
 * read each is loaded with Resources.Load and cached in a field Unity does not serialize.
 * Configure clears a cache whenever its path key is read, so the next read loads the new path.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// One creature level. Its icon and level-text material are Resources paths, loaded when first asked for.
/// The gift levels are the levels given while this level is the highest one reached.
/// </summary>
[System.Serializable]
public class Monster
{
	[SerializeField] private string _name;
	[SerializeField] private string _nameNode;
	[SerializeField] private string _icon;
	[SerializeField] private string _textMaterial;
	/// <summary>
	/// Both colours stay white until a row sets them.
	/// </summary>
	[SerializeField] private Color _colour = Color.white;
	[SerializeField] private Color _colourBG = Color.white;
	[SerializeField] private double _goldPerSecond;
	[SerializeField] private double _offlineEarningsPerSecond;
	[SerializeField] private double _cost;
	[SerializeField] private int _dustCost;
	[SerializeField] private int _gemCost;
	[SerializeField] private float _moveSpeed;
	[SerializeField] private float _attackStrength;
	[SerializeField] private int _freeGiftLevel;
	[SerializeField] private int _quickBuyLevel;
	[SerializeField] private int _redAdGiftLevelSmall;
	[SerializeField] private int _redAdGiftLevelLarge;

	/// <summary>
	/// These caches have no SerializeField, so Unity does not save them; they are rebuilt from the
	/// paths on demand.
	/// </summary>
	private Sprite _iconSprite;
	private Material _textMaterialAsset;

	public string _pName { get { return _name; } }
	public string _pNameNode { get { return _nameNode; } }
	public Color _pColour { get { return _colour; } }
	public Color _pColourBG { get { return _colourBG; } }
	public double _pGoldPerSecond { get { return _goldPerSecond; } }
	public double _pOfflineEarningsPerSecond { get { return _offlineEarningsPerSecond; } }
	public double _pCost { get { return _cost; } }
	public int _pDustCost { get { return _dustCost; } }
	public int _pGemCost { get { return _gemCost; } }
	public float _pMoveSpeed { get { return _moveSpeed; } }
	public float _pAttackStrength { get { return _attackStrength; } }
	public int _pFreeGiftLevel { get { return _freeGiftLevel; } }
	public int _pQuickBuyLevel { get { return _quickBuyLevel; } }
	public int _pRedAdGiftLevelSmall { get { return _redAdGiftLevelSmall; } }
	public int _pRedAdGiftLevelLarge { get { return _redAdGiftLevelLarge; } }

	public Sprite _pIconSprite
	{
		get
		{
			// A null or empty path returns null without calling Resources. A load that finds
			// nothing leaves the cache null, so the load is tried again on every read.
			if (_iconSprite == null && !string.IsNullOrEmpty(_icon)) { _iconSprite = Resources.Load<Sprite>(_icon); }
			return _iconSprite;
		}
	}

	public Material _pTextMaterial
	{
		get
		{
			// Same rule as the icon: if nothing loads, the next read loads again.
			if (_textMaterialAsset == null && !string.IsNullOrEmpty(_textMaterial)) { _textMaterialAsset = Resources.Load<Material>(_textMaterial); }
			return _textMaterialAsset;
		}
	}

	/// <summary>Applies the keys the row names; the others keep their values.</summary>
	public bool Configure(JsonData data)
	{
		bool changed = false;
		// The non-short-circuiting |= makes every Read run even after changed is true; with || the
		// later keys would be skipped once one matched.
		changed |= GameData.Read(data, "Name", ref _name);
		changed |= GameData.Read(data, "Name Node", ref _nameNode);
		// The cache is cleared and changed is set only when Read reports the key, so the other
		// rows keep their loaded sprite.
		if (GameData.Read(data, "Icon", ref _icon)) { _iconSprite = null; changed = true; }
		if (GameData.Read(data, "Text Material", ref _textMaterial)) { _textMaterialAsset = null; changed = true; }
		changed |= GameData.Read(data, "Colour", ref _colour);
		changed |= GameData.Read(data, "Colour BG", ref _colourBG);
		changed |= GameData.Read(data, "Gold Per Second", ref _goldPerSecond);
		changed |= GameData.Read(data, "Offline Earnings Per Second", ref _offlineEarningsPerSecond);
		changed |= GameData.Read(data, "Cost", ref _cost);
		changed |= GameData.Read(data, "Dust Cost", ref _dustCost);
		changed |= GameData.Read(data, "Gem Cost", ref _gemCost);
		changed |= GameData.Read(data, "Move Speed", ref _moveSpeed);
		changed |= GameData.Read(data, "Attack Strength", ref _attackStrength);
		changed |= GameData.Read(data, "Free Gift Level", ref _freeGiftLevel);
		changed |= GameData.Read(data, "Quick Buy Level", ref _quickBuyLevel);
		changed |= GameData.Read(data, "Red Ad Gift Level Small", ref _redAdGiftLevelSmall);
		changed |= GameData.Read(data, "Red Ad Gift Level Large", ref _redAdGiftLevelLarge);
		// The result is true if at least one Read returned true; a row that names none of these
		// keys gives false.
		return changed;
	}
}
