/*
 * Adds one-shot close and completion callbacks to the ad state machine for rewarded ads.
 */
using UnityEngine;

namespace PrinoLix.Ads
{
	public class RewardVideoAdController : AdControllerBase
	{
		public event System.Action _pOnNextClosed = null;
		public event System.Action _pOnNextCompleted = null;
		private System.Action _onNextCompletedAfterClosed = null;

		public void OnClosed()
		{
			SetReadyOrNot();
			SafeCallNextEvent(ref _pOnNextClosed);
			
			if ( _pOnNextCompleted != null )
			{ // onCompletedCallback still waiting
				// Completion can be reported after close, so pending completion handlers are kept
				// past ResetEvents; OnCompleted still runs them until the next show clears them.
				_onNextCompletedAfterClosed = _pOnNextCompleted;
			}
			ResetEvents();
		}

		public void OnCompleted()
		{
			SafeCallNextEvent(ref _pOnNextCompleted);
			SafeCallNextEvent(ref _onNextCompletedAfterClosed);
		}

		protected override void OnPreShowAd()
		{
			base.OnPreShowAd();
			_onNextCompletedAfterClosed = null;
		}

		protected override void OnResetEvents()
		{
			base.OnResetEvents();
			_pOnNextClosed = null;
			_pOnNextCompleted = null;
		}
	}
}
