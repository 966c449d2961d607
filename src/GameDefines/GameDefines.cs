using UnityEngine;

namespace GameDefines
{
	/// <summary>
	/// Rarity
	/// </summary>
	public enum eRarity
	{
		/// <summary>
		/// NONE is -1 so that COMMON starts at zero and the real rarities count up 0 to 4 in order.
		/// </summary>
		NONE = -1,
		COMMON = 0,
		UNCOMMON,
		RARE,
		EPIC,
		LEGENDARY,
	}

	public enum eChestRewards
	{
		GEMS,
		COINS,
		CRATES,

		/// <summary>
		/// DUST is listed after the gap; any code that stores these values by number depends on
		/// this order.
		/// </summary>
		DUST,
	}

	public enum eAttackIds
	{
		//- Basic forward melee attacks
		MELEE_SWIPE_ACROSS_RIGHT = 0,
		MELEE_SWIPE_ACROSS_LEFT,
		MELEE_SWIPE_DOWN_RIGHT,
		MELEE_SWIPE_DOWN_LEFT,
		MELEE_LUNGE_RIGHT,
		MELEE_LUNGE_LEFT,
		MELEE_JUMP_RIGHT,
		MELEE_JUMP_LEFT,
		MELEE_JUMP_BOTH,
		MELEE_HEAD_BUTT,

		//- Basic around melee attacks
		MELEE_SPIN,
	}

	/// <summary>
	/// Core damage types
	/// </summary>
	public enum eDamageTypeCore
	{
		DEFAULT = 0,
		FIRE,
		BULLET,
		IMPACT,
		PROJECTILE,

		/// <summary>
		/// Count of core types, 5, and the value where project damage types start.
		/// </summary>
		NUM_DAMAGE_TYPES_CORE,
	}

	/// <summary>
	/// Project damage types, continuing after the core ones
	/// </summary>
	public enum eDamageTypeProject
	{
		/// <summary>
		/// Begins at 5, right after the five core types, so core and project values never overlap.
		/// </summary>
		SPELL_FIREBALL = 5,
	}

	/// <summary>
	/// Nomball state
	/// </summary>
	public enum eNomballState
	{
		BALL =		0,
		TODLER =	1,
		CHILD =		2,
		ADULT =		3,

		/// <summary>
		/// Count of the states, 4, not a state itself.
		/// </summary>
		NUM_STATES,
	}

	/// <summary>
	/// Achievement State
	/// </summary>
	[System.Flags]
	public enum eAchievementState
	{
		/// <summary>
		/// Bit flags, so a claimed achievement can also be marked completed, giving 3.
		/// </summary>
		COMPLETED =	1<<0,
		CLAIMED =	1<<1,
	}

	/// <summary>
	/// Totem state
	/// </summary>
	public enum eTotemState
	{
		RESET = 0,
		LEVEL_1,
		LEVEL_2,
		LEVEL_3,
		LEVEL_4,

		/// <summary>
		/// Count of totem states, 5, with RESET included.
		/// </summary>
		NUM_STATES,
	}

	public enum eSpawnObjectType
	{
		NULL = 0,
		SOUND_EFFECT_AT_POS,
	}
}
