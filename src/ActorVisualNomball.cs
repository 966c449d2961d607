/*
 * Presents a nomball: SetNomballLevel switches between a ball animator and a nommie animator,
 * hands the active one to the movement system, and shows the level-state object for the level,
 * while the flag properties read from the sibling ActorDataNomball. UpdateInCameraView decides
 * visibility from the target position's viewport coordinates, with a margin.
 */
using UnityEngine;

public class ActorVisualNomball : ActorVisualNommie
{
    #region Constants



    private const string DEBUG_LOG_PREFIX = "ActorVisualNomball - ";

    private const float VIEWPORT_BUFFER = 0.15f;



    #endregion

    #region Data



    protected ActorDataNomball           _actorDataNomball;



    /// <summary>
    /// Level-state objects indexed by level; SetNomballLevel activates the highest non-null entry
    /// whose index does not exceed the level.
    /// </summary>
    [SerializeField]
    private UnityEngine.GameObject[]     _goState = new UnityEngine.GameObject[4];

    [SerializeField]
    private UnityEngine.Animator         _animsNomball;

    [SerializeField]
    private UnityEngine.Animator         _animsNommie;



    #endregion

    #region Getters and Setters

    public bool _pIsBall
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_BALL); }
    }

    public bool _pIsEvolving
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_EVOLVING); }
    }

    public bool _pIsArriving
    {
        get { return _actorDataNomball.CheckFlagNomball(eNomballFlags.IS_ARRIVING); }
    }

    #endregion

    #region From ActorVisualNommie...



    protected override void Awake()
    {
        base.Awake();

        _actorDataNomball = GetComponent<ActorDataNomball>();
    }

    protected override void Update()
    {
        base.Update();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }
    #endregion


    #region Core Logic...

    public void SetNomballLevel(int level)
    {
        // Level 0 or below is ball form; each object is activated or deactivated only when its
        // state has to change.
        if (level <= 0)
        {
            if (_pMovementSystem != null)
            {
                _pMovementSystem._pAnimatorOwner = _animsNomball;
            }

            if (_animsNomball != null)
            {
                if (_animsNomball.gameObject.activeInHierarchy == false)
                {
                    _animsNomball.gameObject.SetActive(true);
                }
            }

            if (_animsNommie != null)
            {
                if (_animsNommie.gameObject.activeInHierarchy == true)
                {
                    _animsNommie.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (_pMovementSystem != null)
            {
                _pMovementSystem._pAnimatorOwner = _animsNommie;
            }

            if (_animsNomball != null)
            {
                if (_animsNomball.gameObject.activeInHierarchy == true)
                {
                    _animsNomball.gameObject.SetActive(false);
                }
            }

            if (_animsNommie != null)
            {
                if (_animsNommie.gameObject.activeInHierarchy == false)
                {
                    _animsNommie.gameObject.SetActive(true);
                }
            }
        }

        // Every state object is hidden while the highest qualifying index is found: with four
        // entries, level 2 gives index 2, level 7 gives index 3, and a null entry at 2 with level
        // 2 gives index 1.
        int levIndex = -1;

        if (_goState == null)
        {
            return;
        }

        for (int a = 0; a < _goState.Length; ++a)
        {
            if (_goState[a] == null)
            {
                continue;
            }

            if (_goState[a].activeInHierarchy == true)
            {
                _goState[a].SetActive(false);
            }

            if (a <= level)
            {
                levIndex = a;
            }
        }

        _goState[levIndex].SetActive(true);
    }

    protected override void UpdateInCameraView()
    {
        // Both flags start false, so a missing camera reports the nomball as out of view.
        _isInCameraViewPart = false;
        _isInCameraViewFull = false;

        if (ControllerCamera._pCamera != null)
        {
            Vector3 viewPos = ControllerCamera._pCamera.WorldToViewportPoint(_pTargetPos);

            // Viewport x must lie between 0.15 and 0.85 and y between 0.5 and 0.85, so only the
            // upper middle of the screen counts, and requiring z at or above zero keeps points
            // behind the camera out; the full-view flag is then set equal to the partial one.
            _isInCameraViewPart = ((viewPos.x <= (1.0f - VIEWPORT_BUFFER)) &&
                                   (viewPos.x >= VIEWPORT_BUFFER) &&
                                   (viewPos.y <= (1.0f - VIEWPORT_BUFFER)) &&
                                   (viewPos.y >= 0.5f) &&
                                   (viewPos.z >= 0.0f));
            _isInCameraViewFull = _isInCameraViewPart;
        }
    }

    #endregion
}
