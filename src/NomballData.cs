using LitJson;
using UnityEngine;

/// <summary>
/// Every kind of nomball, filled from the game data's "Nomballs" rows. The index is the nomball's id in
/// eggs and the saved inventory, so rows are only ever added at the end.
/// </summary>
public class NomballData : ScriptableObject
{
	[SerializeField] private Nomball[] _nomballs = new Nomball[0];

	public Nomball[] _pNomballs { get { return _nomballs; } }

	public bool Configure(JsonData configData)
	{
		return GameData.ConfigureRows(ref _nomballs, configData, (row, data) => row.Configure(data));
	}
}
