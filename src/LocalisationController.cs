using System.Globalization;

/// <summary>
/// The game's own composed texts, built from the localised templates: "(A)" in a template takes the value.
/// </summary>
public class LocalisationController : MirevexMonoSingleton<LocalisationController>
{
	private const string TEXT_KEY_UPGRADE_DESCRIPTION = "UPGRADE_DESC_";

	/// <summary>
	/// What the upgrade gives at its level, e.g. "Nommies earn 25% more gold" for TASTY with an amount of 25.
	/// </summary>
	public string GetUpgradeDescription(Upgrade upgrade)
	{
		if (upgrade == null)
		{
			return string.Empty;
		}
		string template = LocalisationFacade.Instance.GetString(TEXT_KEY_UPGRADE_DESCRIPTION + upgrade._pUpgradeType);
		return template.Replace("(A)", upgrade._pUpgradeLevelAmount.ToString("0.##", CultureInfo.InvariantCulture));
	}
}
