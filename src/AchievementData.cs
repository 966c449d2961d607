using LitJson;
using UnityEngine;

/// <summary>
/// The achievements, in display order, filled from the game data's "Achievements" rows.
/// </summary>
public class AchievementData : ScriptableObject
{
	[SerializeField] private Achievement[] _achievements = new Achievement[0];

	public Achievement[] _pAchievements { get { return _achievements; } }

	public bool Configure(JsonData configData)
	{
		return GameData.ConfigureRows(ref _achievements, configData, (row, data) => row.Configure(data));
	}
}
