/*
 * Holds tournament tuning data as a ScriptableObject: prize amounts and type codes per position,
 * fake score multipliers, unlock level and length in hours. Configure applies remote config
 * entries onto these fields through RemoteConfigFacade. TournamentManager reads them via GameData
 * when ranking the player, choosing rewards and setting the expiry time.
 */
using UnityEngine;

public class TournamentManagerParams : ScriptableObject
{
	private const string LOG_TAG = "[TournamentManagerParams] ";

	[Header("Prizes")]
	public double[] _prizeAmount;
	public int[] _prizeType;
	/// <summary>
	/// Per-slot multipliers applied to the player's starting gold per second to make each fake
	/// opponent's score.
	/// </summary>
	public double[] _fakeScoreMultiplier;

	/// <summary>
	/// Exposed by TournamentManager as _pUnlockLevel.
	/// </summary>
	public int _nommieActiveLevel = 10;

	/// <summary>
	/// Multiplied by 3600 to get the tournament length in seconds; a value of 0 makes a new
	/// tournament expire at once.
	/// </summary>
	public int _tournamentLengthHours = 24;

	private void Start()
	{

	}

	/// <summary>
	/// Walks the config array, reading each element's id from "Name of Element" and its value from
	/// "Current Value", and passes each pair to ConfigureParam.
	/// </summary>
	public void Configure(LitJson.JsonData configData)
	{
		PrinoLix.BaaS.RemoteConfigFacade.ProcessArrayHelper(
			configData,
			"Name of Element",
			"Current Value",
			ConfigureParam);
	}

	/// <summary>
	/// Writes one remote value into its matching field through the helpers, each with a minimum of
	/// 0, and returns the helper's result. Array entries are passed by ref into slots 0 to 9, so
	/// all three arrays must already hold at least ten elements before configuration runs.
	/// </summary>
	private bool ConfigureParam(string paramId, LitJson.JsonData paramValueData)
	{
		switch (paramId)
		{
			case "Nommie Active Level":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _nommieActiveLevel, paramValueData, minValue: 0);
			case "Tournament Length Hours":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _tournamentLengthHours, paramValueData, minValue: 0);
			case "Prize Amount 1st":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[0], paramValueData, minValue: 0);
			case "Prize Amount 2nd":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[1], paramValueData, minValue: 0);
			case "Prize Amount 3rd":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[2], paramValueData, minValue: 0);
			case "Prize Amount 4th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[3], paramValueData, minValue: 0);
			case "Prize Amount 5th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[4], paramValueData, minValue: 0);
			case "Prize Amount 6th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[5], paramValueData, minValue: 0);
			case "Prize Amount 7th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[6], paramValueData, minValue: 0);
			case "Prize Amount 8th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[7], paramValueData, minValue: 0);
			case "Prize Amount 9th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[8], paramValueData, minValue: 0);
			case "Prize Amount 10th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _prizeAmount[9], paramValueData, minValue: 0);
			case "Prize Type 1st":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[0], paramValueData, minValue: 0);
			case "Prize Type 2nd":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[1], paramValueData, minValue: 0);
			case "Prize Type 3rd":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[2], paramValueData, minValue: 0);
			case "Prize Type 4th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[3], paramValueData, minValue: 0);
			case "Prize Type 5th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[4], paramValueData, minValue: 0);
			case "Prize Type 6th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[5], paramValueData, minValue: 0);
			case "Prize Type 7th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[6], paramValueData, minValue: 0);
			case "Prize Type 8th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[7], paramValueData, minValue: 0);
			case "Prize Type 9th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[8], paramValueData, minValue: 0);
			case "Prize Type 10th":
				return PrinoLix.BaaS.RemoteConfigFacade.SetIntHelper(paramId, ref _prizeType[9], paramValueData, minValue: 0);
			case "Fake Score Multiplier 1":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[0], paramValueData, minValue: 0);
			case "Fake Score Multiplier 2":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[1], paramValueData, minValue: 0);
			case "Fake Score Multiplier 3":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[2], paramValueData, minValue: 0);
			case "Fake Score Multiplier 4":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[3], paramValueData, minValue: 0);
			case "Fake Score Multiplier 5":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[4], paramValueData, minValue: 0);
			case "Fake Score Multiplier 6":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[5], paramValueData, minValue: 0);
			case "Fake Score Multiplier 7":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[6], paramValueData, minValue: 0);
			case "Fake Score Multiplier 8":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[7], paramValueData, minValue: 0);
			case "Fake Score Multiplier 9":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[8], paramValueData, minValue: 0);
			case "Fake Score Multiplier 10":
				return PrinoLix.BaaS.RemoteConfigFacade.SetDoubleHelper(paramId, ref _fakeScoreMultiplier[9], paramValueData, minValue: 0);
			// Unknown ids are logged and reported as not applied, leaving every field unchanged.
			default:
				Debug.LogWarning("[TournamentManagerParams.ConfigureParam] Unexpected paramId: " + paramId);
				return false;
		}
	}
}
