using System;
using UnityEngine;

/// <summary>
/// The floating chest's arrival: it flies in on an arc from where it was made to its hover point,
/// then announces that a chest has arrived.
/// </summary>
public class MoveChestSpawn : MonoBehaviour
{
	private const float TIME_ARRIVE = 1.5f;
	private const float ARC_HEIGHT = 1.5f;

	/// <summary>
	/// A chest has arrived at its hover point and can be tapped.
	/// </summary>
	public static Action _OnChestSpawned;

	private Vector3 _from;
	private Vector3 _to;
	private float _timer;
	private bool _isMoving;
	private Action _onArrived;

	/// <summary>
	/// Flies the chest from where it is to the point; onArrived runs on arrival, before the
	/// announcement.
	/// </summary>
	public void Begin(Vector3 to, Action onArrived)
	{
		_from = transform.position;
		_to = to;
		_timer = 0.0f;
		_isMoving = true;
		_onArrived = onArrived;
	}

	public void Stop()
	{
		_isMoving = false;
		_onArrived = null;
	}

	private void OnDisable()
	{
		Stop();
	}

	private void Update()
	{
		if (_isMoving == false)
		{
			return;
		}

		_timer += Time.deltaTime;
		float t = Mathf.Clamp01(_timer / TIME_ARRIVE);

		Vector3 pos = Vector3.Lerp(_from, _to, t);
		pos.y += Mathf.Sin(t * Mathf.PI) * ARC_HEIGHT;
		transform.position = pos;

		if (t < 1.0f)
		{
			return;
		}

		_isMoving = false;

		Action onArrived = _onArrived;
		_onArrived = null;
		if (onArrived != null)
		{
			onArrived();
		}

		if (_OnChestSpawned != null)
		{
			_OnChestSpawned();
		}
	}
}
