using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tutorial finger that points at several choices in turn (the three gifts of Nature's Gift): it rests on each
/// point, then glides to the next, starting over after the last when looping. Its transform is what the tutorial
/// layer's highlight follows meanwhile.
/// </summary>
public class FtueMultiPointFinger : MonoBehaviour
{
	private const string LOG_TAG = "[FtueMultiPointFinger] ";
	private const float TIME_AT_POINT = 0.8f;
	private const float TIME_TO_NEXT_POINT = 0.5f;

	private static FtueMultiPointFinger _instance;

	[SerializeField] private GameObject _finger;

	private readonly List<RectTransform> _points = new List<RectTransform>();
	private bool _loop;
	private int _pointIndex;
	private float _timer;

	public static RectTransform _pFollowTransform
	{
		get { return _instance != null ? (RectTransform)_instance.transform : null; }
	}

	/// <summary>
	/// Missing points (null) are left out.
	/// </summary>
	public static void ShowHint(List<RectTransform> points, bool loop)
	{
		if (_instance == null)
		{
			Debug.LogWarning(LOG_TAG + "ShowHint: no finger in the scene");
			return;
		}
		_instance._points.Clear();
		_instance._points.AddRange(points.FindAll(p => p != null));
		_instance._loop = loop;
		_instance._pointIndex = 0;
		_instance._timer = 0f;
		_instance.SetShown(_instance._points.Count > 0);
		_instance.Update();
	}

	public static void HideHint()
	{
		if (_instance != null)
		{
			_instance._points.Clear();
			_instance.SetShown(false);
		}
	}

	private void Awake()
	{
		_instance = this;
		SetShown(false);
	}

	private void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	private void Update()
	{
		if (_points.Count == 0)
		{
			return;
		}

		_timer += Time.deltaTime;
		if (_timer >= TIME_AT_POINT + TIME_TO_NEXT_POINT && (_loop || _pointIndex < _points.Count - 1))
		{
			_timer -= TIME_AT_POINT + TIME_TO_NEXT_POINT;
			_pointIndex = (_pointIndex + 1) % _points.Count;
		}

		// Rest on the point, then glide (eased) towards the next one.
		Vector3 from = _points[_pointIndex].position;
		int next = (_pointIndex + 1) % _points.Count;
		bool moving = _timer > TIME_AT_POINT && (_loop || next > _pointIndex);
		float t = moving ? Mathf.Clamp01((_timer - TIME_AT_POINT) / TIME_TO_NEXT_POINT) : 0f;
		transform.position = Vector3.Lerp(from, _points[next].position, t * t * (3f - 2f * t));
	}

	private void SetShown(bool shown)
	{
		if (_finger != null)
		{
			_finger.SetActive(shown);
		}
	}
}
