using UnityEngine;


/// <summary>
/// The portal in which bosses arrive via.
/// </summary>
public class BossPortal : MonoBehaviour
{
	private const string DEBUG_LOG_PREFIX = "BossPortal - ";


	private const string NAME_ANIM_ARRIVE = "PortalBossIn";
	private const string NAME_ANIM_LEAVE = "PortalBossOut";


	public Transform _spawnPos;
	public Vector3 _pSpawnPos
	{
		get	{ return _spawnPos == null ? Vector3.zero : _spawnPos.position;	}
	}

	private Animation _anims;
	private bool _leaving;
	public bool _pBossLeaving
	{
		get	{return _leaving;}
	}

	public System.Action _OnSpawnStart;
	public System.Action _OnDeSpawnStart;
	public System.Action _OnDeSpawnEnd;


	private bool _pValid
	{
		get	{ return _anims != null; }
	}


	protected virtual void Awake()
	{
		_anims = GetComponent<Animation>();
	}

	/// <summary>
	/// Enabling the portal starts the arrival animation and boss audio. _leaving is reset so a
	/// reused portal reads as arriving.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (!_pValid) return;
		_anims.Play(NAME_ANIM_ARRIVE);

		if (SoundFacade._pExists)
        {
			// The sound is played only when the sound system exists, so the portal also works in
			// scenes without audio.
			SoundFacade._pInstance.PlayOneShotSFX("GameBossArrive", 1.5f, spawnBehaviourName:"SoundSpawnBehaviourBase");
			SoundFacade._pInstance.PlayMusic("BOSS", 1f);
		}


		_leaving = false;
	}

	protected virtual void Update()
	{
		if (!_pValid) return;
	}

	protected virtual void OnDestroy()
	{
		// Handlers are cleared on destroy so subscribers are not held by a destroyed portal.
		_OnSpawnStart = null;
		_OnDeSpawnStart = null;
		_OnDeSpawnEnd = null;
	}


	/// <summary>
	/// Should be called by BossController when boss has been available for tap timeout.
	/// </summary>
	public void StartDeSpawnProcedure()
	{
		if (!_pValid) return;
		_anims.Play(NAME_ANIM_LEAVE);

		// Leaving restores the theme music that the arrival replaced with the boss track.
		ControllerEnviroMill.PlayMusicForCurrentTheme();

		_leaving = true;
	}


	/// <summary>
	/// Should be called by the In animation of this portal, at the time the monster spawn animation should start.
	/// Called by Unity for instance.
	/// </summary>
	public void OnStartSpawn()
	{
		if (_OnSpawnStart != null) _OnSpawnStart();
	}

	/// <summary>
	/// Should be called by the Out animation of this portal, at the time the monster de-spawn animation should start.
	/// Called by Unity for instance.
	/// </summary>
	public void OnStartDeSpawn()
	{
		if (_OnDeSpawnStart != null) _OnDeSpawnStart();
	}

	/// <summary>
	/// Should be called by the Out animation of this portal, at the time the monster has verifiably exited.
	/// Called by Unity for instance.
	/// </summary>
	public void OnDispose()
	{
		if (_OnDeSpawnEnd != null) _OnDeSpawnEnd();
		// The portal destroys itself after notifying listeners, so _OnDeSpawnEnd handlers must not
		// expect it to stay alive.
		GameObject.Destroy(gameObject);
	}
}
