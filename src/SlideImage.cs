using UnityEngine;

/// <summary>
/// An image that slides between a hidden and a shown position (local offsets of its rect), easing over a short
/// time: SlideImageIn brings it into view, SlideImageOut takes it away again.
/// </summary>
public class SlideImage : MonoBehaviour
{
	[SerializeField]
	private RectTransform _image = null;
	[SerializeField]
	private Vector2 _hiddenPosition = new Vector2(0.0f, 150.0f);
	[SerializeField]
	private Vector2 _shownPosition = Vector2.zero;
	[SerializeField]
	private float _slideTime = 0.25f;

	// 0 hidden, 1 shown.
	private float _progress;
	private bool _slidingIn;

	private RectTransform _pImage
	{
		get { return _image != null ? _image : transform as RectTransform; }
	}

	private void Awake()
	{
		Apply();
	}

	private void Update()
	{
		float target = _slidingIn ? 1.0f : 0.0f;
		if (_progress == target)
		{
			return;
		}

		_progress = _slideTime > 0.0f ? Mathf.MoveTowards(_progress, target, Time.deltaTime / _slideTime) : target;
		Apply();
	}

	public void SlideImageIn()
	{
		_slidingIn = true;
	}

	public void SlideImageOut()
	{
		_slidingIn = false;
	}

	private void Apply()
	{
		if (_pImage != null)
		{
			// Eases in and out: slow at both ends of the slide.
			float eased = _progress * _progress * (3.0f - 2.0f * _progress);
			_pImage.anchoredPosition = Vector2.Lerp(_hiddenPosition, _shownPosition, eased);
		}
	}
}
