using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data of an enemy (a fruit, or a boss), plus the registry of every enemy's logic for field-wide
/// queries. Distances are measured flat, on the ground plane.
/// </summary>
public class ActorDataEnemy : ActorDataCharacter
{
	private static List<ActorLogicEnemy> _actorLogicEnemies = new List<ActorLogicEnemy>();

	private ActorLogicEnemy _actorLogicEnemy;

	private bool _isBoss;
	private int _enemyType;
	private float _healthMax = 1.0f;

	public static List<ActorLogicEnemy> _pListEnemies
	{
		get { return _actorLogicEnemies; }
	}

	/// <summary>
	/// Enemies alive on the field.
	/// </summary>
	public static int _pNumEnemiesAlive
	{
		get
		{
			int count = 0;
			for (int i = 0; i < _actorLogicEnemies.Count; i++)
			{
				if (_actorLogicEnemies[i] != null && _actorLogicEnemies[i]._pIsAlive)
				{
					count++;
				}
			}
			return count;
		}
	}

	public bool _pIsBoss
	{
		get { return _isBoss; }
		set { _isBoss = value; }
	}

	/// <summary>
	/// Which fruit (or which boss) this is; it picks the enemy's sprite in the game data.
	/// </summary>
	public int _pEnemyType
	{
		get { return _enemyType; }
		set { _enemyType = value; }
	}

	public float _pHealthMax
	{
		get { return _healthMax; }
		set { _healthMax = Mathf.Max(value, 0.0f); }
	}

	/// <summary>
	/// The flat distance to the nearest live enemy, float.MaxValue (and a null actor) when there is
	/// none.
	/// </summary>
	public static float GetNearestEnemyToPos(Vector3 pos, out ActorLogicEnemy actor)
	{
		float smallestDistSqr = float.MaxValue;
		actor = null;

		pos.y = 0.0f;

		for (int i = 0; i < _actorLogicEnemies.Count; i++)
		{
			ActorLogicEnemy enemy = _actorLogicEnemies[i];
			if (enemy == null || enemy._pIsAlive == false)
			{
				continue;
			}

			Vector3 enemyPos = enemy._pPosition;
			enemyPos.y = 0.0f;

			float distSqr = (enemyPos - pos).sqrMagnitude;
			if (distSqr >= smallestDistSqr)
			{
				continue;
			}

			smallestDistSqr = distSqr;
			actor = enemy;
		}

		return actor != null ? Mathf.Sqrt(smallestDistSqr) : float.MaxValue;
	}

	/// <summary>
	/// The live enemies within range (inclusive), with their distances. With flatRange heights are
	/// ignored; bosses are left out unless includeBosses is set.
	/// </summary>
	public static List<EnemyInRange> GetAllEnemiesWithinRange(Vector3 pos, float range, bool flatRange = true, bool includeBosses = true)
	{
		List<EnemyInRange> found = new List<EnemyInRange>();

		if (flatRange)
		{
			pos.y = 0.0f;
		}

		for (int i = 0; i < _actorLogicEnemies.Count; i++)
		{
			ActorLogicEnemy enemy = _actorLogicEnemies[i];
			if (enemy == null || enemy._pIsAlive == false)
			{
				continue;
			}

			if (includeBosses == false && enemy._pIsBoss)
			{
				continue;
			}

			Vector3 enemyPos = flatRange ? enemy._pPosition : enemy._pTargetPos;
			if (flatRange)
			{
				enemyPos.y = 0.0f;
			}

			float dist = (enemyPos - pos).magnitude;
			if (dist > range)
			{
				continue;
			}

			EnemyInRange eir = new EnemyInRange();
			eir._actorLogicEnemy = enemy;
			eir._dist = dist;
			found.Add(eir);
		}

		return found;
	}

	/// <summary>
	/// Takes every enemy in play off the field (back to the pool), with no reward.
	/// </summary>
	public static void ReturnAllEnemies()
	{
		List<ActorLogicEnemy> inPlay = new List<ActorLogicEnemy>();
		for (int i = 0; i < _actorLogicEnemies.Count; i++)
		{
			if (_actorLogicEnemies[i] != null && _actorLogicEnemies[i]._pIsInUse)
			{
				inPlay.Add(_actorLogicEnemies[i]);
			}
		}

		for (int i = 0; i < inPlay.Count; i++)
		{
			inPlay[i].ReturnActor();
		}
	}

	protected override void Awake()
	{
		base.Awake();

		_actorLogicEnemy = GetComponent<ActorLogicEnemy>();

		if (_actorLogicEnemy != null && _actorLogicEnemies.Contains(_actorLogicEnemy) == false)
		{
			_actorLogicEnemies.Add(_actorLogicEnemy);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		_actorLogicEnemies.Remove(_actorLogicEnemy);
	}
}

/// <summary>
/// Result record for range queries: the enemy and its measured distance.
/// </summary>
public class EnemyInRange
{
	public ActorLogicEnemy _actorLogicEnemy;
	public float _dist;
}
