/*
 * Holds the tunable settings for the daily free spin. These cover the unlock level, countdown
 * length and gem cost, a weight plus amount or cap per reward type, and amounts for nature's gift
 * rewards. Inspector defaults are overwritten at runtime by Configure, which walks a remote config
 * JSON array. Configure hands each name and value pair to ConfigureParam, which maps the display
 * name to one field. ConfigureParam lets a typed helper parse the value, passing 0 as the lower
 * bound and the type's maximum as the upper bound.
 */
using PrinoLix.BaaS;
using LitJson;
using UnityEngine;

/// <summary>
/// DailyRewardManager reaches this asset through GameData._dailyRewardManagerParams.
/// </summary>
public class DailyRewardManagerParams : ScriptableObject
{
    const string LOG_TAG = "[DailyRewardManagerParams] ";

	/// <summary>
	/// Compared with the highest monster index seen plus one, so 7 opens rewards once index 6 has
	/// been reached.
	/// </summary>
	public int _nommieActiveLevel = 7;

	/// <summary>
	/// Multiplied by 60 for seconds: 480 gives 28800 s, and being twice that overdue grants three
	/// spins at once.
	/// </summary>
	public int _countDownMinutes = 480;

    public ulong _gemsCost = 4;

    [Header(" - Coins Small")]
    public float _coinsSmallProbability = 0;
    public double _coinsSmallAmount = 500;
    /// <summary>
    /// 0 disables the cap; a positive value limits the gold earned over the small-gold minutes.
    /// </summary>
    public double _coinsSmallCap = 0;

    [Header(" - Coins Large")]
    public float _coinsLargeProbability = 0;
    public double _coinsLargeAmount = 10000;
    public double _coinsLargeCap = 0;

    [Header(" - Gems")]
    public float _gemsProbability = 0;
    /// <summary>
    /// Multiplied by the current level and ceiled; 0 or below makes the gem reward equal _gemsCap.
    /// </summary>
    public float _gemsLevelMultiplier = 0;
    /// <summary>
    /// 0 means no cap, except when the multiplier is 0 or below, where this value is the reward
    /// itself.
    /// </summary>
    public ulong _gemsCap = 0;
    /// <summary>
    /// Gem amounts are rounded up to a multiple of this; 0 leaves them unrounded.
    /// </summary>
    public ulong _gemsRound = 0;

    [Header(" - Crates Regular")]
    public float _cratesRegularProbability = 0;
    /// <summary>
    /// Given as a flat amount, with no level scaling.
    /// </summary>
    public ulong _cratesRegularAmount = 0;

    [Header(" - Crates Premium")]
    public float _cratesPremiumProbability = 0;
    public ulong _cratesPremiumAmount = 0;

    [Header(" - Speed Boost")]
    public float _speedBoostProbability = 0;
    /// <summary>
    /// Has no initializer, so it starts at 0. It is also subtracted from the double-gold maximum to
    /// decide whether a drawn boost still fits.
    /// </summary>
    public float _speedBoostAmount;

    [Header("Natures Gift")]
    public double _ngCoinsSmallAmount = 1;
    public double _ngCoinsLargeAmount = 3;
    public double _ngTimeWarpSmallAmount = 10;
    public double _ngTimeWarpLargeAmount = 30;
    public double _ngSpeedSmallAmount = 10;
    public double _ngSpeedLargeAmount = 60;
    public double _ngRegularGiftSmallAmount = 3;
    public double _ngGoldenGiftSmallAmount = 2;
    public double _ngGoldenGiftLargeAmount = 4;
    public double _ngRegularGiftLargeAmount = 6;
    public double _ngMysteryGiftLargeAmount = 1;

    /// <summary>
    /// Expects an array whose elements carry the parameter name under "Name of Element" and its
    /// value under "Current Value".
    /// </summary>
    public void Configure(JsonData configData)
    {
        RemoteConfigFacade.ProcessArrayHelper(configData, "Name of Element", "Current Value", ConfigureParam);
    }

    /// <summary>
    /// Returns the helper's result for a known name, and false for an unknown one.
    /// </summary>
    bool ConfigureParam(string paramId, JsonData paramValueData)
    {
        switch (paramId)
        {
            #region Days
            case "Nommie Active Level":
                // Integer settings pass bounds of 0 and int.MaxValue to the helper.
                return RemoteConfigFacade.SetIntHelper(paramId, ref _nommieActiveLevel, paramValueData, null, 0, int.MaxValue);

            case "Count Down Hours":
                return RemoteConfigFacade.SetIntHelper(paramId, ref _countDownMinutes, paramValueData, null, 0, int.MaxValue);

            case "Gems Cost":
                return RemoteConfigFacade.SetULongHelper(paramId, ref _gemsCost, paramValueData, null, 0, ulong.MaxValue);
			#endregion

			#region Coins Small
			case "Coins Small Probability":
				// Weights pass a lower bound of 0f, the same as every other numeric setting here.
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _coinsSmallProbability, paramValueData, null, 0f, float.MaxValue);

            case "Coins Small Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _coinsSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "Coins Small Cap":
			    return RemoteConfigFacade.SetDoubleHelper(paramId, ref _coinsSmallCap, paramValueData, null, 0.0, double.MaxValue);
			#endregion

			#region Coins Large
			case "Coins Large Probability":
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _coinsLargeProbability, paramValueData, null, 0f, float.MaxValue);

            case "Coins Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _coinsLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "Coins Large Cap":
			    return RemoteConfigFacade.SetDoubleHelper(paramId, ref _coinsLargeCap, paramValueData, null, 0.0, double.MaxValue);
			#endregion

			#region Gems
			case "Gems Probability":
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _gemsProbability, paramValueData, null, 0f, float.MaxValue);

            case "Gems Level Multiplier":
			    return RemoteConfigFacade.SetFloatHelper(paramId, ref _gemsLevelMultiplier, paramValueData, null, 0f, float.MaxValue);

			case "Gems Cap":
				// Unsigned settings go through SetULongHelper with bounds of 0 and ulong.MaxValue.
				return RemoteConfigFacade.SetULongHelper(paramId, ref _gemsCap, paramValueData, null, 0, ulong.MaxValue);

            case "Gems Round":
                return RemoteConfigFacade.SetULongHelper(paramId, ref _gemsRound, paramValueData, null, 0, ulong.MaxValue);
			#endregion

			#region Crates Regular
			case "Crates Regular Probability":
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _cratesRegularProbability, paramValueData, null, 0f, float.MaxValue);

            case "Crates Regular Amount":
                return RemoteConfigFacade.SetULongHelper(paramId, ref _cratesRegularAmount, paramValueData, null, 0, ulong.MaxValue);
			#endregion

			#region Crates Premium
			case "Crates Premium Probability":
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _cratesPremiumProbability, paramValueData, null, 0f, float.MaxValue);

            case "Crates Premium Amount":
                return RemoteConfigFacade.SetULongHelper(paramId, ref _cratesPremiumAmount, paramValueData, null, 0, ulong.MaxValue);
			#endregion

			#region Speed Boost
			case "Speed Boost Probability":
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _speedBoostProbability, paramValueData, null, 0f, float.MaxValue);

			case "Speed Boost Amount":
				// Read by DailyRewardManager both as the spinner amount and in the double-gold fit
				// check.
				return RemoteConfigFacade.SetFloatHelper(paramId, ref _speedBoostAmount, paramValueData, null, 0f, float.MaxValue);
			#endregion

            #region Nature's Gift
            case "NG Coins Small Amount":
				return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngCoinsSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Coins Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngCoinsLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Timewarp Small Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngTimeWarpSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Timewarp Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngTimeWarpLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Speed Small Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngSpeedSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Speed Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngSpeedLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Regular Gift Small Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngRegularGiftSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Golden Gift Small Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngGoldenGiftSmallAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Regular Gift Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngRegularGiftLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Golden Gift Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngGoldenGiftLargeAmount, paramValueData, null, 0, double.MaxValue);

            case "NG Mystery Gift Large Amount":
                return RemoteConfigFacade.SetDoubleHelper(paramId, ref _ngMysteryGiftLargeAmount, paramValueData, null, 0, double.MaxValue);
            #endregion

            default:
            {
                // An unknown name is logged and no field is set, so a renamed remote key leaves
                // the matching field at its previous value.
                Debug.LogWarning("[DailyRewardManagerParams.ConfigureParam] Unexpected paramId: " + paramId);
                return false;
            }
        }
    }
}
