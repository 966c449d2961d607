using LitJson;
using UnityEngine;

/// <summary>
/// The creature levels, index 0 first: what each level earns and costs and how it looks. Filled from the
/// game data's "Monsters" rows.
/// </summary>
public class MonsterData : ScriptableObject
{
	[SerializeField] private Monster[] _monsters = new Monster[0];

	public Monster[] _pMonsters { get { return _monsters; } }

	public bool Configure(JsonData configData)
	{
		return GameData.ConfigureRows(ref _monsters, configData, (row, data) => row.Configure(data));
	}
}
