/// <summary>
/// The haptic feedback a UI press asks HapticManager for.
/// </summary>
public enum eHapticType
{
	LIGHT_IMPACT,
}
