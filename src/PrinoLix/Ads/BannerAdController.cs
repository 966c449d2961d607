/*
 * Adds banner hiding to the ad state machine. A hide during SHOW_REQUESTED waits for the show, and
 * a hide during SHOWING drops queued callbacks and re-polls readiness.
 */
using UnityEngine;

namespace PrinoLix.Ads
{
	public class BannerAdController : AdControllerBase
	{
		public System.Action _pHideBanner = null;

		public bool HideBanner()
		{
			switch(_pState)
			{
				case EAdState.NOT_READY:
				case EAdState.PREPARING:
				case EAdState.READY:
					return true; // Already hide, nothing to do
				case EAdState.SHOW_REQUESTED:
					_pOnNextShown += delegate(){ HideBanner(); };
					return true;
				case EAdState.SHOWING:
					ResetEvents();
					if ( _pHideBanner != null )
					{
						_pHideBanner();
					}
					SetReadyOrNot();
					return true;
			}
			return false;
		}
	}
}
