using UnityEngine;

/// <summary>
/// The hero's brain. Its root logic: a spot or fruit the player tapped (OmNomController) comes
/// first, and the hero walks there and eats the fruit; otherwise it goes after the nearest fruit by
/// itself (BehaveMoveOmNomFruitAuto). Idle animations and pokes run alongside (BehaveInteractOmNom).
/// </summary>
public class BrainOmNom : BrainBase
{
	/// <summary>
	/// Priority of the player's orders, above the hero's own.
	/// </summary>
	private const int PRIORITY_PLAYER_ORDER = 2;

	public BrainOmNom(ActorLogicCharacter owner) : base(owner)
	{
	}

	private MovementSystemOmNom _pMoveSysOmNom
	{
		get { return _pOwnerActor != null ? _pOwnerActor._pMovementSystem as MovementSystemOmNom : null; }
	}

	protected override BehaveBase CreateBehaviour(int behaviourId)
	{
		switch (behaviourId)
		{
			case (int)eOmNomBehaviourType.MOVE_AUTO_FRUIT:		return new BehaveMoveOmNomFruitAuto();
			case (int)eOmNomBehaviourType.MOVE_REMIND:			return new BehaveMoveOmNomReminder();
			case (int)eOmNomBehaviourType.CAST_SPELL:			return new BehaveCastSpellOmNom();
			case (int)eOmNomBehaviourType.SPECIAL_INTERACT:		return new BehaveInteractOmNom();
		}
		return null;
	}

	protected override void OnStart()
	{
		PushBehaviour((int)eOmNomBehaviourType.SPECIAL_INTERACT, eBType.ACTION, true);
	}

	protected override void UpdateTarget()
	{
		// Faces the nearest fruit when close to it.
		ActorLogicEnemy nearest;
		ActorDataEnemy.GetNearestEnemyToPos(_pOwnerActor._pPosition, out nearest);
		SetTarget(nearest);
	}

	protected override void UpdateBrain()
	{
		MovementSystemOmNom moveSys = _pMoveSysOmNom;
		bool isEating = moveSys != null && moveSys._pIsEatingFruit;

		int moveBehaveId = GetCurrentBehaviourIdFromType(eBType.MOVE);
		if (moveBehaveId != 0)
		{
			// The auto chase keeps after its fruit (its goal is the fruit's position) even once it is
			// eaten; when the hero stands at the goal and no live fruit it is after (marked) is there,
			// the chase is over and the next one picks a new fruit.
			if (moveBehaveId == (int)eOmNomBehaviourType.MOVE_AUTO_FRUIT && isEating == false && _pIsAtCurrentDestination)
			{
				ActorLogicEnemy fruitAtGoal = GetLiveFruitWithin(_pDestinationPos, DIST_ARRIVED);
				if (fruitAtGoal == null || fruitAtGoal._pIsMarkedForOmNom == false)
				{
					GetCurrentBehaviour(eBType.MOVE).Finish();
				}
			}
			return;
		}

		OmNomController controller = OmNomController._pInstance;
		if (controller != null && controller._pHasDestinationSet)
		{
			UpdatePlayerOrder(controller, isEating);
			return;
		}

		if (isEating)
		{
			return;
		}

		if (GameFeaturePermissions.CheckPermission(eFeature.OMNOM_EAT) && ActorDataEnemy._pNumEnemiesAlive > 0)
		{
			PushBehaviour((int)eOmNomBehaviourType.MOVE_AUTO_FRUIT, eBType.MOVE, true);
		}
	}

	/// <summary>
	/// Walks to the tapped fruit and eats it, or to the tapped spot; the order is cleared (and its
	/// flag taken away) once done.
	/// </summary>
	private void UpdatePlayerOrder(OmNomController controller, bool isEating)
	{
		ActorLogicEnemy fruit = controller._pTargetFruit;

		if (fruit != null)
		{
			if (fruit._pIsAlive == false)
			{
				if (isEating == false)
				{
					FinishPlayerOrder(controller);
				}
				return;
			}

			if (isEating)
			{
				return;
			}

			IssueMoveOrder(fruit._pPosition, PRIORITY_PLAYER_ORDER);

			if (_pIsAtCurrentDestination && _pMoveSysOmNom != null)
			{
				_pMoveSysOmNom.PlayMove(MovementSystemBase.MOVE_ID_OMNOM_EAT, true, false, fruit, false);
			}
			return;
		}

		if (isEating)
		{
			return;
		}

		IssueMoveOrder(controller._pDestinationPosition, PRIORITY_PLAYER_ORDER);

		if (_pIsAtCurrentDestination)
		{
			FinishPlayerOrder(controller);
		}
	}

	private void FinishPlayerOrder(OmNomController controller)
	{
		StopAllMovement(false);
		controller.RemoveFlag();
		controller.ResetOmNomDestinationPosition();
	}

	private static ActorLogicEnemy GetLiveFruitWithin(Vector3 pos, float range)
	{
		ActorLogicEnemy nearest;
		float dist = ActorDataEnemy.GetNearestEnemyToPos(pos, out nearest);
		return dist <= range ? nearest : null;
	}
}
