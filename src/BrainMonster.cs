using UnityEngine;

/// <summary>
/// The brain of a creature sent onto the field: it goes for the nearest fruit, bites it while in
/// reach (its attack strength a bite, once a second) and strolls about when there is none.
/// </summary>
public class BrainMonster : BrainBase
{
	/// <summary>
	/// Flat distance to a fruit from which a creature bites it.
	/// </summary>
	private const float DIST_ATTACK = 0.8f;

	private const float TIME_BETWEEN_ATTACKS = 1.0f;

	/// <summary>
	/// Half the size of the square of field the creatures stroll in.
	/// </summary>
	private const float FIELD_HALF_SIZE = 3.5f;

	private const float TIME_STROLL_MIN = 2.0f;
	private const float TIME_STROLL_MAX = 5.0f;

	private float _timerAttack;
	private float _timerStroll;

	public BrainMonster(ActorLogicCharacter owner) : base(owner)
	{
	}

	private ActorLogicMonster _pMonster
	{
		get { return _pOwnerActor as ActorLogicMonster; }
	}

	protected override void OnStart()
	{
		_timerAttack = 0.0f;
		_timerStroll = 0.0f;
	}

	protected override void UpdateTarget()
	{
		ActorLogicEnemy current = _pTargetInfo._target as ActorLogicEnemy;
		if (current == null || current._pIsTargetable == false)
		{
			SetTarget(FindNearestTargetableFruit());
			return;
		}

		base.UpdateTarget();
	}

	protected override void UpdateBrain()
	{
		if (_timerAttack > 0.0f)
		{
			_timerAttack -= Time.deltaTime;
		}

		MovementSystemBase moveSys = _pOwnerActor._pMovementSystem;
		if (moveSys != null && moveSys._pMoveControllingMovement)
		{
			return;
		}

		if (_pHasTargetValid == false)
		{
			UpdateStroll();
			return;
		}

		ActorLogicEnemy fruit = (ActorLogicEnemy)_pTargetInfo._target;

		if (_pTargetInfo._distToTarget > DIST_ATTACK)
		{
			// Stops a little inside reach, on the creature's side of the fruit.
			Vector3 approach = fruit._pPosition - _pTargetInfo._dirToTargetFlat * (DIST_ATTACK * 0.75f);
			IssueMoveOrder(approach, 1);
			return;
		}

		StopAllMovement(false);

		if (_timerAttack > 0.0f)
		{
			return;
		}

		_timerAttack = TIME_BETWEEN_ATTACKS;

		float strength = (_pMonster != null && _pMonster._pActorDataMonster != null) ? _pMonster._pActorDataMonster._pAttackStrength : 1.0f;

		if (moveSys != null)
		{
			moveSys.PlayMove(MovementSystemBase.MOVE_ID_ATTACK, false, false, fruit);
		}

		fruit.TakeDamage(strength, fruit._pTargetPos, -_pTargetInfo._dirToTargetFlat, 0, _pOwnerActor._pIdActor);
	}

	private void UpdateStroll()
	{
		// A new spot every few seconds, whether or not the last one was reached.
		_timerStroll -= Time.deltaTime;
		if (_timerStroll > 0.0f)
		{
			return;
		}

		_timerStroll = Random.Range(TIME_STROLL_MIN, TIME_STROLL_MAX);
		IssueMoveOrder(new Vector3(Random.Range(-FIELD_HALF_SIZE, FIELD_HALF_SIZE), 0.0f, Random.Range(-FIELD_HALF_SIZE, FIELD_HALF_SIZE)), 1);
	}

	private ActorLogicEnemy FindNearestTargetableFruit()
	{
		ActorLogicEnemy nearest = null;
		float smallestDistSqr = float.MaxValue;

		Vector3 pos = _pOwnerActor._pPosition;
		pos.y = 0.0f;

		for (int i = 0; i < ActorDataEnemy._pListEnemies.Count; i++)
		{
			ActorLogicEnemy enemy = ActorDataEnemy._pListEnemies[i];
			if (enemy == null || enemy._pIsTargetable == false)
			{
				continue;
			}

			Vector3 enemyPos = enemy._pPosition;
			enemyPos.y = 0.0f;

			float distSqr = (enemyPos - pos).sqrMagnitude;
			if (distSqr < smallestDistSqr)
			{
				smallestDistSqr = distSqr;
				nearest = enemy;
			}
		}

		return nearest;
	}
}
