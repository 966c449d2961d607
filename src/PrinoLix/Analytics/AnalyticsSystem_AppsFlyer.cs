/*
 * Initialises AppsFlyer and can hold back the completion callback until conversion data arrives or
 * a timeout runs out, driving the wait from Update. Initialise stores the callback and registers a
 * handler that records the arrival; Update then watches the flag and the timer. Global data
 * handling is NONE, so custom events arrive with the facade's globals already merged in and are
 * sent as rich events with string values.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_AppsFlyer : AnalyticsSystemBase, IAnalyticsSystem
	{
		#region Private members
		
		private const string LOG_TAG = "[AnalyticsSystem_AppsFlyer] ";
		
		private const string APPS_FLYER_TRACKER_CALLBACKS_NAME = "AppsFlyerTrackerCallbacks";
		
		[SerializeField]
		private string _appsFlyerKey;
		[SerializeField]
		private string _appleAppId;
		[SerializeField]
		private float _initWaitForConversionDataSecs;
		
		private bool
			_isInitWaitingForConversionData;
		private bool
			_hasConversionData;
		private Action
			_onInitComplete;
		private float
			_initWaitForConversionDataTimer;
		
		#endregion
		
		#region Private properties
		
		private string _pAndroidBundleId
		{
			// Taken from AnvilBuildInfo and passed to setAppID during Initialise.
			get { return AnvilBuildInfo._pBundleId; }
		}
		
		#endregion
		
		#region Unity API
		
		private void Update()
		{
			// Counts the timer down only while waiting. The wait ends when conversion data or an
			// error arrives, or when the timer reaches zero, whichever comes first. With 5 s and
			// data after 2 s, completion happens on the first Update after the data; with no data
			// it happens after about 5 s of scaled time.
			if (this._isInitWaitingForConversionData)
			{
				this._initWaitForConversionDataTimer -= Time.deltaTime;
				if (this._hasConversionData || this._initWaitForConversionDataTimer <= 0)
				{
					Debug.Log(LOG_TAG+"End waiting for conversion data: "+this._hasConversionData);
					this._isInitWaitingForConversionData = false;
					if (this._onInitComplete != null)
					{
						this._onInitComplete();
						// Cleared after the call so completion runs only once.
						this._onInitComplete = null;
					}
				}
			}
		}
		
		#endregion
		
		#region Private methods
		
		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			AppsFlyer.trackRichEvent(eventId, this.CopyEventDataFrom(eventData));
			return true;
		}
		
		private Dictionary<string, string> CopyEventDataFrom(Dictionary<string, object> eventData)
		{
			// Every value becomes its ToString text and null becomes an empty string. eventData
			// must not be null; the facade's custom events always give NONE systems the merged
			// dictionary, which is never null.
			Dictionary<string, string>
				data = new Dictionary<string, string>(eventData.Count);
			foreach (KeyValuePair<string, object> kvp in eventData)
			{
				data.Add(kvp.Key, kvp.Value != null ? kvp.Value.ToString() : "");
			}
			return data;
		}
		
		#endregion
		
		
		#region IAnalyticsSystem
		
		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			get { return this._pWantActiveLevel; }
		}
		
		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			get { return EGlobalDataHandling.NONE; }
		}
		
		bool IAnalyticsSystem.Initialise(Action onComplete)
		{
			AppsFlyer.setAppsFlyerKey(this._appsFlyerKey);
			
			this._hasConversionData = false;
			// The same handler is added for success and for error, so either response ends the
			// wait; it only records that a response arrived.
			Action<string> onConversionData = delegate(string param) {
				Debug.Log(LOG_TAG+"Received conversion data: "+param);
				this._hasConversionData = true;
			};
			// With a zero or negative wait, onComplete is called straight after init instead of
			// being stored.
			if (this._initWaitForConversionDataSecs > 0)
			{
				this._isInitWaitingForConversionData = true;
				this._initWaitForConversionDataTimer = this._initWaitForConversionDataSecs;
				this._onInitComplete = onComplete;
				
				// The handlers are attached before AppsFlyer.init is called.
				MirevexAppsFlyerTrackerCallbacks._pOnReceiveConversionData += onConversionData;
				MirevexAppsFlyerTrackerCallbacks._pOnReceiveConversionDataWithError += onConversionData;
			}
			else
			{
				this._isInitWaitingForConversionData = false;
			}
			
			Debug.Log(LOG_TAG+"Initializing");
			AppsFlyer.setAppID(this._pAndroidBundleId);
			AppsFlyer.init(this._appsFlyerKey, APPS_FLYER_TRACKER_CALLBACKS_NAME);
			
			if (!this._isInitWaitingForConversionData && onComplete != null)
			{
				onComplete();
			}
			
			// Returning true tells the facade that this system calls onComplete itself, either
			// already or later from Update.
			return true;
		}
		
		void IAnalyticsSystem.SetGlobalData(string key, object value)
		{
		}
		
		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
		}
		
		bool IAnalyticsSystem.BeginEvent(EContinuousEventType eventType, object eventData, Dictionary<string, object> customEventData)
		{
			return this.DefaultBeginEvent(eventType, eventData, customEventData);
		}
		
		bool IAnalyticsSystem.EndEvent(EContinuousEventType eventType, object eventData, object resultData, Dictionary<string, object> customEventData)
		{
			return this.DefaultEndEvent(eventType, eventData, resultData, customEventData);
		}
		
		bool IAnalyticsSystem.CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			return this.CustomEvent(eventId, eventData);
		}
		
		#endregion
	}
}
