/// <summary>
/// The camera's modes; NONE leaves the camera at its start pose.
/// </summary>
public enum eCameraMods
{
	NONE = 0,
	NURSERY_ARRIVE,
	NURSERY_AVERAGE_POS,
	NURSERY_EVOLVE,
}
