using UnityEngine;

/// <summary>
/// The marker OmNom walks to, placed where the player tapped. It drops in from above unless it was placed
/// next to OmNom (OmNomController clears _pDropFlag right after making it), and shrinks away when removed.
/// </summary>
public class Flag : MonoBehaviour
{
	[SerializeField] private float _dropHeight = 3f;
	[SerializeField] private float _dropTime = 0.25f;
	[SerializeField] private float _removeTime = 0.2f;

	/// <summary>Whether the flag drops in; read at Start, so it can be set right after the flag is made.</summary>
	public bool _pDropFlag { get; set; } = true;

	private Vector3 _groundPosition;
	private Vector3 _startScale;
	private float _dropTimer;
	private float _removeTimer = -1f;

	private void Start()
	{
		_groundPosition = transform.position;
		_startScale = transform.localScale;

		if (_pDropFlag && _dropTime > 0f)
		{
			_dropTimer = _dropTime;
			transform.position = _groundPosition + Vector3.up * _dropHeight;
		}
	}

	private void Update()
	{
		if (_removeTimer >= 0f)
		{
			_removeTimer -= Time.deltaTime;
			float scale = _removeTime > 0f ? Mathf.Clamp01(_removeTimer / _removeTime) : 0f;
			transform.localScale = _startScale * scale;
			if (_removeTimer <= 0f)
			{
				Destroy(gameObject);
			}
			return;
		}

		if (_dropTimer > 0f)
		{
			_dropTimer = Mathf.Max(0f, _dropTimer - Time.deltaTime);
			// Falls faster as it goes, landing on the tapped point.
			float t = 1f - (_dropTimer / _dropTime);
			transform.position = _groundPosition + Vector3.up * (_dropHeight * (1f - t * t));
		}
	}

	/// <summary>Shrinks the flag away and destroys it; a second call changes nothing.</summary>
	public void RemoveFlagFromScene()
	{
		if (_removeTimer >= 0f)
		{
			return;
		}

		if (_dropTimer > 0f)
		{
			_dropTimer = 0f;
			transform.position = _groundPosition;
		}

		if (_removeTime <= 0f)
		{
			_removeTimer = 0f;
			Destroy(gameObject);
			return;
		}
		_removeTimer = _removeTime;
	}
}
