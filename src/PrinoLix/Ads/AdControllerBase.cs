/*
 * Tracks one ad slot through the states NOT_READY, PREPARING, READY, SHOW_REQUESTED and SHOWING.
 * The platform work plugs in through the _pAdReady, _pPrepareAd and _pShowAd delegates. Callers
 * use PrepareAd and ShowAd, which either act at once or queue one-shot callbacks. The platform
 * side reports back through OnReady, OnShown, OnClicked and OnError, and each of these fires its
 * queue and clears it. With no delegates set, an ad counts as ready at once and ShowAd completes
 * synchronously.
 */
using UnityEngine;

namespace PrinoLix.Ads
{
	public class AdControllerBase
	{
		private const string LOG_TAG = "[AdController] ";
		private EAdState _state = EAdState.NOT_READY;

		/// <summary>
		/// These are one-shot callback queues: each is cleared just before it fires, so a handler
		/// runs at most once per event.
		/// </summary>
		public event System.Action _pOnNextReady = null;
		public event System.Action _pOnNextShown = null;
		public event System.Action _pOnNextClicked = null;
		public event System.Action _pOnNextError = null;
		
		public System.Func<bool> _pAdReady = null;
		public System.Action _pPrepareAd = null;
		public System.Action _pShowAd = null;

		public EAdState _pState
		{
			get
			{
				// Reading the state polls CheckAdReady while NOT_READY or READY and may switch
				// between those two states; for example, with _pAdReady null a fresh controller
				// reads as READY.
				EAdState originalState = _state;
				switch( originalState )
				{
					case EAdState.NOT_READY:
					case EAdState.READY:
						SetReadyOrNot();
						break;
				}
				return _state;
			}
			set
			{
				if ( _state == value )
				{
					return; // No change
				}
				Debug.Log(LOG_TAG + "SetState: " + _state + " -> " + value);
				_state = value;
			}
		}

		public void ResetEvents()
		{
			OnResetEvents();
		}

		public bool PrepareAd(System.Action onReady, System.Action onError)
		{
			Debug.Log(LOG_TAG + "PrepareAd: " + _pState);
			
			switch(_pState)
			{
				case EAdState.NOT_READY:
				{
					_pState = EAdState.PREPARING;
					_pOnNextReady += onReady;
					_pOnNextError += onError;
					
					// With no prepare delegate the ad is checked once here; if it is not ready,
					// the state stays PREPARING until OnReady or OnError is called.
					if ( _pPrepareAd != null )
					{
						_pPrepareAd();
					}
					else if ( CheckAdReady() )
					{
						OnReady();
					}
					return true;
				}
				case EAdState.PREPARING:
					_pOnNextReady += onReady;
					_pOnNextError += onError;
					return true;
				case EAdState.READY:
					if ( onReady != null )
					{
						onReady();
					}
					return true;
			}
			return false;
		}

		public bool ShowAd(System.Action onShown, System.Action onClick, System.Action onError)
		{
			Debug.Log(LOG_TAG + "ShowAd: " + _pState);

			switch(_pState)
			{
				case EAdState.NOT_READY:
				{
					// Defers the show: once the ad is ready, ShowAd re-enters and takes the READY
					// branch.
					PrepareAd( delegate() { ShowAd(onShown, onClick, onError); }, onError );
					return true;
				}
				case EAdState.PREPARING:
				{
					_pOnNextReady += delegate() { ShowAd(onShown, onClick, onError); };
					_pOnNextError += onError;
					return true;
				}
				case EAdState.READY:
				{
					_pState = EAdState.SHOW_REQUESTED;
					_pOnNextShown += onShown;
					_pOnNextClicked += onClick;
					_pOnNextError += onError;
					// Subclass hook, called after the callbacks are queued and before the platform
					// show starts.
					OnPreShowAd();

					if ( _pShowAd != null )
					{
						_pShowAd();
					}
					else
					{
						OnShown();
					}
					return true;
				}
				case EAdState.SHOW_REQUESTED:
				{
					_pOnNextShown += onShown;
					_pOnNextClicked += onClick;
					_pOnNextError += onError;
					return true;
				}
				case EAdState.SHOWING:
				{
					if ( onShown != null )
					{
						onShown();
					}
					_pOnNextClicked += onClick;
					_pOnNextError += onError;
					return true;
				}
			}
			return false;
		}

		public void OnReady()
		{
			switch(_pState)
			{
				// Readiness reported without a pending PrepareAd only changes the state; no
				// callbacks run.
				case EAdState.NOT_READY:{
					_pState = EAdState.READY;
					break;
				} case EAdState.PREPARING:{
					_pState = EAdState.READY;
					SafeCallNextEvent(ref _pOnNextReady);
					break;
				}
			}
		}

		public void OnShown()
		{
			_pState = EAdState.SHOWING;
			SafeCallNextEvent(ref _pOnNextShown);
		}

		public void OnClicked()
		{
			SafeCallNextEvent(ref _pOnNextClicked);
		}

		/// <summary>
		/// The error callbacks run after the state refresh, so they see READY or NOT_READY; every
		/// queued callback is dropped before they run.
		/// </summary>
		public void OnError()
		{
			SetReadyOrNot();
			// The snapshot is taken first because ResetEvents nulls this field.
			System.Action onNextError = _pOnNextError;
			ResetEvents();
			SafeCallNextEvent(ref onNextError);
		}

		/// <summary>
		/// Clears the event before invoking it, so handlers that queue new callbacks on the same
		/// event keep them for the next round instead of running them now.
		/// </summary>
		protected static void SafeCallNextEvent(ref System.Action onNextEvent)
		{
			if ( onNextEvent != null )
			{
				System.Action tmp = onNextEvent;
				onNextEvent = null; // Stop recursion
				tmp();
			}
		}

		protected virtual void OnPreShowAd()
		{
			// Nothing by default
		}

		protected virtual void OnResetEvents()
		{
			_pOnNextReady = null;
			_pOnNextShown = null;
			_pOnNextClicked = null;
			_pOnNextError = null;
		}

		/// <summary>
		/// A missing readiness delegate means the ad always counts as ready.
		/// </summary>
		protected bool CheckAdReady()
		{
			if ( _pAdReady == null )
			{
				return true;
			}
			return _pAdReady();
		}

		protected void SetReadyOrNot()
		{
			bool ready = CheckAdReady();
			_pState = ready ? EAdState.READY : EAdState.NOT_READY;
		}
	}
}
