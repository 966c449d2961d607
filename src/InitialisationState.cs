/// <summary>
/// Where an initialisation target is: not started, running, or done.
/// </summary>
public enum InitialisationState
{
	NONE,
	INITIALISING,
	FINISHED,
}
