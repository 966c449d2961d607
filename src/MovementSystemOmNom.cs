using UnityEngine;

/// <summary>
/// Moves of the hero. Its eating move is played on the fruit it reached: halfway through it takes
/// its bite, which swallows a fruit whole and takes a chunk out of a boss.
/// </summary>
public class MovementSystemOmNom : MovementSystemBase
{
	/// <summary>
	/// Part of a boss's full health one bite takes.
	/// </summary>
	private const float BITE_BOSS_HEALTH_PART = 0.05f;

	private const float TIME_NORMALISED_BITE = 0.5f;

	private ActorLogicEnemy _fruitEating;
	private bool _hasBitten;

	public bool _pIsEatingFruit
	{
		get { return IsPlayingMove(MOVE_ID_OMNOM_EAT); }
	}

	protected override void OnMoveStarted(uint idMove, object[] moveParams)
	{
		if (idMove != MOVE_ID_OMNOM_EAT)
		{
			return;
		}

		_fruitEating = null;
		_hasBitten = false;

		if (moveParams != null && moveParams.Length > 0)
		{
			_fruitEating = moveParams[0] as ActorLogicEnemy;
		}
	}

	protected override void OnMoveUpdate(uint idMove, float normalisedTime)
	{
		if (idMove != MOVE_ID_OMNOM_EAT || _hasBitten || normalisedTime < TIME_NORMALISED_BITE)
		{
			return;
		}

		_hasBitten = true;

		if (_fruitEating == null || _fruitEating._pIsAlive == false)
		{
			return;
		}

		float bite = _fruitEating._pIsBoss ? _fruitEating._pActorDataEnemy._pHealthMax * BITE_BOSS_HEALTH_PART : _fruitEating._pHealth;

		ActorLogicCharacter omNom = GetComponent<ActorLogicCharacter>();
		int idOmNom = omNom != null ? omNom._pIdActor : -1;
		Vector3 from = omNom != null ? omNom._pPosition : transform.position;

		_fruitEating.TakeDamage(bite, _fruitEating._pTargetPos, (from - _fruitEating._pPosition).normalized, 0, idOmNom);
	}

	protected override void OnMoveFinished(uint idMove, object[] moveParams, bool interrupted)
	{
		if (idMove == MOVE_ID_OMNOM_EAT)
		{
			_fruitEating = null;
		}
	}
}
