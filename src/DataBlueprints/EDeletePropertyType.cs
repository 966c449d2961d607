/*
 * Three ways to delete a property, numbered 0 to 2.
 */
namespace DataBlueprints
{
	public enum EDeletePropertyType
	{
		UntilOverride = 0,
		MoveToChildren = 1,
		All = 2,
	}
}
