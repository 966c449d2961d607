/*
 * Adds a one-shot close callback that fires after readiness is re-polled; all queues are cleared
 * after it runs.
 */
using UnityEngine;

namespace PrinoLix.Ads
{
	public class InterstitialAdController : AdControllerBase
	{
		public event System.Action _pOnNextClosed = null;

		public void OnClosed()
		{
			SetReadyOrNot();
			SafeCallNextEvent(ref _pOnNextClosed);
			ResetEvents();
		}

		protected override void OnResetEvents()
		{
			base.OnResetEvents();
			_pOnNextClosed = null;
		}
	}
}
