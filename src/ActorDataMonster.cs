/*
 * Keeps a static registry of every monster's logic component and answers spatial queries over it:
 * lookup by actor id, nearest distance, flat direction to and identity of the nearest monster, all
 * monsters within a range, and the average position. Each instance adds its sibling
 * ActorLogicMonster in Awake and removes it in OnDestroy. Dead monsters stay listed, and the
 * spatial queries skip them via _pIsAlive. Because base.Awake runs the ActorDataNommie
 * registration first, each monster's logic component also lands in the nommie registry. Speed and
 * attack strength come from GameData by level, scaled by global multipliers.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Actor data monster.
/// </summary>
public class ActorDataMonster : ActorDataNommie
{
	/// <summary>
	/// Shared by all instances; entries may be null, so every query skips null slots.
	/// </summary>
	private static List<ActorLogicMonster> _actorLogicMonsters = new List<ActorLogicMonster>();

	protected int _indexMonster;

	private ActorLogicMonster _actorLogicMonster;
	private ActorVisualMonster _actorVisMonster;
	private int _level;


	/// <summary>
	/// Exposes the registry list itself, so callers that add or remove entries change what every
	/// query sees.
	/// </summary>
	public static List<ActorLogicMonster> _pListMonsters
	{
		get
		{
			return _actorLogicMonsters;
		}
	}
	
	/// <summary>
	/// Gets or sets the level of the monster.
	/// </summary>
	public int _pLevel
	{
		get
		{
			return _level;
		}

		set
		{
			_level = value;
		}
	}

	/// <summary>
	/// Absolute index of this monster.
	/// </summary>
	public int _pIndexMonster
	{
		get
		{
			return _indexMonster;
		}
	}

	/// <summary>
	/// The global monster speed multiplier also scales turn rate, so faster monsters also turn
	/// faster.
	/// </summary>
	public override float _pAngVelDeg
	{
		get
		{
			return _angVel * GameDefines.GlobalDefines._multiplierSpeedMonsters;
		}
	}

	/// <summary>
	/// Same scaled angular velocity as _pAngVelDeg, further multiplied by a constant factor.
	/// </summary>
	public override float _pAngVelRad
	{
		get
		{
			return _angVel * 0.017453292f * GameDefines.GlobalDefines._multiplierSpeedMonsters;
		}
	}

	/// <summary>
	/// Returns the level-based GameData speed only when the logic component, the GameData instance
	/// and a valid level all exist; otherwise falls back to the base value. Example: move speed 2,
	/// global multiplier 1.5 and off-screen multiplier 2 give 6.
	/// </summary>
	public override float _pSpeedMax
	{
		get
		{
			if (_actorLogicMonster == null)
			{
				return base._pSpeedMax;
			}

			if (GameData._pInstance != null)
			{
				if (GameData._pInstance.ValidateMonster(_pLevel))
				{
					return GameData._pInstance.GetMonsterMoveSpeed(_pLevel) * GameDefines.GlobalDefines._multiplierSpeedMonsters * _actorLogicMonster._pSpeedMultiplierOffScreen;
				}
			}

			return base._pSpeedMax;
		}
	}

	/// <summary>
	/// Falls back to 1.0 when GameData is missing or the level fails validation.
	/// </summary>
	public float _pAttackStrength
	{
		get
		{
			if (GameData._pInstance != null)
			{
				if (GameData._pInstance.ValidateMonster(_pLevel))
				{
					return GameData._pInstance.GetMonsterAttackStrength(_pLevel) * GameDefines.GlobalDefines._multiplierDamageMonsters;
				}
			}

			return(1.0f);
		}
	}

	/// <summary>
	/// Linear search returning the first entry with a matching id; foundActor is reset to null
	/// first, so it is null whenever false is returned.
	/// </summary>
	public static bool FindActorLogicMonster(int idActor, ref ActorLogicMonster foundActor)
	{
		foundActor = null;

		if (_actorLogicMonsters == null)
		{
			return(false);
		}

		if (_actorLogicMonsters.Count == 0)
		{
			return(false);
		}

		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}
			if (_actorLogicMonsters[i]._pIdActor == idActor)
			{
				foundActor = _actorLogicMonsters[i];
				return(true);
			}
		}

		return(false);
	}

	/// <summary>
	/// Compares squared distances to _pTargetPos and takes one square root at the end. Returns
	/// float.MaxValue when no live monster exists, so callers should test for it before using the
	/// result.
	/// </summary>
	public static float GetDistanceToNearestMonster(Vector3 pos)
	{
		float smallestDist = float.MaxValue;

		if (_actorLogicMonsters == null)
		{
			return(smallestDist);
		}

		if (_actorLogicMonsters.Count <= 0)
		{
			return(smallestDist);
		}
		
		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}

			if (_actorLogicMonsters[i]._pIsAlive == false)
			{
				continue;
			}
			
			float distSqr = (_actorLogicMonsters[i]._pTargetPos - pos).sqrMagnitude;
			
			// Equal distances do not skip, so among ties the later list entry wins.
			if (distSqr > smallestDist)
			{
				continue;
			}

			smallestDist = distSqr;
		}
		
		if (smallestDist != float.MaxValue)
		{
			return(Mathf.Sqrt(smallestDist));
		}
		
		return(smallestDist);
	}

	/// <summary>
	/// Picks the nearest monster by _pTargetPos but builds the direction from its _pPosition, then
	/// zeroes y and normalises. With no live monster the zero vector comes back.
	/// </summary>
	public static Vector3 GetFlatDirectionToNearestMonster(Vector3 pos)
	{
		Vector3 foundDir = Vector3.zero;

		float smallestDist = float.MaxValue;

		if (_actorLogicMonsters == null)
		{
			return(foundDir);
		}

		if (_actorLogicMonsters.Count <= 0)
		{
			return(foundDir);
		}
		
		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}

			if (_actorLogicMonsters[i]._pIsAlive == false)
			{
				continue;
			}
			
			float distSqr = (_actorLogicMonsters[i]._pTargetPos - pos).sqrMagnitude;
			
			if (distSqr > smallestDist)
			{
				continue;
			}
			
			smallestDist = distSqr;

			foundDir = _actorLogicMonsters[i]._pPosition - pos;
		}

		foundDir.y = 0.0f;

		return(foundDir.normalized);
	}

	/// <summary>
	/// Like GetDistanceToNearestMonster, but it also returns the monster via actor and skips any
	/// whose _pIdActor is in exclusions (null means no exclusions). actor stays null when the
	/// result is float.MaxValue.
	/// </summary>
	public static float GetNearestMonsterToPos(Vector3 pos, out ActorLogicMonster actor, List<int> exclusions)
	{
		float smallestDist = float.MaxValue;
		
		actor = null;

		if (_actorLogicMonsters == null)
		{
			return(smallestDist);
		}

		if (_actorLogicMonsters.Count <= 0)
		{
			return(smallestDist);
		}
		
		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}

			if (_actorLogicMonsters[i]._pIsAlive == false)
			{
				continue;
			}

			if (exclusions != null)
			{
				if (exclusions.Contains(_actorLogicMonsters[i]._pIdActor))
				{
					continue;
				}
			}

			float distSqr = (_actorLogicMonsters[i]._pTargetPos - pos).sqrMagnitude;
			
			if (distSqr > smallestDist)
			{
				continue;
			}
			
			smallestDist = distSqr;

			actor = _actorLogicMonsters[i];
		}

		if (smallestDist != float.MaxValue)
		{
			return(Mathf.Sqrt(smallestDist));
		}

		return(smallestDist);
	}

	/// <summary>
	/// Returns an unsorted list in registry order, each entry with its distance; the range test is
	/// inclusive. With flatRange both points lose their y, so a monster 3 units directly above pos
	/// has distance 0.
	/// </summary>
	public static List<MonsterInRange> GetAllMonstersWithinRange(Vector3 pos, float range, bool flatRange = true)
	{
		List<MonsterInRange> foundMonsters = new List<MonsterInRange>();

		if (_actorLogicMonsters == null)
		{
			return(foundMonsters);
		}
		
		if (_actorLogicMonsters.Count <= 0)
		{
			return(foundMonsters);
		}

		if (flatRange)
		{
			pos.y = 0.0f;
		}
		
		Vector3 src = Vector3.zero;
		
		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}
			
			if (_actorLogicMonsters[i]._pIsAlive == false)
			{
				continue;
			}
			
			src = _actorLogicMonsters[i]._pTargetPos;
			if (flatRange)
			{
				src.y = 0.0f;
			}

			float dist = (src - pos).magnitude;
			if (dist > range)
			{
				continue;
			}

			MonsterInRange mir = new MonsterInRange();
			mir._actorLogicMonster = _actorLogicMonsters[i];
			mir._dist = dist;

			foundMonsters.Add(mir);
		}

		return(foundMonsters);
	}

	/// <summary>
	/// Averages _pPosition of live monsters; monsters at (0,0,0) and (4,0,2) give (2,0,1). Returns
	/// the zero vector when none are alive.
	/// </summary>
	public static Vector3 GetAverageMonsterPosition()
	{
		if (_actorLogicMonsters == null)
		{
			return(Vector3.zero);
		}

		if (_actorLogicMonsters.Count <= 0)
		{
			return(Vector3.zero);
		}

		Vector3 result = Vector3.zero;
		float num = 0.0f;
		
		for (int i = 0; i < _actorLogicMonsters.Count; i++)
		{
			// Ignore any null entries.
			if (_actorLogicMonsters[i] == null)
			{
				continue;
			}

			if (_actorLogicMonsters[i]._pIsAlive == false)
			{
				continue;
			}

			result += _actorLogicMonsters[i]._pPosition;
			num++;
		}

		if (num <= 0.0f)
		{
			return(Vector3.zero);
		}
		
		return(result / num);
	}

	/// <summary>
	/// Registration runs after base.Awake, so the nommie registry is filled first. The Contains
	/// check stops duplicates if the same component is registered twice.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		_actorLogicMonster = GetComponent<ActorLogicMonster>();
		_actorVisMonster = GetComponent<ActorVisualMonster>();

		if (_actorLogicMonsters.Contains(_actorLogicMonster) == false)
		{
			_actorLogicMonsters.Add(_actorLogicMonster);
		}
	}

	/// <summary>
	/// Removing on destroy keeps destroyed components out of the registry.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		_actorLogicMonsters.Remove(_actorLogicMonster);
	}
}

/// <summary>
/// Result entry from GetAllMonstersWithinRange, pairing a monster with its measured distance.
/// </summary>
public class MonsterInRange
{
	public ActorLogicMonster _actorLogicMonster;
	public float _dist;
}
