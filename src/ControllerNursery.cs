using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The nursery scene's controller: puts the player's nomballs (ControllerNomballs) in the scene, walks
/// the ones not yet seen in along the ArrivalData path, and runs the evolve parade, one nomball at a
/// time, for every nomball ready to evolve: to the queue spot, to the evolve spot by the dark crystal
/// (the others gather to witness, the camera on its evolve mod), the zap that upgrades it, a show-off,
/// and back to wandering.
/// </summary>
public class ControllerNursery : MonoBehaviour
{
    private const string DEBUG_LOG_PREFIX = "ControllerNursery - ";

    /// <summary>
    /// Seconds between two nomballs starting their walk in.
    /// </summary>
    private const float ARRIVAL_INTERVAL = 1.5f;
    /// <summary>
    /// Walking speed used only for a nomball that has no brain to walk it.
    /// </summary>
    private const float SPEED_WALK_WITHOUT_BRAIN = 2f;
    private const float QUEUE_HOLD_SECONDS = 0.5f;
    private const float ZAP_SECONDS = 2f;
    private const float PARADE_SECONDS = 3f;
    private const float EVOLVE_INTERVAL = 1f;
    /// <summary>
    /// A walk to the evolve spot that never reports its arrival is taken as arrived after this long.
    /// </summary>
    private const float EVOLVE_WALK_TIMEOUT = 20f;
    private const float DIST_SQR_SAME_POS = 0.0001f;

    private enum eEvolveState
    {
        NONE = 0,
        TO_QUEUE,
        TO_EVOLVE,
        ZAPPING,
        PARADE,
    }

    /// <summary>
    /// A nomball walking in along its arrival path.
    /// </summary>
    private class Arrival
    {
        public NomballInventory _inventory;
        public ActorLogicNomball _actor;
        public BehaveMoveNomballEvolve _walker;
        public Queue<Transform> _path;
        public Transform _waypoint;
        public bool _askedForWalker;
    }

    /// <summary>
    /// The nomball prefab (ActorLogicNomball with its visual and data); set by the scene.
    /// </summary>
    [SerializeField] private ActorLogicNomball _prefabNomball;
    /// <summary>
    /// Camera points for the nursery camera mods; found in the scene when not set.
    /// </summary>
    [SerializeField] private CameraData _camData;
    /// <summary>
    /// The path new nomballs walk in on; found in the scene when not set.
    /// </summary>
    [SerializeField] private ArrivalData _arrivalData;
    [SerializeField] private Transform _transDarkCrystal;
    [SerializeField] private Transform _transEvolve;
    [SerializeField] private Transform _transEvolveQueue;
    /// <summary>
    /// Centre of the area nomballs wander in; _gameplayAreaHalfSize gives its half width (x) and depth (z).
    /// </summary>
    [SerializeField] private Transform _transGameplayArea;
    [SerializeField] private Vector2 _gameplayAreaHalfSize = new Vector2(4.5f, 4.5f);
    /// <summary>
    /// Witnesses stand on a ring around the dark crystal.
    /// </summary>
    [SerializeField] private float _witnessRadiusMin = 2.5f;
    [SerializeField] private float _witnessRadiusMax = 4f;
    [SerializeField] private ParticleSystem _pfxZapper;

    private readonly List<NomballInventory> _pendingArrivals = new List<NomballInventory>();
    private readonly List<Arrival> _arrivals = new List<Arrival>();
    private List<NomballInventory> _nomballs = new List<NomballInventory>();
    private float _timerArrival;
    private bool _cameraOnArrival;

    private NomballInventory _evolving;
    private BehaveMoveNomballEvolve _evolveWalker;
    private eEvolveState _evolveState;
    private float _timerEvolve;
    private float _timerSinceLastEvolve;

    public static ControllerNursery _pInstance { get; private set; }

    /// <summary>
    /// FINISHED once the nomballs are in the scene; behaviours wait for it.
    /// </summary>
    public InitialisationState _pInitialisationState { get; private set; }

    public CameraData _pCamData
    {
        get { return _camData; }
    }

    public Vector3 _pPosDarkCrystal
    {
        get { return _transDarkCrystal != null ? _transDarkCrystal.position : Vector3.zero; }
    }

    public Transform _pTransEvolve
    {
        get { return _transEvolve; }
    }

    public ActorLogicNomball _pEvolvingNomball
    {
        get { return _evolving != null ? _evolving._actorNomball : null; }
    }

    public bool _pAnyNomballsEvolving
    {
        get { return _evolving != null; }
    }

    public bool _pAnyNomballsArriving
    {
        get { return _arrivals.Count > 0 || _pendingArrivals.Count > 0; }
    }

    /// <summary>
    /// A random point of the wander area, at its height.
    /// </summary>
    public Vector3 _pRandomGameplayPos
    {
        get
        {
            Vector3 centre = _transGameplayArea != null ? _transGameplayArea.position : Vector3.zero;
            return new Vector3(centre.x + Random.Range(-_gameplayAreaHalfSize.x, _gameplayAreaHalfSize.x),
                               centre.y,
                               centre.z + Random.Range(-_gameplayAreaHalfSize.y, _gameplayAreaHalfSize.y));
        }
    }

    /// <summary>
    /// A random point on the witness ring around the dark crystal.
    /// </summary>
    public Vector3 _pRandomWitnessPos
    {
        get
        {
            float angle = Random.Range(0f, Mathf.PI * 2f);
            float radius = Random.Range(_witnessRadiusMin, _witnessRadiusMax);
            return _pPosDarkCrystal + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
        }
    }

    #region Unity

    private void Awake()
    {
        _pInstance = this;
        _pInitialisationState = InitialisationState.NONE;
    }

    private void Start()
    {
        _pInitialisationState = InitialisationState.INITIALISING;

        if (_camData == null)
        {
            _camData = FindObjectOfType<CameraData>();
        }
        if (_arrivalData == null)
        {
            _arrivalData = FindObjectOfType<ArrivalData>();
        }

        PopulateNursery();

        _pInitialisationState = InitialisationState.FINISHED;

        _cameraOnArrival = _pAnyNomballsArriving;
        ControllerCamera.SwitchToMod(_cameraOnArrival ? eCameraMods.NURSERY_ARRIVE : eCameraMods.NURSERY_AVERAGE_POS);
    }

    private void Update()
    {
        if (_pInitialisationState != InitialisationState.FINISHED)
        {
            return;
        }

        UpdateArrivals(Time.deltaTime);
        UpdateEvolution(Time.deltaTime);
    }

    private void OnDestroy()
    {
        // An unfinished arrival stays unseen and walks in again next visit; an evolution not yet
        // zapped happens next visit.
        foreach (NomballInventory nomball in _nomballs)
        {
            nomball._actorNomball = null;
        }

        if (_pInstance == this)
        {
            _pInstance = null;
        }
    }

    #endregion

    #region Nomballs

    private void PopulateNursery()
    {
        if (ControllerNomballs._pInstance == null)
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "no nomball controller, the nursery stays empty.");
            return;
        }

        ControllerNomballs._pInstance.GetInstantiationList(ref _nomballs);
        Debug.Log(DEBUG_LOG_PREFIX + "nomballs in the nursery: " + _nomballs.Count);

        foreach (NomballInventory nomball in _nomballs)
        {
            if (nomball._seenInNursery)
            {
                SpawnNomball(nomball, _pRandomGameplayPos);
            }
            else
            {
                // New nomballs come in one after another.
                _pendingArrivals.Add(nomball);
            }
        }

        // The first one starts walking at once.
        _timerArrival = ARRIVAL_INTERVAL;
    }

    private ActorLogicNomball SpawnNomball(NomballInventory nomball, Vector3 pos)
    {
        if (_prefabNomball == null)
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "no nomball prefab, nomball " + nomball._indexNomBall + " not shown.");
            return null;
        }

        ActorLogicNomball actor = Instantiate(_prefabNomball, pos, Quaternion.identity);
        actor.gameObject.SetActive(true);
        actor._pIndexNomball = nomball._indexNomBall;
        actor.InitialiseActor();
        actor._pPosition = pos;
        actor.SetNomBallLevel(nomball._level);

        nomball._actorNomball = actor;
        return actor;
    }

    private static BehaveMoveNomballEvolve PushWalker(ActorLogicNomball actor)
    {
        if (actor == null || actor._pBrain == null)
        {
            return null;
        }

        return actor._pBrain.PushBehaviour((int)eNomballBehaviourType.MOVE_EVOLVING, eBType.MOVE) as BehaveMoveNomballEvolve;
    }

    /// <summary>
    /// True when the brain is already walking to the point.
    /// </summary>
    private static bool IsHeadingTo(ActorLogicNomball actor, Transform dest)
    {
        return actor._pBrain != null && (actor._pBrain._pDestinationPos - dest.position).sqrMagnitude <= DIST_SQR_SAME_POS;
    }

    private static bool IsAt(ActorLogicNomball actor, Transform dest, bool walkedByBrain)
    {
        if (walkedByBrain)
        {
            return IsHeadingTo(actor, dest) && actor._pBrain._pIsAtCurrentDestination;
        }
        return (actor._pPosition - dest.position).sqrMagnitude <= DIST_SQR_SAME_POS;
    }

    /// <summary>
    /// A nomball without a brain is carried to the point.
    /// </summary>
    private static void MoveWithoutBrain(ActorLogicNomball actor, Transform dest, float deltaTime)
    {
        actor._pPosition = Vector3.MoveTowards(actor._pPosition, dest.position, SPEED_WALK_WITHOUT_BRAIN * deltaTime);
    }

    #endregion

    #region Arrivals

    private void UpdateArrivals(float deltaTime)
    {
        _timerArrival += deltaTime;

        if (_pendingArrivals.Count > 0 && _timerArrival >= ARRIVAL_INTERVAL)
        {
            _timerArrival = 0f;
            StartArrival(_pendingArrivals[0]);
            _pendingArrivals.RemoveAt(0);
        }

        for (int i = _arrivals.Count - 1; i >= 0; --i)
        {
            if (UpdateArrival(_arrivals[i], deltaTime))
            {
                FinishArrival(_arrivals[i]);
                _arrivals.RemoveAt(i);
            }
        }

        if (_cameraOnArrival && !_pAnyNomballsArriving)
        {
            _cameraOnArrival = false;
            ControllerCamera.SwitchToMod(eCameraMods.NURSERY_AVERAGE_POS);
        }
    }

    private void StartArrival(NomballInventory nomball)
    {
        Queue<Transform> path = _arrivalData != null ? _arrivalData.AssembleArrivalPath(nomball._indexNomBall) : new Queue<Transform>();
        Vector3 start = path.Count > 0 ? path.Peek().position : _pRandomGameplayPos;

        ActorLogicNomball actor = SpawnNomball(nomball, start);
        if (actor == null)
        {
            return;
        }

        actor._pIsArriving = true;
        _arrivals.Add(new Arrival { _inventory = nomball, _actor = actor, _path = path });
        Debug.Log(DEBUG_LOG_PREFIX + "nomball " + nomball._indexNomBall + " arriving along " + path.Count + " points.");
    }

    /// <summary>
    /// Walks the nomball from point to point; true once the last point is reached.
    /// </summary>
    private bool UpdateArrival(Arrival arrival, float deltaTime)
    {
        if (arrival._actor == null)
        {
            return true;
        }

        if (arrival._waypoint == null)
        {
            while (arrival._waypoint == null && arrival._path.Count > 0)
            {
                arrival._waypoint = arrival._path.Dequeue();
            }

            if (arrival._waypoint == null)
            {
                return true;
            }
        }

        // The walk is asked for once the nomball has a brain (its brain may come a frame after it).
        if (!arrival._askedForWalker && arrival._actor._pBrain != null)
        {
            arrival._askedForWalker = true;
            arrival._walker = PushWalker(arrival._actor);
        }

        if (arrival._walker == null)
        {
            MoveWithoutBrain(arrival._actor, arrival._waypoint, deltaTime);
        }
        else if (!IsHeadingTo(arrival._actor, arrival._waypoint))
        {
            // Repeated until the walk takes the order (it drops orders until it is set up).
            arrival._walker.IssueQueueDestination(arrival._waypoint);
            return false;
        }

        if (IsAt(arrival._actor, arrival._waypoint, arrival._walker != null))
        {
            arrival._waypoint = null;
        }

        return false;
    }

    private void FinishArrival(Arrival arrival)
    {
        arrival._walker?.OnEvolutionFinished();

        if (arrival._actor != null)
        {
            arrival._actor._pIsArriving = false;
        }

        arrival._inventory._seenInNursery = true;
        Debug.Log(DEBUG_LOG_PREFIX + "nomball " + arrival._inventory._indexNomBall + " arrived.");
    }

    #endregion

    #region Evolution

    /// <summary>
    /// Called by the evolving nomball's walk when it stands on the evolve spot: the zap starts.
    /// </summary>
    public void OnNomReadyToEvolve()
    {
        if (_evolving == null || _evolveState != eEvolveState.TO_EVOLVE)
        {
            return;
        }

        SwitchEvolveState(eEvolveState.ZAPPING);
    }

    private void UpdateEvolution(float deltaTime)
    {
        _timerEvolve += deltaTime;

        if (_evolving == null)
        {
            _timerSinceLastEvolve += deltaTime;

            if (!_pAnyNomballsArriving && _timerSinceLastEvolve >= EVOLVE_INTERVAL)
            {
                StartNextEvolution();
            }
            return;
        }

        ActorLogicNomball actor = _evolving._actorNomball;
        if (actor == null)
        {
            EndEvolution();
            return;
        }

        switch (_evolveState)
        {
            case eEvolveState.TO_QUEUE:
                {
                    Transform queue = _transEvolveQueue != null ? _transEvolveQueue : _transEvolve;
                    if (queue == null || WalkTo(actor, queue, deltaTime, false))
                    {
                        if (_timerEvolve >= QUEUE_HOLD_SECONDS)
                        {
                            SwitchEvolveState(eEvolveState.TO_EVOLVE);
                        }
                    }
                    else
                    {
                        _timerEvolve = 0f;
                    }
                    break;
                }

            case eEvolveState.TO_EVOLVE:
                {
                    // With a walk the nomball reports its arrival itself (OnNomReadyToEvolve).
                    bool arrived = _transEvolve == null || WalkTo(actor, _transEvolve, deltaTime, true);
                    if ((arrived && _evolveWalker == null) || _timerEvolve >= EVOLVE_WALK_TIMEOUT)
                    {
                        OnNomReadyToEvolve();
                    }
                    break;
                }

            case eEvolveState.ZAPPING:
                {
                    if (_timerEvolve >= ZAP_SECONDS)
                    {
                        ApplyEvolution(actor);
                        SwitchEvolveState(eEvolveState.PARADE);
                    }
                    break;
                }

            case eEvolveState.PARADE:
                {
                    if (_timerEvolve >= PARADE_SECONDS)
                    {
                        EndEvolution();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Walks the evolver to the point (through its walk when it has one); true once there.
    /// </summary>
    private bool WalkTo(ActorLogicNomball actor, Transform dest, float deltaTime, bool toEvolveSpot)
    {
        if (_evolveWalker == null)
        {
            MoveWithoutBrain(actor, dest, deltaTime);
        }
        else if (!IsHeadingTo(actor, dest))
        {
            IssueEvolveWalkOrder(dest, toEvolveSpot);
            return false;
        }

        return IsAt(actor, dest, _evolveWalker != null);
    }

    private void IssueEvolveWalkOrder(Transform dest, bool toEvolveSpot)
    {
        if (toEvolveSpot)
        {
            _evolveWalker.IssueEvolveDestination(dest);
        }
        else
        {
            _evolveWalker.IssueQueueDestination(dest);
        }
    }

    private void StartNextEvolution()
    {
        foreach (NomballInventory nomball in _nomballs)
        {
            if (nomball._actorNomball == null || nomball._actorNomball._pIsArriving || !nomball._pReadyForUpgrade)
            {
                continue;
            }

            Debug.Log(DEBUG_LOG_PREFIX + "nomball " + nomball._indexNomBall + " starts evolving from level " + nomball._level);

            _evolving = nomball;
            _evolving._actorNomball._pIsEvolving = true;
            _evolveWalker = PushWalker(_evolving._actorNomball);
            SwitchEvolveState(eEvolveState.TO_QUEUE);
            ControllerCamera.SwitchToMod(eCameraMods.NURSERY_EVOLVE);
            return;
        }
    }

    private void SwitchEvolveState(eEvolveState state)
    {
        _evolveState = state;
        _timerEvolve = 0f;

        switch (state)
        {
            case eEvolveState.TO_QUEUE:
                if (_evolveWalker != null && _transEvolveQueue != null)
                {
                    IssueEvolveWalkOrder(_transEvolveQueue, false);
                }
                break;

            case eEvolveState.TO_EVOLVE:
                // Issued once even when the queue spot is the evolve spot, so the walk reaches its zap.
                if (_evolveWalker != null && _transEvolve != null)
                {
                    IssueEvolveWalkOrder(_transEvolve, true);
                }
                break;

            case eEvolveState.ZAPPING:
                _pfxZapper?.Play();
                break;

            case eEvolveState.PARADE:
                _pfxZapper?.Stop();
                _evolveWalker?.IssueOrderToShowOff();
                break;
        }
    }

    /// <summary>
    /// The upgrade itself: the nomball's data levels up (and is saved) and its actor takes the new form.
    /// </summary>
    private void ApplyEvolution(ActorLogicNomball actor)
    {
        int levelBefore = _evolving._level;

        if (ControllerNomballs._pInstance != null)
        {
            ControllerNomballs._pInstance.UpgradeNomballData(_evolving._indexNomBall);
        }

        if (_evolving._level != levelBefore)
        {
            actor.SetNomBallLevel(_evolving._level);
        }

        Debug.Log(DEBUG_LOG_PREFIX + "nomball " + _evolving._indexNomBall + " evolved to level " + _evolving._level);
    }

    private void EndEvolution()
    {
        _evolveWalker?.OnEvolutionFinished();

        if (_evolving._actorNomball != null)
        {
            _evolving._actorNomball._pIsEvolving = false;
        }

        _evolving = null;
        _evolveWalker = null;
        _evolveState = eEvolveState.NONE;
        _timerSinceLastEvolve = 0f;
        ControllerCamera.SwitchToMod(eCameraMods.NURSERY_AVERAGE_POS);
    }

    #endregion
}
