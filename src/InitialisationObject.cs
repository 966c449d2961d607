using UnityEngine;

/// <summary>
/// Base of the scene objects that initialise through the proxy by overriding startInitialising and
/// setting _currentState; the proxy polls the state until FINISHED.
/// </summary>
public class InitialisationObject : MonoBehaviour
{
	protected InitialisationState _currentState = InitialisationState.NONE;

	public InitialisationState _pInitialisationState => _currentState;

	protected virtual void Awake()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void startInitialising()
	{
		_currentState = InitialisationState.FINISHED;
	}
}
