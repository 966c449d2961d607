/*
 * Moves a nomball through its evolve sequence in response to external calls. The state machine
 * stays unset until the nursery has finished initialising and then waits for orders. A queue
 * destination sends it walking and back to waiting on arrival. An evolve destination sends it
 * walking and, on arrival, tells the nursery it is ready to be zapped. A show-off order plays the
 * parade move, and OnEvolutionFinished clears the evolving flag and finishes the behaviour. While
 * waiting, zapping or parading, this behaviour owns orientation: the actor turns toward the dark
 * crystal, or toward the camera during the parade.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class BehaveMoveNomballEvolve : BehaveBase
{
    private enum eState
    {
        MNE_UNSET = 0
        , MNE_WAIT_FOR_DESTINATION
        , MNE_MOVE_TO_QUEUE
        , MNE_MOVE_TO_EVOLVE
        , MNE_TRIGGER_ZAPPER
        , MNE_PARADE
        , MNE_FINISH
    }

    /// <summary>
    /// Seconds since the last state switch; zeroed by every SwitchToState call, including a switch
    /// into the same state.
    /// </summary>
    private float _timerState;
    private float _timerBehaviour;

    private eState _stateCurrent;

    /// <summary>
    /// Refreshed at the top of every update before the state switch, so UpdateOrientation always
    /// uses this frame's actor position.
    /// </summary>
    private Vector3 _dirToDarkCrystal;

    private Transform _transDest;
    private Queue<Transform> _pathToEnter;
    /// <summary>
    /// Scratch rotation filled by SetLookRotation each orientation update.
    /// </summary>
    private Quaternion _dummyQuat;

    public override int _pBehaviourType
    {
        get { return (int)eNomballBehaviourType.MOVE_EVOLVING; }
    }

    public override bool _pBehaviourControllingOrientation
    {
        // True exactly in the states where the actor stands still, so path movement and this
        // behaviour never both set rotation.
        get { return _stateCurrent == eState.MNE_WAIT_FOR_DESTINATION || _stateCurrent == eState.MNE_TRIGGER_ZAPPER || _stateCurrent == eState.MNE_PARADE; }
    }

    public ActorLogicNomball _pActorNomball
    {
        get { return _pOwnerActor as ActorLogicNomball; }
    }

    private bool _pValidData
    {
        // Issue and finish calls are ignored until the state machine has left UNSET, i.e. until
        // the nursery has finished initialising.
        get { return _stateCurrent != eState.MNE_UNSET; }
    }

    public override void InitialiseData(object[] initData = null)
    {
        if (_pHasOwner == false)
        {
            return;
        }

        _stateCurrent = eState.MNE_UNSET;
        _timerState = 0;
        _timerBehaviour = 0;

        // Running one update right away lets the behaviour leave UNSET in the same frame when the
        // nursery is already initialised, so orders issued right after initialisation are
        // accepted.
        OnUpdate();
    }

    public void IssueQueueDestination(Transform dest)
    {
        if (dest == null)
        {
            return;
        }

        if (_pValidData == false)
        {
            return;
        }

        // Only the transform's position at switch time is used; if the transform moves later, the
        // order is not reissued.
        _transDest = dest;
        SwitchToState(eState.MNE_MOVE_TO_QUEUE);
    }

    public void IssueEvolveDestination(Transform dest)
    {
        if (dest == null)
        {
            return;
        }

        if (_pValidData == false)
        {
            return;
        }

        _transDest = dest;
        SwitchToState(eState.MNE_MOVE_TO_EVOLVE);
    }

    public void IssueOrderToShowOff()
    {
        if (_pValidData == false)
        {
            return;
        }

        SwitchToState(eState.MNE_PARADE);
    }

    public void OnEvolutionFinished()
    {
        if (_pValidData == false)
        {
            return;
        }

        SwitchToState(eState.MNE_FINISH);
    }

    protected override void OnUpdate()
    {
        // Losing the brain mid-sequence drops back to UNSET, which blocks every issue call until
        // the nursery check passes again.
        if (_pOwnerBrain == null && _stateCurrent != eState.MNE_UNSET)
        {
            SwitchToState(eState.MNE_UNSET);
            return;
        }

        _timerBehaviour += Time.deltaTime;
        _timerState += Time.deltaTime;

        if (ControllerNursery._pInstance != null)
        {
            _dirToDarkCrystal = (ControllerNursery._pInstance._pPosDarkCrystal - _pOwnerActor._pPosition).normalized;
        }

        switch (_stateCurrent)
        {
            case eState.MNE_UNSET:
                {
                    if (_pOwnerBrain == null)
                    {
                        return;
                    }
                    if (_pOwnerActor == null)
                    {
                        return;
                    }
                    if (ControllerNursery._pInstance == null)
                    {
                        return;
                    }
                    if (ControllerNursery._pInstance._pInitialisationState != InitialisationState.FINISHED)
                    {
                        return;
                    }

                    // From here the behaviour only advances through the Issue and finish calls or
                    // by arriving at a destination.
                    SwitchToState(eState.MNE_WAIT_FOR_DESTINATION);
                    return;
                }

            case eState.MNE_MOVE_TO_QUEUE:
                {
                    if (_pOwnerBrain._pIsAtCurrentDestination == true)
                    {
                        // Arriving in the queue returns to waiting, so the next Issue call can
                        // move the nomball up or send it to evolve.
                        SwitchToState(eState.MNE_WAIT_FOR_DESTINATION);
                    }
                    break;
                }

            case eState.MNE_MOVE_TO_EVOLVE:
                {
                    if (_pOwnerBrain._pIsAtCurrentDestination == true)
                    {
                        SwitchToState(eState.MNE_TRIGGER_ZAPPER);
                    }
                    break;
                }

            // Covers the waiting, zapper, parade and finish states; only the first three turn the
            // actor.
            default:
                {
                    if (_pBehaviourControllingOrientation)
                    {
                        UpdateOrientation();
                    }
                    break;
                }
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
        
    }

    protected override void OnPause()
    {
        
    }

    protected override void OnUnPause()
    {
        
    }

    private void SwitchToState(eState stateNew)
    {
        eState prev = _stateCurrent;

        _timerState = 0;
        _stateCurrent = stateNew;

        switch (_stateCurrent)
        {
            case eState.MNE_MOVE_TO_QUEUE:
            case eState.MNE_MOVE_TO_EVOLVE:
                {
                    // The same move order serves both the queue and evolve states; only the state
                    // reached on arrival differs.
                    _pOwnerBrain.IssueMoveOrder(_transDest.position, 1);
                    break;
                }

            case eState.MNE_TRIGGER_ZAPPER:
                {
                    if (ControllerNursery._pInstance != null)
                    {
                        // The nursery is notified once, on entry to this state; completion comes
                        // back through OnEvolutionFinished.
                        ControllerNursery._pInstance.OnNomReadyToEvolve();
                    }
                    break;
                }

            case eState.MNE_PARADE:
                {
                    if (_pOwnerActor._pMovementSystem != null)
                    {
                        _pOwnerActor._pMovementSystem.PlayMove(MovementSystemBase.MOVE_ID_NOMBALL_PARADE, true, true);
                    }
                    break;
                }

            case eState.MNE_FINISH:
                {
                    // The evolving flag is cleared before Finish, so the nomball no longer counts
                    // as evolving once this behaviour ends.
                    _pActorNomball._pIsEvolving = false;
                    Finish();
                    break;
                }
        }
    }

    private void UpdateOrientation()
    {
        Vector3 dir = _dirToDarkCrystal;

        if (_stateCurrent == eState.MNE_PARADE)
        {
            // The camera direction is flattened with y set to 0 so the parade turn stays level;
            // the crystal direction is not flattened.
            dir = ControllerCamera._pPosCamera - _pOwnerActor._pPosition;
            dir.y = 0;
            dir.Normalize();
        }

        _dummyQuat.SetLookRotation(dir, Vector3.up);

        // RotateTowards caps each step at _pAngVelDeg times deltaTime degrees; for example, 180
        // degrees per second at 0.02 s per frame turns at most 3.6 degrees per frame.
        _pOwnerActor._pRotation = Quaternion.RotateTowards(_pOwnerActor._pRotation,
                                                           _dummyQuat,
                                                           _pActorNomball._pActorDataNomball._pAngVelDeg * Time.deltaTime);
    }

}
