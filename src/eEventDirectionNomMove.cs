/// <summary>
/// Analytics: where a creature was moved to (counted per session by AnalyticsManager.OnNomMoved).
/// </summary>
public enum eEventDirectionNomMove
{
	FIELD,
}
