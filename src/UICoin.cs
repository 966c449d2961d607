/*
 * Moves a coin image from its starting anchored position to the top-left corner of its parent's
 * rect over half a second, growing it as it goes. It then destroys itself and asks ScreenInRoom to
 * flash the coin display.
 */
using UnityEngine;

public class UICoin : MonoBehaviour
{
	private float _counter;

	private Vector2 _startPosition;
	private Vector2 _endPosition;

	private RectTransform _rectTransform;
	private RectTransform _rectTransformParent;

	private float _scale;

	void Start()
	{
		_rectTransform =			GetComponent<RectTransform>();

		_rectTransformParent =		transform.parent.GetComponent<RectTransform>();

		Initialise();
	}

	void Update()
	{
		// Counts from 1 down to 0 at 2 per second. At 1 the coin is at its start with scale 0.2;
		// at 0 it is at the corner with scale 1.
		_counter -= Time.deltaTime * 2.0f;

		if(_counter <= 0.0f)
		{
			// Destroy takes effect at the end of the frame, so the position and scale below still
			// run this frame.
			Destroy(gameObject);

			if(ScreenInRoom._pInstance != null)
			{
				ScreenInRoom._pInstance.FlashCoin();
			}
		}

		if(_rectTransform != null)
		{
			_rectTransform.anchoredPosition = Vector2.Lerp(_endPosition, _startPosition, _counter);
			_scale = MathProject.Lerp(1.0f,0.2f,_counter);
		}

		transform.localScale = new Vector3(_scale,_scale,_scale);
	}

	public void Initialise()
	{
		if(_rectTransform != null)
		{
			_startPosition = _rectTransform.anchoredPosition;
		}
		else
		{
			_startPosition = Vector2.zero;
		}

		if(_rectTransformParent != null)
		{
			Vector2 v;
			// xMin and yMax of the parent's rect give its top-left corner in the parent's local
			// space.
			v.x =	transform.parent.GetComponent<RectTransform>().rect.xMin;
			v.y =	transform.parent.GetComponent<RectTransform>().rect.yMax;

			_endPosition = v;
		}
		else
		{
			_endPosition = Vector2.zero;
		}

		_scale = 0.3f;

		transform.localScale = new Vector3(_scale,_scale,_scale);

		_counter = 1.0f;
	}
}
