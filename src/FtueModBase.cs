using UnityEngine;

/// <summary>
/// One step of the tutorial, a component under ControllerFtue, which runs the steps one at a time in the order of
/// their stage. While the step waits for its turn, the controller calls UpdateShouldStart each frame and starts it
/// with OnStartMod once _pShouldStart holds; the step then runs its own states in Update until _pModFinished, when
/// the controller calls OnFinishMod and saves its progress. Each step keeps its state in the player prefs, so a
/// restart resumes it (LoadProgress decides where).
/// </summary>
public abstract class FtueModBase : MonoBehaviour
{
	/// <summary>
	/// The stage this step is, set in the scene.
	/// </summary>
	[SerializeField] private ControllerFtue.eFtueStage _stage = ControllerFtue.eFtueStage.NONE;

	/// <summary>
	/// Between OnStartMod and OnFinishMod; the step's Update does nothing otherwise.
	/// </summary>
	protected bool _active;

	public ControllerFtue.eFtueStage _pStage
	{
		get { return _stage; }
	}

	public abstract bool _pModFinished { get; }

	/// <summary>
	/// A step with no conditions of its own starts as soon as its turn comes.
	/// </summary>
	public virtual bool _pShouldStart
	{
		get { return !_pModFinished; }
	}

	/// <summary>
	/// Called each frame while the step waits for its turn, to track its start conditions.
	/// </summary>
	public virtual void UpdateShouldStart()
	{
	}

	public virtual void OnStartMod()
	{
		_active = true;
	}

	public virtual void OnFinishMod()
	{
		_active = false;
	}

	/// <summary>
	/// Marks the step done without playing it.
	/// </summary>
	public abstract void ForceComplete();

	public abstract void SaveProgress(bool savePrefs = false);

	protected abstract void LoadProgress();

	protected abstract void DeleteProgress();

	public virtual void Update()
	{
	}

	/// <summary>
	/// ControllerFtue reads the saved progress of every step once, before any starts.
	/// </summary>
	public void LoadSavedProgress()
	{
		LoadProgress();
	}

	public void DeleteSavedProgress()
	{
		DeleteProgress();
	}

	/// <summary>
	/// The UI element a hook names in the current screens (null when it is not there).
	/// </summary>
	protected RectTransform LookUpHook(ControllerFtue.eScreenHook hook, bool warnIfMissing = true)
	{
		return ControllerFtue._pInstance != null ? ControllerFtue._pInstance.LookUpHook(hook, warnIfMissing) : null;
	}
}
