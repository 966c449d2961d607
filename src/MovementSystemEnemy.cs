using UnityEngine;

/// <summary>
/// Moves of a fruit or boss: while a spawn move plays the enemy grows in from nothing (and, when
/// the move is given a start position, flies from there to where it stands); it cannot be targeted
/// until the move ends.
/// </summary>
public class MovementSystemEnemy : MovementSystemBase
{
	private Vector3 _spawnFrom;
	private Vector3 _spawnTo;
	private bool _spawnFlies;
	private Vector3 _scaleFull = Vector3.one;

	public bool _pIsSpawning
	{
		get { return IsPlayingMove(MOVE_ID_ENEMY_SPAWN) || IsPlayingMove(MOVE_ID_ENEMY_SPAWN_SPELL) || IsPlayingMove(MOVE_ID_BOSS_SPAWN); }
	}

	protected override void OnMoveStarted(uint idMove, object[] moveParams)
	{
		if (IsSpawnMove(idMove) == false)
		{
			return;
		}

		_spawnTo = transform.position;
		_spawnFlies = false;

		// A spawn played again before the last one finished must not start from a shrunk scale.
		if (transform.localScale.sqrMagnitude > 0.0001f)
		{
			_scaleFull = transform.localScale;
		}

		if (moveParams != null)
		{
			for (int i = 0; i < moveParams.Length; i++)
			{
				if (moveParams[i] is Vector3)
				{
					_spawnFrom = (Vector3)moveParams[i];
					_spawnFlies = true;
					break;
				}
			}
		}

		OnMoveUpdate(idMove, 0.0f);
	}

	protected override void OnMoveUpdate(uint idMove, float normalisedTime)
	{
		if (IsSpawnMove(idMove) == false)
		{
			return;
		}

		transform.localScale = _scaleFull * normalisedTime;

		if (_spawnFlies)
		{
			transform.position = Vector3.Lerp(_spawnFrom, _spawnTo, normalisedTime);
		}
	}

	protected override void OnMoveFinished(uint idMove, object[] moveParams, bool interrupted)
	{
		if (IsSpawnMove(idMove) == false)
		{
			return;
		}

		transform.localScale = _scaleFull;

		if (_spawnFlies)
		{
			transform.position = _spawnTo;
		}
	}

	private static bool IsSpawnMove(uint idMove)
	{
		return idMove == MOVE_ID_ENEMY_SPAWN || idMove == MOVE_ID_ENEMY_SPAWN_SPELL || idMove == MOVE_ID_BOSS_SPAWN;
	}
}
