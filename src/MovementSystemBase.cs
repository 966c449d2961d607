using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a character's moves (spawning, eating, idling, showing off...), one at a time, each for
/// its length in game time. A move may hold the character's movement and/or orientation while it
/// plays, so the logic neither walks nor turns it. Moves are known by their numeric ids.
/// </summary>
public class MovementSystemBase : MonoBehaviour
{
	/// <summary>
	/// Length of a move this system has no length for.
	/// </summary>
	protected const float TIME_MOVE_DEFAULT = 1.0f;

	// The moves the game plays, by the roles their callers give them.
	public const uint MOVE_ID_ENEMY_SPAWN		= 694420895u;	// a fruit appearing (ActorVisualEnemy)
	public const uint MOVE_ID_ENEMY_SPAWN_SPELL	= 1400571921u;	// a fruit made by a spell appearing
	public const uint MOVE_ID_BOSS_SPAWN		= 595395885u;	// a boss arriving
	public const uint MOVE_ID_OMNOM_EAT			= 496043160u;	// the hero eating the fruit it reached
	public const uint MOVE_ID_OMNOM_MISC		= 687998341u;	// the hero's idle animations
	public const uint MOVE_ID_OMNOM_POKED		= 1129187123u;	// the hero reacting to a tap
	public const uint MOVE_ID_NOMBALL_WITNESS	= 1135609674u;	// a nomball standing to watch an evolution
	public const uint MOVE_ID_NOMBALL_PARADE	= 1376126948u;	// a nomball showing off after evolving
	public const uint MOVE_ID_ATTACK			= 1u;			// a creature's bite at a fruit

	private static readonly Dictionary<uint, float> MOVE_LENGTHS = new Dictionary<uint, float>()
	{
		{ MOVE_ID_ENEMY_SPAWN, 0.5f },
		{ MOVE_ID_ENEMY_SPAWN_SPELL, 0.5f },
		{ MOVE_ID_BOSS_SPAWN, 2.0f },
		{ MOVE_ID_OMNOM_EAT, 1.0f },
		{ MOVE_ID_OMNOM_MISC, 2.5f },
		{ MOVE_ID_OMNOM_POKED, 1.5f },
		{ MOVE_ID_NOMBALL_WITNESS, 1.0f },
		{ MOVE_ID_NOMBALL_PARADE, 2.0f },
		{ MOVE_ID_ATTACK, 0.5f },
	};

	[SerializeField]
	private Animator _animatorOwner;

	private bool _isPlaying;
	private uint _moveCurrent;
	private float _timeMoveStart;
	private float _lengthMove;
	private bool _controlsMovement;
	private bool _controlsOrientation;
	private object[] _moveParams;

	/// <summary>
	/// The animator the moves drive (a character may swap between several).
	/// </summary>
	public Animator _pAnimatorOwner
	{
		get { return _animatorOwner; }
		set { _animatorOwner = value; }
	}

	public bool _pHasAnimatorValid
	{
		get { return _animatorOwner != null && _animatorOwner.isActiveAndEnabled; }
	}

	public bool _pMoveControllingMovement
	{
		get { return _isPlaying && _controlsMovement; }
	}

	public bool _pMoveControllingOrientation
	{
		get { return _isPlaying && _controlsOrientation; }
	}

	/// <summary>
	/// How far through the current move, 0 to 1.
	/// </summary>
	public float _pMoveNormalisedTime
	{
		get
		{
			if (_isPlaying == false)
			{
				return 0.0f;
			}
			return _lengthMove <= 0.0f ? 1.0f : Mathf.Clamp01((Time.time - _timeMoveStart) / _lengthMove);
		}
	}

	/// <summary>
	/// Plays the move, ending any move still playing. While it plays it holds the character's
	/// movement and/or orientation as asked; the parameters go to the move.
	/// </summary>
	public void PlayMove(uint idMove, bool controlMovement, bool controlOrientation, params object[] moveParams)
	{
		if (_isPlaying)
		{
			EndMove(true);
		}

		_isPlaying = true;
		_moveCurrent = idMove;
		_timeMoveStart = Time.time;
		_controlsMovement = controlMovement;
		_controlsOrientation = controlOrientation;
		_moveParams = moveParams;
		_lengthMove = GetMoveLength(idMove, moveParams);

		OnMoveStarted(idMove, moveParams);
	}

	public bool IsPlayingMove(uint idMove)
	{
		return _isPlaying && _moveCurrent == idMove;
	}

	/// <summary>
	/// Ends the current move early.
	/// </summary>
	public void StopMove()
	{
		if (_isPlaying)
		{
			EndMove(true);
		}
	}

	protected virtual void OnDisable()
	{
		StopMove();
	}

	protected virtual void Update()
	{
		if (_isPlaying == false)
		{
			return;
		}

		float t = _pMoveNormalisedTime;
		uint move = _moveCurrent;

		OnMoveUpdate(move, t);

		// The update may have started another move.
		if (_isPlaying && _moveCurrent == move && t >= 1.0f)
		{
			EndMove(false);
		}
	}

	private void EndMove(bool interrupted)
	{
		uint move = _moveCurrent;
		object[] moveParams = _moveParams;

		_isPlaying = false;
		_moveParams = null;

		OnMoveFinished(move, moveParams, interrupted);
	}

	protected virtual float GetMoveLength(uint idMove, object[] moveParams)
	{
		float length;
		return MOVE_LENGTHS.TryGetValue(idMove, out length) ? length : TIME_MOVE_DEFAULT;
	}

	protected virtual void OnMoveStarted(uint idMove, object[] moveParams)
	{
	}

	protected virtual void OnMoveUpdate(uint idMove, float normalisedTime)
	{
	}

	protected virtual void OnMoveFinished(uint idMove, object[] moveParams, bool interrupted)
	{
	}
}
