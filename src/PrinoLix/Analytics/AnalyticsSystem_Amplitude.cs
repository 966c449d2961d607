/*
 * Passes facade calls to the Amplitude SDK singleton. Initialisation is synchronous: it sets the
 * API key and session tracking, calls onComplete and returns true. Global data is handled as
 * SET_ALL, so before each event the facade replaces all user properties with its current global
 * dictionary, and custom events carry only their own data.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_Amplitude : AnalyticsSystemBase, IAnalyticsSystem
	{
		#region Private members
		
		private const string LOG_TAG = "[AnalyticsSystem_Amplitude] ";
		
		[SerializeField]
		private string _apiKey;
		[SerializeField]
		private bool _trackSessionEvents;
		
		#endregion
		
		#region Private methods
		
		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			Debug.Log(LOG_TAG+"CustomEvent: "+eventId);
			// Returns true whenever the call is made; the SDK's result is not checked.
			Amplitude.Instance.logEvent(eventId, eventData);
			return true;
		}
		
		#endregion
		
		
		#region IAnalyticsSystem
		
		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			// Passes through the level inherited from the base class, so whether this system is
			// active is decided per component.
			get { return this._pWantActiveLevel; }
		}
		
		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			get { return EGlobalDataHandling.SET_ALL; }
		}
		
		bool IAnalyticsSystem.Initialise(Action onComplete)
		{
			Amplitude amplitude = Amplitude.Instance;
			amplitude.init(this._apiKey);
			amplitude.trackSessionEvents(this._trackSessionEvents);
			if (onComplete != null)
			{
				onComplete();
			}
			return true;
		}
		
		void IAnalyticsSystem.SetGlobalData(string key, object value)
		{
			// Supports bool, float, int and string values; null unsets the property and any other
			// type only logs a warning. The checks run in this order, so GetType is only reached
			// with a non-null value.
			if (value is bool)		Amplitude.Instance.setUserProperty(key, (bool)value);
			else if (value is float)Amplitude.Instance.setUserProperty(key, (float)value);
			else if (value is int)	Amplitude.Instance.setUserProperty(key, (int)value);
			else if (value is string)Amplitude.Instance.setUserProperty(key, (string)value);
			else if (value == null)	Amplitude.Instance.unsetUserProperty(key);
			else Debug.LogWarning(LOG_TAG+"Value type not supported: "+value.GetType());
		}
		
		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
			// Clearing first drops properties whose keys have been removed from the facade's
			// globals.
			Amplitude.Instance.clearUserProperties();
			Amplitude.Instance.setUserProperties(dict);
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
