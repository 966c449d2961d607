/*
 * Acts as the root behaviour of a nomball brain. Each update runs the movement, attacking and misc
 * hooks in that order; the last two are empty virtuals for subclasses to fill. Movement leaves an
 * active evolving, parade or witness behaviour alone. Otherwise it pushes witnessing while any
 * nomball is evolving, or random wandering when no move behaviour is active.
 */
using UnityEngine;

public class BehaveRootNomball : BehaveBase
{
    public override int _pBehaviourType
    {
        get { return (int)eNomballBehaviourType.ROOT_NOM_BALL; }
    }

    protected BrainNomball _pBrainNomball
    {
        get { return _pOwnerBrain as BrainNomball; }
    }

    protected ActorLogicNomball _pActorNomball
    {
        get { return _pOwnerActor as ActorLogicNomball; }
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
    }

    protected override void OnUpdate()
    {
        if (_pHasOwner == false)
        {
            return;
        }

        UpdateMovement();
        UpdateAttacking();
        UpdateMisc();
    }

    protected override void OnFixedUpdate()
    {
        
    }

    protected override void OnLateUpdate()
    {
        
    }

    protected override void OnShutdown()
    {
        
    }

    protected override void OnPause()
    {
        
    }

    protected override void OnUnPause()
    {
        
    }



    protected virtual void UpdateMovement()
    {
        if (_pActorNomball == null)
        {
            return;
        }
        if (_pOwnerBrain == null)
        {
            return;
        }

        // A result of 0 is treated below as no move behaviour being active.
        int moveBehaveId = _pBrainNomball.GetCurrentBehaviourIdFromType(eBType.MOVE);
        switch (moveBehaveId)
        {
            case (int)eNomballBehaviourType.MOVE_EVOLVING:
            case (int)eNomballBehaviourType.MOVE_PARADE:
            case (int)eNomballBehaviourType.MOVE_WITNESS:
                return;
        }

        // Checked before the 0 test, so witnessing replaces a running wander as soon as any
        // nomball starts evolving.
        if (ControllerNursery._pInstance != null && ControllerNursery._pInstance._pAnyNomballsEvolving)
        {
            _pOwnerBrain.PushBehaviour((int)eNomballBehaviourType.MOVE_WITNESS, eBType.MOVE, false);
            return;
        }

        if (moveBehaveId == 0)
        {
            // Runs only when no move behaviour is active, so a running wander is not pushed again.
            _pOwnerBrain.PushBehaviour((int)eNomballBehaviourType.MOVE_RANDOM, eBType.MOVE, true);
            return;
        }
    }

    protected virtual void UpdateAttacking()
    {
        
    }

    protected virtual void UpdateMisc()
    {
        
    }

}
