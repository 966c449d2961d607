/// <summary>
/// One behaviour of a brain (a move, an action, a character's root logic). The brain runs the
/// behaviour at the top of each slot: it is initialised when pushed, updated each frame, paused
/// while another is pushed over it, and shut down once it calls Finish or is replaced.
/// </summary>
public class BehaveBase
{
	private BrainBase _ownerBrain;
	private bool _isFinished;
	private bool _isPaused;
	private bool _isShutdown;

	/// <summary>
	/// The id of the behaviour (a value of the character's behaviour enum), never 0.
	/// </summary>
	public virtual int _pBehaviourType
	{
		get { return 0; }
	}

	/// <summary>
	/// True while the behaviour turns its actor itself, so the actor does not.
	/// </summary>
	public virtual bool _pBehaviourControllingOrientation
	{
		get { return false; }
	}

	public BrainBase _pOwnerBrain
	{
		get { return _ownerBrain; }
	}

	public ActorLogicCharacter _pOwnerActor
	{
		get { return _ownerBrain != null ? _ownerBrain._pOwnerActor : null; }
	}

	public bool _pHasOwner
	{
		get { return _ownerBrain != null && _pOwnerActor != null; }
	}

	public bool _pIsFinished
	{
		get { return _isFinished; }
	}

	/// <summary>
	/// Called once when the brain starts the behaviour, after it has its owner.
	/// </summary>
	public virtual void InitialiseData(object[] initData = null)
	{
	}

	/// <summary>
	/// Ends the behaviour; the brain shuts it down and resumes the one underneath.
	/// </summary>
	public void Finish()
	{
		_isFinished = true;
	}

	#region Driven by the brain

	internal void AttachToBrain(BrainBase brain)
	{
		_ownerBrain = brain;
		_isFinished = false;
		_isPaused = false;
		_isShutdown = false;
	}

	internal void UpdateBehaviour()
	{
		if (_isFinished || _isPaused || _isShutdown)
		{
			return;
		}
		OnUpdate();
	}

	internal void FixedUpdateBehaviour()
	{
		if (_isFinished || _isPaused || _isShutdown)
		{
			return;
		}
		OnFixedUpdate();
	}

	internal void LateUpdateBehaviour()
	{
		if (_isFinished || _isPaused || _isShutdown)
		{
			return;
		}
		OnLateUpdate();
	}

	internal void Pause()
	{
		if (_isPaused || _isShutdown)
		{
			return;
		}
		_isPaused = true;
		OnPause();
	}

	internal void UnPause()
	{
		if (_isPaused == false || _isShutdown)
		{
			return;
		}
		_isPaused = false;
		OnUnPause();
	}

	internal void Shutdown()
	{
		if (_isShutdown)
		{
			return;
		}
		_isFinished = true;
		OnShutdown();
		_isShutdown = true;
	}

	#endregion

	protected virtual void OnUpdate()
	{
	}

	protected virtual void OnFixedUpdate()
	{
	}

	protected virtual void OnLateUpdate()
	{
	}

	protected virtual void OnShutdown()
	{
	}

	protected virtual void OnPause()
	{
	}

	protected virtual void OnUnPause()
	{
	}
}
