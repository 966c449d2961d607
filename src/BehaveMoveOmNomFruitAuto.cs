/*
 * Sends OmNom to eat the enemy nearest to it. The target is picked once at initialisation. Each
 * update marks that target for OmNom and reissues a move order to its current position. On
 * arrival, the eat move is started with the target unless one is already playing. The behaviour
 * finishes when OmNomController holds a valid destination override or when there is no target, and
 * shutdown clears the mark.
 */
using UnityEngine;

public class BehaveMoveOmNomFruitAuto : BehaveBase
{
    /// <summary>
    /// Picked once in InitialiseData and never re-picked; shutdown sets it back to null.
    /// </summary>
    private ActorLogicEnemy _targetActor;

    public override int _pBehaviourType
    {
        get { return (int)eOmNomBehaviourType.MOVE_AUTO_FRUIT; }
    }

    protected BrainOmNom _pOwnerBrainOmNom
    {
        get { return _pOwnerBrain as BrainOmNom; }
    }

    protected ActorLogicOmNom _pOwnerLogicOmNom
    {
        get
        {
            if (_pOwnerActor == null)
            {
                return null;
            }
            else
            {
                return _pOwnerActor as ActorLogicOmNom;
            }
        }
    }

    protected ActorVisualOmNom _pOwnerVisOmNom
    {
        get
        {
            if (_pOwnerActor == null)
            {
                return null;
            }
            else
            {
                return _pOwnerLogicOmNom._pActorVisualOmNom;
            }
        }
    }

    protected MovementSystemOmNom _pOwnerMoveSysOmNom
    {
        get
        {
            if (_pOwnerVisOmNom == null)
            {
                return null;
            }
            else
            {
                return _pOwnerVisOmNom._pMovementSystem as MovementSystemOmNom;
            }
        }
    }

    public override void InitialiseData(object[] initData = null)
    {
        if (_pOwnerBrain == null)
        {
            return;
        }

        if (_pOwnerBrain._pOwnerActor == null)
        {
            return;
        }

        if (_pOwnerLogicOmNom == null)
        {
            return;
        }

        // If the lookup leaves this null, the first update finishes the behaviour.
        ActorDataEnemy.GetNearestEnemyToPos(_pOwnerLogicOmNom._pPosition, out _targetActor);
    }

    protected override void OnUpdate()
    {
        if (_pHasOwner == false)
        {
            return;
        }

        if (_pOwnerLogicOmNom == null)
        {
            return;
        }

        if (OmNomController._pInstance != null && OmNomController._pInstance._pDestinationPosition != GameDefines.GlobalDefines.INVALID_VECTOR_3)
        {
            // Override has been given, end this behaviour
            Finish();
            return;
        }

        if (_targetActor != null)
        {
            // Set again every frame while targeted; cleared only in OnShutdown.
            _targetActor._pIsMarkedForOmNom = true;
            if (_pOwnerBrainOmNom != null)
            {
                // Reissued every frame, so the destination follows a target that moves.
                _pOwnerBrainOmNom.IssueMoveOrder(_targetActor._pPosition, 1);
            }

            // The eat move starts only when it is not already playing, which keeps it from
            // restarting every frame at the destination.
            if (_pOwnerBrainOmNom._pIsAtCurrentDestination && !_pOwnerVisOmNom._pMovementSystem.IsPlayingMove(MovementSystemBase.MOVE_ID_OMNOM_EAT))
            {
                _pOwnerVisOmNom._pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_OMNOM_EAT, true, false, _targetActor, false);
            }
        }
        else
        {
            // No targets found, end this behaviour.
            Finish();
        }
    }

    protected override void OnFixedUpdate()
    {
        
    }

    protected override void OnLateUpdate()
    {
        
    }

    protected override void OnShutdown()
    {
        if (_targetActor != null)
        {
            // The mark is cleared and the reference dropped, so the enemy no longer counts as
            // claimed by OmNom.
            _targetActor._pIsMarkedForOmNom = false;
            _targetActor = null;
        }
    }

    protected override void OnPause()
    {
        
    }

    protected override void OnUnPause()
    {
        
    }

}
