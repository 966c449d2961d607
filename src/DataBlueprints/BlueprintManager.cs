using System.Collections.Generic;

namespace DataBlueprints
{
	/// <summary>
	/// The blueprints known to the game, by name.
	/// </summary>
	public static class BlueprintManager
	{
		private static readonly Dictionary<string, DataBlueprint> _blueprints = new Dictionary<string, DataBlueprint>();

		public static void AddBlueprint(DataBlueprint blueprint)
		{
			if (blueprint == null || string.IsNullOrEmpty(blueprint._pName))
			{
				return;
			}

			_blueprints[blueprint._pName] = blueprint;
		}

		/// <summary>
		/// The blueprint of that name, or null when there is none.
		/// </summary>
		public static DataBlueprint GetBlueprint(string name)
		{
			DataBlueprint blueprint;
			if (string.IsNullOrEmpty(name) || !_blueprints.TryGetValue(name, out blueprint))
			{
				return null;
			}

			return blueprint;
		}
	}
}
