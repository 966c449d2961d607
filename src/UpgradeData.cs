/*
 * Holds the upgrade levels read from the configuration rows and, after each Configure, marks the
 * highest level of each type.
 */
using LitJson;
using UnityEngine;

/// <summary>
/// Every upgrade level, of all types, filled from the game data's "Upgrades" rows.
/// </summary>
public class UpgradeData : ScriptableObject
{
	[SerializeField] private Upgrade[] _upgrades = new Upgrade[0];

	public Upgrade[] _pUpgrade { get { return _upgrades; } }

	public bool Configure(JsonData configData)
	{
		bool changed = GameData.ConfigureRows(ref _upgrades, configData, (row, data) => row.Configure(data));
		MarkMaxLevels();
		return changed;
	}

	private void MarkMaxLevels()
	{
		foreach (Upgrade upgrade in _upgrades)
		{
			bool isMax = true;
			foreach (Upgrade other in _upgrades)
			{
				// A level stays marked max unless a level of its type is higher, so two levels
				// tied at the top are both marked max.
				if (other._pUpgradeType == upgrade._pUpgradeType && other._pUpgradeLevel > upgrade._pUpgradeLevel)
				{
					isMax = false;
					break;
				}
			}
			upgrade._pUpgradeMaxLevel = isMax;
		}
	}
}
