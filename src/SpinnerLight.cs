/*
 * Lights one image at a time in order, advancing every 0.25 s while enabled; all start off in
 * Awake.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SpinnerLight : MonoBehaviour
{
	[SerializeField]
	private Image[]			_lights;

	private void Awake()
	{
		for( int i = 0; i < _lights.Length; i++ )
		{
			_lights[i].enabled = false;
		}
	}

	private void OnEnable()
	{
		// Started by name so StopCoroutine with the same name can end it.
		StartCoroutine( "Lights" );
	}

	private void OnDisable()
	{
		StopCoroutine( "Lights" );
	}

	private IEnumerator Lights()
	{
		while( true )
		{
			for( int i = 0; i < _lights.Length; i++ )
			{
				if( i == 0 )
				{
					// Lighting the first image turns off the last, wrapping the cycle.
					_lights[_lights.Length - 1].enabled = false;
					_lights[i].enabled = true;
					yield return new WaitForSeconds( 0.25f );
				}
				else
				{
					_lights[i - 1].enabled = false;
					_lights[i].enabled = true;
					yield return new WaitForSeconds( 0.25f );
				}
			}
		}
	}
}
