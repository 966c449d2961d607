using UnityEngine;

/// <summary>
/// A shine that sweeps across a button from one side to the other, then waits before the next sweep. Reset starts
/// over from a fresh wait, with the shine back at its starting side.
/// </summary>
public class ShineController : MonoBehaviour
{
	[SerializeField]
	private RectTransform _shine = null;
	/// <summary>Local x of the shine before and after a sweep.</summary>
	[SerializeField]
	private float _startX = -200.0f;
	[SerializeField]
	private float _endX = 200.0f;
	[SerializeField]
	private float _sweepTime = 0.5f;
	[SerializeField]
	private float _waitTime = 2.0f;

	private float _timer;

	private void OnEnable()
	{
		Reset();
	}

	private void Update()
	{
		_timer += Time.deltaTime;
		if (_timer >= _waitTime + _sweepTime)
		{
			_timer -= _waitTime + _sweepTime;
		}

		float sweep = _sweepTime > 0.0f ? Mathf.Clamp01((_timer - _waitTime) / _sweepTime) : 1.0f;
		SetShineX(Mathf.Lerp(_startX, _endX, sweep));
	}

	public void Reset()
	{
		_timer = 0.0f;
		SetShineX(_startX);
	}

	private void SetShineX(float x)
	{
		if (_shine != null)
		{
			_shine.anchoredPosition = new Vector2(x, _shine.anchoredPosition.y);
		}
	}
}
