/*
 * Reports a NULL active level, so the facade deactivates its GameObject and never initialises it
 * or sends it events. If called anyway, Initialise returns false without calling onComplete, which
 * leaves the facade to end the job itself. Custom events return false, which the facade counts as
 * failures in its warning.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace PrinoLix.Analytics
{
	public class AnalyticsSystem_FacebookAnalytics : AnalyticsSystemBase, IAnalyticsSystem
	{
		#region Private members
		
		private const string LOG_TAG = "[AnalyticsSystem_FacebookAnalytics] ";
		
		#endregion
		
		#region Private methods
		
		protected override bool CustomEvent(string eventId, Dictionary<string, object> eventData)
		{
			return false;
		}
		
		#endregion
		
		
		#region IAnalyticsSystem
		
		AnalyticsFacade.ESystemActiveLevel IAnalyticsSystem._pWantActiveLevel
		{
			// Fixed here, unlike Amplitude and AppsFlyer, which take the level from the base
			// class.
			get { return AnalyticsFacade.ESystemActiveLevel.NULL; }
		}
		
		EGlobalDataHandling IAnalyticsSystem._pGlobalDataHandling
		{
			// NONE means custom events would arrive with the facade's globals merged into their
			// data.
			get { return EGlobalDataHandling.NONE; }
		}
		
		bool IAnalyticsSystem.Initialise(Action onComplete)
		{
			return false;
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
