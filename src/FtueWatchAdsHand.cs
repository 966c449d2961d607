using UnityEngine;

/// <summary>
/// The hand of the darkening layer that points at a reward popup's free video button while its tutorial shows; it
/// follows the button while active and hides when made inactive.
/// </summary>
public class FtueWatchAdsHand : MonoBehaviour
{
	public enum eState
	{
		IN_ACTIVE,
		ACTIVE,
	}

	[SerializeField] private GameObject _hand;

	private eState _state = eState.IN_ACTIVE;
	private RectTransform _target;

	public eState _pState
	{
		get { return _state; }
	}

	public void SetState(eState state, RectTransform target = null)
	{
		_state = state;
		_target = state == eState.ACTIVE ? target : null;
		if (_hand != null)
		{
			_hand.SetActive(state == eState.ACTIVE);
		}
		LateUpdate();
	}

	private void LateUpdate()
	{
		if (_target != null)
		{
			transform.position = _target.position;
		}
	}
}
