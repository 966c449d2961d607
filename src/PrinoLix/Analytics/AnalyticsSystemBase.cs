/*
 * Shared base for analytics backends. It builds begin and end event payloads from an event type
 * and hands them to the subclass's CustomEvent, with the wanted active level set in the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PrinoLix.Analytics
{
	public abstract class AnalyticsSystemBase : MonoBehaviour
	{
		private const string LOG_TAG = "[AnalyticsSystemBase] ";

		[SerializeField]
		private AnalyticsFacade.ESystemActiveLevel _wantActiveLevel = AnalyticsFacade.ESystemActiveLevel.SEND_EVENTS;

		protected AnalyticsFacade.ESystemActiveLevel _pWantActiveLevel
		{
			get
			{
				return _wantActiveLevel;
			}
		}

		protected abstract bool CustomEvent(string eventId, Dictionary<string, object> eventData);
		
		/// <summary>
		/// Looks up the BEGIN name for the type and copies customEventData into a new dictionary,
		/// so the caller's dictionary is untouched. It then adds eventData under "Data", and
		/// returns false without sending if no name exists.
		/// </summary>
		protected bool DefaultBeginEvent(EContinuousEventType eventType, object eventData, Dictionary<string, object> customEventData)
		{
			string eventId = null;
			if ( !AnalyticsFacade.GetEventName(eventType, EContinuousEventStage.BEGIN, out eventId) )
			{
				Debug.LogError(LOG_TAG + "Failed to get event id for type: " + eventType);
				return false;
			}
			
			Dictionary<string, object> eventDataMerged;
			if ( customEventData != null )
			{
				eventDataMerged = new Dictionary<string, object>(customEventData);
			}
			else
			{
				eventDataMerged = new Dictionary<string, object>();
			}
			if ( eventData != null )
			{
				// Dictionary.Add throws if customEventData already holds this key.
				eventDataMerged.Add("Data", eventData);
			}
			
			return CustomEvent(eventId, eventDataMerged);
		}
		
		/// <summary>
		/// Works like DefaultBeginEvent but uses the END name, and also adds resultData under
		/// "Result" when it is not null.
		/// </summary>
		protected bool DefaultEndEvent(EContinuousEventType eventType, object eventData, object resultData, Dictionary<string, object> customEventData)
		{
			string eventId = null;
			if ( !AnalyticsFacade.GetEventName(eventType, EContinuousEventStage.END, out eventId) )
			{
				Debug.LogError(LOG_TAG + "Failed to get event id for type: " + eventType);
				return false;
			}

			Dictionary<string, object> eventDataMerged;
			if ( customEventData != null )
			{
				eventDataMerged = new Dictionary<string, object>(customEventData);
			}
			else
			{
				eventDataMerged = new Dictionary<string, object>();
			}
			if ( eventData != null )
			{
				eventDataMerged.Add("Data", eventData);
			}
			if ( resultData != null )
			{
				eventDataMerged.Add("Result", resultData);
			}
			
			return CustomEvent(eventId, eventDataMerged);
		}
	}
}
