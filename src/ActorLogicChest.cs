using System;
using UnityEngine;

/// <summary>
/// The floating chest: it flies in (MoveChestSpawn), hovers until tapped or until its time runs
/// out, and flies off when it is left alone or once it has been opened.
/// </summary>
[RequireComponent(typeof(MoveChestSpawn))]
public class ActorLogicChest : ActorLogicBase
{
	private const string DEBUG_LOG_PREFIX = "ActorLogicChest - ";

	private const float SPEED_LEAVE = 4.0f;
	private const float HEIGHT_LEAVE = 6.0f;

	public enum eState
	{
		ARRIVING,
		HOVERING,
		OPENED,
		LEAVING,
	}

	/// <summary>
	/// The player tapped a hovering chest (or a reminder did it for them).
	/// </summary>
	public static Action _OnChestTapped;

	private eState _state;
	private float _timeToLeave;
	private MoveChestSpawn _moveSpawn;
	private ActorVisualChest _visual;

	public eState _pState
	{
		get { return _state; }
	}

	/// <summary>
	/// The point pointers and the tutorial's finger follow.
	/// </summary>
	public Transform _pTargetTrans
	{
		get { return transform; }
	}

	public bool _pIsTappable
	{
		get { return _pIsInUse && _state == eState.HOVERING; }
	}

	protected override void Awake()
	{
		base.Awake();

		_moveSpawn = GetComponent<MoveChestSpawn>();
		_visual = GetComponent<ActorVisualChest>();
	}

	/// <summary>
	/// Flies the chest in to its hover point. It stays for lifetime seconds once there; a lifetime
	/// of zero or less keeps it until it is tapped.
	/// </summary>
	public void Arrive(Vector3 hoverPoint, float lifetime)
	{
		_state = eState.ARRIVING;
		_timeToLeave = lifetime;

		if (_visual != null)
		{
			_visual._pIsHovering = false;
		}

		_moveSpawn.Begin(hoverPoint, OnArrived);
	}

	/// <summary>
	/// Flies off and leaves play.
	/// </summary>
	public void Leave()
	{
		if (_pIsInUse == false || _state == eState.LEAVING)
		{
			return;
		}

		_moveSpawn.Stop();
		_state = eState.LEAVING;

		if (_visual != null)
		{
			_visual._pIsHovering = false;
		}
	}

	/// <summary>
	/// A tap on a hovering chest opens it; taps at other times are ignored.
	/// </summary>
	public void OnTapped()
	{
		if (_pIsTappable == false)
		{
			return;
		}

		_state = eState.OPENED;

		Debug.Log(DEBUG_LOG_PREFIX + "tapped");

		if (_OnChestTapped != null)
		{
			_OnChestTapped();
		}

		TreasureChestController.OnChestTapped(this);
	}

	private void OnMouseDown()
	{
		if (ScreenHelper._pHudOnTop == false)
		{
			return;
		}

		OnTapped();
	}

	private void OnArrived()
	{
		_state = eState.HOVERING;

		if (_visual != null)
		{
			_visual._pIsHovering = true;
		}
	}

	protected override void Update()
	{
		base.Update();

		switch (_state)
		{
			case eState.HOVERING:
			{
				if (_timeToLeave > 0.0f)
				{
					_timeToLeave -= Time.deltaTime;
					if (_timeToLeave <= 0.0f)
					{
						Leave();
					}
				}
				break;
			}

			case eState.LEAVING:
			{
				_pPosition += Vector3.up * (SPEED_LEAVE * Time.deltaTime);
				if (_pPosition.y >= HEIGHT_LEAVE)
				{
					TreasureChestController.OnChestLeft(this);
					ReturnActor();
				}
				break;
			}
		}
	}
}
