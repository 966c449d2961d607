/*
 * Exposes the most recently registered screen of a given type through a static property.
 */
using UnityEngine;

public abstract class ScreenBaseProject<ScreenSingletonT> : ScreenBaseProject where ScreenSingletonT : ScreenBaseProject
{
	#region Properties

	public static ScreenSingletonT	_pInstance					{ get; private set; }

	#endregion // Properties

	#region System

	protected override void			OnRegisterScreen			() 
	{ 
		base.OnRegisterScreen ();

		// The as-cast leaves the property null if this screen is not a ScreenSingletonT.
		_pInstance = this as ScreenSingletonT;
	}

	#endregion // System
}
