/*
 * Also reports a NULL active level, so the facade deactivates its GameObject. Its global data
 * handling is SET_ONE, and both the per-key and whole-dictionary pushes go through one private
 * static SetGlobalData, which does nothing with the pair. Initialise returns false, and
 * CustomEvent returns false after logging the event id.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_Firebase : AnalyticsSystemBase, IAnalyticsSystem
	{
		#region Private members
		
		private const string LOG_TAG = "[AnalyticsSystem_Firebase] ";
		
		#endregion
		
		#region Private methods
		
		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			Debug.Log(LOG_TAG+"CustomEvent: "+eventId);
			return false;
		}
		
		/// <summary>
		/// The explicit interface members call this method, since an explicitly implemented
		/// interface member cannot be reached by its simple name inside the class.
		/// </summary>
		private static void SetGlobalData(string key, object value)
		{
		}
		
		#endregion
		
		
		#region IAnalyticsSystem
		
		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			get { return AnalyticsFacade.ESystemActiveLevel.NULL; }
		}
		
		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			// SET_ONE makes the facade push each global key when it changes and all stored keys
			// once after initialisation, while custom events carry only their own data.
			get { return EGlobalDataHandling.SET_ONE; }
		}
		
		bool IAnalyticsSystem.Initialise(Action onComplete)
		{
			return false;
		}
		
		void IAnalyticsSystem.SetGlobalData(string key, object value)
		{
			SetGlobalData(key, value);
		}
		
		void IAnalyticsSystem.SetAllGlobalData(IDictionary<string, object> dict)
		{
			// Each pair takes the same path as a single push; dict must not be null, or the
			// foreach throws.
			foreach (KeyValuePair<string, object> kvp in dict)
			{
				SetGlobalData(kvp.Key, kvp.Value);
			}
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
