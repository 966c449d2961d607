using UnityEngine;

/// <summary>
/// The floating chest's look: it bobs gently while it hovers. Its collider is what a tap on the
/// ground hits first, so the hero does not walk there.
/// </summary>
public class ActorVisualChest : MonoBehaviour
{
	private const float BOB_HEIGHT = 0.15f;
	private const float BOB_SPEED = 2.0f;
	private const float SPIN_DEG_PER_SEC = 30.0f;

	[SerializeField]
	private Transform _model = null;

	private float _timer;
	private bool _isHovering;

	/// <summary>
	/// While hovering the model bobs and turns; otherwise it rests at the chest's centre.
	/// </summary>
	public bool _pIsHovering
	{
		get { return _isHovering; }
		set
		{
			_isHovering = value;
			if (value == false && _model != null)
			{
				_model.localPosition = Vector3.zero;
			}
		}
	}

	private void OnEnable()
	{
		_timer = 0.0f;
		_isHovering = false;
	}

	private void Update()
	{
		if (_isHovering == false || _model == null)
		{
			return;
		}

		_timer += Time.deltaTime;
		_model.localPosition = new Vector3(0.0f, Mathf.Sin(_timer * BOB_SPEED) * BOB_HEIGHT, 0.0f);
		_model.Rotate(0.0f, SPIN_DEG_PER_SEC * Time.deltaTime, 0.0f);
	}
}
