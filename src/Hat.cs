using UnityEngine;

/// <summary>
/// A hat OmNom can wear, as OmNomController holds them (in eHatType order, so a hat's index in the list is
/// its type). Premium hats cast a spell when OmNom wears one. The unlocked, new and current flags are
/// progress: OmNomController saves and restores them.
/// </summary>
[System.Serializable]
public class Hat
{
	public enum eHatType
	{
		INVALID = -1,
		CAT,
		CROWN,
		FARMER,
		FRUIT,
		MAGICIAN,
	}

	[SerializeField] private eHatType _type = eHatType.INVALID;
	[SerializeField] private bool _isPremium;
	[SerializeField] private string _nameNode;
	[SerializeField] private string _descriptionNode;
	[SerializeField] private Sprite _sprite;

	public Hat() { }

	public Hat(eHatType type, bool isPremium, string nameNode, string descriptionNode, Sprite sprite)
	{
		_type = type;
		_isPremium = isPremium;
		_nameNode = nameNode;
		_descriptionNode = descriptionNode;
		_sprite = sprite;
	}

	public eHatType _pType { get { return _type; } }
	public bool _pIsPremium { get { return _isPremium; } }
	public string _pNameNode { get { return _nameNode; } }
	public string _pDescriptionNode { get { return _descriptionNode; } }
	public Sprite _pSprite { get { return _sprite; } }

	public bool _pIsUnlocked { get; set; }
	/// <summary>Unlocked and not yet seen on the customise screen.</summary>
	public bool _pIsNew { get; set; }
	/// <summary>Worn by OmNom now.</summary>
	public bool _pIsCurrent { get; set; }
}
