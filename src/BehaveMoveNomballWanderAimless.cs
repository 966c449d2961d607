/*
 * Makes a nomball wander: it walks to a random gameplay position, stands for a random 0 to 4
 * seconds, then picks a new spot. From UNSET it starts moving as soon as both brain and actor
 * exist. Arriving at the destination switches to standing, and a finished standing time switches
 * back to moving. Losing the brain, pausing or shutting down drops to UNSET and stops movement,
 * and the next update restarts wandering with a fresh destination.
 */
using UnityEngine;

public class BehaveMoveNomballWanderAimless : BehaveBase
{
    private const float DEBUG_SPHERE_RADIUS = 0.25f;

    /// <summary>
    /// Upper bound in seconds of the standing time; as a float it selects the inclusive float
    /// overload of Random.Range.
    /// </summary>
    private const float TIME_STAND = 4;

    private enum eState
    {
        MNBWA_UNSET = 0
        , MNBWA_STANDING
        , MNBWA_MOVING_TOWARDS

        , NUM_MNBWA_STATES
    }

    private eState _stateCurrent = eState.MNBWA_UNSET;
    private float _timerBehaviour = 0;
    private float _timerState = 0;
    /// <summary>
    /// Drawn once on each entry to standing and compared against _timerState.
    /// </summary>
    private float _timeStandRandom;

    private Vector3 _currentDest;

    public override int _pBehaviourType
    {
        get { return (int)eNomballBehaviourType.MOVE_RANDOM; }
    }

    private ActorLogicNomball _pOwnerActorNomball
    {
        get { return _pOwnerActor as ActorLogicNomball; }
    }

    public override void InitialiseData(object[] initData = null)
    {
        // Only resets fields; any movement already under way is not stopped here.
        _stateCurrent = eState.MNBWA_UNSET;
        _timerBehaviour = 0;
        _timerState = 0;
    }

    protected override void OnUpdate()
    {
        if (_pOwnerBrain == null && _stateCurrent != eState.MNBWA_UNSET)
        {
            SwitchToState(eState.MNBWA_UNSET);
            return;
        }

        _timerBehaviour += Time.deltaTime;
        _timerState += Time.deltaTime;

        switch(_stateCurrent)
        {
            case eState.MNBWA_STANDING:
                {
                    UpdateStanding();
                    break;
                }

            case eState.MNBWA_MOVING_TOWARDS:
                {
                    UpdateMovingTowards();
                    break;
                }

            // UNSET and the NUM sentinel both land here and try to start moving.
            default:
                {
                    UpdateUnset();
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
        if (_stateCurrent != eState.MNBWA_UNSET)
        {
            SwitchToState(eState.MNBWA_UNSET);
        }
    }

    /// <summary>
    /// Pausing stops movement by dropping to UNSET; OnUnPause does nothing, so wandering resumes on
    /// the next update with a new destination.
    /// </summary>
    protected override void OnPause()
    {
        if (_stateCurrent != eState.MNBWA_UNSET)
        {
            SwitchToState(eState.MNBWA_UNSET);
        }
    }

    protected override void OnUnPause()
    {
        
    }



    private void SwitchToState(eState stateNew)
    {
        eState prev = _stateCurrent;

        _timerState = 0;
        _stateCurrent = stateNew;

        switch(_stateCurrent)
        {
            case eState.MNBWA_MOVING_TOWARDS:
                {
                    FindAndIssueRandomDestination();
                    break;
                }

            case eState.MNBWA_STANDING:
                {
                    // For example, a draw of 2.7 means the nomball stands until _timerState
                    // reaches 2.7 seconds, then moves on.
                    _timeStandRandom = Random.Range(0, TIME_STAND);
                    if (_pOwnerBrain != null)
                    {
                        _pOwnerBrain.StopAllMovement(false);
                    }
                    break;
                }
            default:
                {
                    if (_pOwnerBrain != null)
                    {
                        _pOwnerBrain.StopAllMovement(false);
                    }
                    break;
                }
        }
    }

    private void UpdateUnset()
    {
        if (_pOwnerBrain == null)
        {
            return;
        }
        if (_pOwnerActor == null)
        {
            return;
        }

        SwitchToState(eState.MNBWA_MOVING_TOWARDS);
    }

    private void UpdateStanding()
    {
        if (_pOwnerBrain == null || _pOwnerActor == null)
        {
            return;
        }

        if (_timerState >= _timeStandRandom)
        {
            SwitchToState(eState.MNBWA_MOVING_TOWARDS);
            return;
        }
    }

    private void UpdateMovingTowards()
    {
        if (_pOwnerBrain == null || _pOwnerActor == null)
        {
            // Falls back to standing when brain or actor is gone; StopAllMovement there runs only
            // if a brain exists.
            SwitchToState(eState.MNBWA_STANDING);
            return;
        }

        if (_pOwnerBrain._pIsAtCurrentDestination)
        {
            SwitchToState(eState.MNBWA_STANDING);
            return;
        }
    }

    private void FindAndIssueRandomDestination()
    {
        if (ControllerNursery._pInstance != null)
        {
            _currentDest = ControllerNursery._pInstance._pRandomGameplayPos;
        }
        else
        {
            // Fallback without a nursery: a uniform point in a 9 by 9 square centred on the origin
            // at ground height.
            _currentDest.Set(Random.Range(-4.5f, 4.5f), 0, Random.Range(-4.5f, 4.5f));
        }

        if (_pOwnerBrain != null)
        {
            _pOwnerBrain.IssueMoveOrder(_currentDest, 1);
        }
    }

}
