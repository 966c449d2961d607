/*
 * Animates one reward icon in UI local space and removes it when its normalised timer reaches 1.
 * Initialise sets the path, the type and the start position, and selects mode 0. The other
 * Initialise methods then override only the motion fields, so they rely on Initialise having run
 * first. Each Update advances _time by deltaTime times _timeScale and moves and scales the
 * transform according to _mode. When the timer completes, the icon goes back to the pool for its
 * type or is destroyed, and a coin notifies the room screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Altanor;

public class AchievementReward : MonoBehaviour
{
	private float								_time;
	private float								_timeScale;
	private ScreenInRoom.eUIRewardType			_type;
	private Vector2								_srcPos;
	private Vector2								_dstPos;
	private Vector2								_velocity;
	private float								_xShift;
	private float								_rot;
	private float								_vel;
	private int									_mode;
	private float								_srcScale;
	private float								_dstScale;

	private void Start()
	{

	}

	private void Update()
	{
		if (_mode == 0)
		{
			// Mode 0 lasts 1/_timeScale seconds; with _timeScale between 1.8 and 2.3, that is
			// about 0.43 to 0.56 s.
			_time = MathProject.Min(_time + Time.deltaTime * _timeScale, 1.0f);
			float t = MathProject.Clamp01(_time);
			// The sideways offset is zero at both ends and peaks at t = 0.5, so the icon arcs by
			// up to _xShift units.
			float _sin = Mathf.Sin(t * Mathf.PI) * _xShift;
			Vector2 pos = Vector2.Lerp(_srcPos, _dstPos, t);
			pos.x += _sin;
			transform.localPosition = pos;
			float scale = MathProject.Lerp(_srcScale, _dstScale, t);
			transform.localScale = new Vector3(scale, scale, scale);

		}
		else if (_mode == 1)
		{
			// Velocity decays by 0.9 per frame, so the total drift is ten times the start
			// velocity: up to 480 units for a 48-unit kick.
			_srcPos += _velocity;
			_velocity *= 0.9f;
			// _time starts negative in InitialiseExplode, so t stays 0 and the icon only drifts
			// until _time passes 0; starting from -1.0 at scale 2.0, that pause is 0.5 s.
			_time = MathProject.Min(_time + Time.deltaTime * _timeScale, 1.0f);
			float t = MathProject.Clamp01(_time);
			Vector2 pos = Vector2.Lerp(_srcPos, _dstPos, t);
			transform.localPosition = pos;
			float scale = MathProject.Lerp(_srcScale, _dstScale, t);
			transform.localScale = new Vector3(scale, scale, scale);
		}
		else if (_mode == 2)
		{
			_srcPos += _velocity;
			// Velocity.y grows each frame and nothing pulls toward _dstPos, so the icon flies
			// free.
			_velocity.y += 30 * Time.deltaTime;
			_time = MathProject.Min(_time + Time.deltaTime * _timeScale, 1.0f);
			float t = MathProject.Clamp01(_time);
			transform.localPosition = _srcPos;
			float scale = MathProject.Lerp(_srcScale, _dstScale, t);
			transform.localScale = new Vector3(scale, scale, scale);
		}

		if (_mode == 3)
		{
			Vector3 localPosition = transform.localPosition;
			localPosition.y += _vel * Time.deltaTime;
			transform.localPosition = localPosition;
			transform.Rotate(0.0f, 0.0f, _rot * Time.deltaTime);
			// Here _time only measures lifetime; at scale 0.5 the icon falls for 2 s.
			_time = MathProject.Min(_time + Time.deltaTime * _timeScale, 1.0f);
		}

		if (_time >= 1.0f)
		{
			if (_type == ScreenInRoom.eUIRewardType.GEMS)
			{
				ObjectPoolProject.ReturnObjectToPool(ePooledObjects.UI_GEM, gameObject);
			}
			else if (_type == ScreenInRoom.eUIRewardType.COINS)
			{
				ObjectPoolProject.ReturnObjectToPool(ePooledObjects.UI_COIN, gameObject);
			}
			else if (_type == ScreenInRoom.eUIRewardType.DUSTS)
			{
				ObjectPoolProject.ReturnObjectToPool(ePooledObjects.UI_DUST, gameObject);
			}
			else
			{
				Destroy(gameObject);
			}

			if (ScreenInRoom._pInstance != null && _type == ScreenInRoom.eUIRewardType.COINS)
			{
				ScreenInRoom._pInstance.OnCoinCollected();
			}
		}
	}

	public void								Initialise(Vector2 srcPos, Vector2 dstPos, ScreenInRoom.eUIRewardType type)
	{
		_time = 0.0f;
		_timeScale = 1.8f + Random.Range(0.0f, 0.5f);
		_mode = 0;
		_xShift = Random.Range(-200.0f, 200.0f);
		_type = type;
		_srcPos = srcPos;
		_dstPos = dstPos;
		_velocity = Vector2.zero;
		transform.localPosition = srcPos;
		_srcScale = 1.0f;
		_dstScale = 0.5f;
	}

	public void								InitialiseExplode()
	{
		_time = Random.Range(-1.6f, -0.6f);
		_timeScale = Random.Range(1.8f, 2.4f);
		_velocity = Random.insideUnitCircle * 48;
		_mode = 1;
		_srcScale = 1.0f;
		_dstScale = 0.5f;
	}

	public void								InitialiseExplodeGift()
	{
		_time = 0.0f;
		_timeScale = 0.5f;
		_velocity = Random.insideUnitCircle * 16;
		_mode = 2;
		_srcScale = 2.0f;
		_dstScale = 3.0f;
	}

	public void								InitialiseTimedGift()
	{
		_timeScale = 2.0f;
		_srcScale = 4.0f;
		_dstScale = 1.0f;
		_xShift = 0;
	}

	public void								InitialiseFallGift()
	{
		_mode = 3;
		_time = 0.0f;
		_timeScale = 0.5f;
		_srcScale = 1.0f;
		_dstScale = 1.0f;
		_rot = Random.Range(200f, 360f);
		if (Random.value < 0.5f)
		{
			_rot = -_rot;
		}
		_rot = 0;
		_vel = -Random.Range(1000f, 1500f);
	}
}
