/*
 * Drifts the object's local position between random points within _swayAmount of where it started,
 * easing each leg and picking a new point when a leg completes.
 */
using UnityEngine;

public class CameraSway : MonoBehaviour
{
	// -------------------------------------------------------------------------
	private const string DEBUG_LOG_PREFIX = "[CameraSway] ";

	[SerializeField] private float _swayAmount;
	[SerializeField] private float _speed;
	[SerializeField] private float _easeAmount;

	private Transform _camTransform;
	private Vector3 _originalPos;
	private Vector3 _targetPosition;
	private bool _hasSetRandomPosition;
    float _percentageBetweenPositions;

	// -------------------------------------------------------------------------
	private void Awake()
	{
		_camTransform = GetComponent( typeof( Transform ) ) as Transform;

		_originalPos = _camTransform.localPosition;
		_targetPosition = _originalPos;
	}
	
	// -------------------------------------------------------------------------
	private void Update()
	{		
		if( !_hasSetRandomPosition )
		{
			_targetPosition = _originalPos + Random.insideUnitSphere * _swayAmount;
			_hasSetRandomPosition = true;
		}

        if( _hasSetRandomPosition )
		{
			float distance = Vector3.Distance( _camTransform.localPosition, _targetPosition );
            // Progress grows by _speed divided by the remaining distance, and the Lerp starts from
            // the current position each frame, so the step size adapts as the gap closes.
            _percentageBetweenPositions += Time.deltaTime * _speed / distance;
            _percentageBetweenPositions = MathProject.Clamp01( _percentageBetweenPositions );

            float easedX = Ease( _percentageBetweenPositions );
			
			Vector3 currentPosition = Vector3.Lerp( _camTransform.localPosition, _targetPosition, easedX );
			_camTransform.localPosition = currentPosition;

			if( _percentageBetweenPositions >= 1.0f )
			{
				_percentageBetweenPositions = 0.0f;
				_hasSetRandomPosition = false;
			}
		}
	}

	// -------------------------------------------------------------------------
	private float Ease( float x )
	{
		// An S-shaped curve that gives 0.5 at x = 0.5; with _easeAmount 1 the exponent is 2, and x
		// = 0.25 gives 0.0625 / (0.0625 + 0.5625) = 0.1.
		float a = _easeAmount + 1;
		return Mathf.Pow( x, a ) / ( Mathf.Pow( x, a ) + Mathf.Pow( 1 - x, a ) );
	}
}
