using UnityEngine;

/// <summary>
/// Class for the Nommie's graphics and visual components.
/// </summary>
public class ActorVisualNommie : ActorVisualCharacter
{
	private const string DEBUG_LOG_PREFIX = "ActorVisualNommie - ";

	protected ActorDataNommie _actorDataNommie;

	protected override void Awake()
	{
		base.Awake();

		_actorDataNommie = GetComponent<ActorDataNommie>();
	}

	protected override void Update()
	{
		base.Update();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
}
