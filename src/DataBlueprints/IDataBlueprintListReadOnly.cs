/*
 * A read-only list of DataBlueprint items that also finds one by name.
 */
namespace DataBlueprints
{
	public interface IDataBlueprintListReadOnly : System.Collections.Generic.IReadOnlyList< DataBlueprint >
		{
			DataBlueprint GetBlueprint( string name );
		}
}
