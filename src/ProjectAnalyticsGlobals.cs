using System.Globalization;
using UnityEngine;
using PrinoLix.Analytics;

/// <summary>
/// The game's running analytics figures (eProjectParamsTracked): merges made, currencies gained and spent, ads watched,
/// player level... Each is kept across sessions in the player prefs and handed to the analytics facade as global data
/// (the lower-cased name), so every later event carries it. ControllerCurrency also reads the current free and bought
/// gem counts back from here to split each gem spend.
/// </summary>
public static class ProjectAnalyticsGlobals
{
	private const string SAVE_KEY_PREFIX = "PAG_";

	public static double GetTrackedParam(eProjectParamsTracked param)
	{
		double value;
		string saved = PlayerPrefs.GetString(SAVE_KEY_PREFIX + param, "");
		return double.TryParse(saved, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
	}

	public static void SetTrackedParam(eProjectParamsTracked param, double value)
	{
		// Round-trip text, since the prefs hold no doubles and the large totals outgrow a float's precision.
		PlayerPrefs.SetString(SAVE_KEY_PREFIX + param, value.ToString("R", CultureInfo.InvariantCulture));

		if (AnalyticsFacade._pInstance != null)
		{
			AnalyticsFacade._pInstance.SetGlobalData(param.ToString().ToLowerInvariant(), value);
		}
	}

	public static void IncrementTrackedParam(eProjectParamsTracked param, double amount = 1)
	{
		SetTrackedParam(param, GetTrackedParam(param) + amount);
	}
}
