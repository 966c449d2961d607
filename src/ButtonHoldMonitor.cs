/*
 * Tracks whether a pointer is held on this object. Start adds pointer-down and pointer-up entries
 * to the required EventTrigger, which set and clear _pHeld and log the new value.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventTrigger))]
public class ButtonHoldMonitor : MonoBehaviour 
{
	private bool _held = false;
	public bool _pHeld
	{
		get
		{
			return _held;
		}
	}
	// Use this for initialization
	void Start () 
	{
		EventTrigger trigger = GetComponent<EventTrigger>();

		EventTrigger.Entry entryDown = new EventTrigger.Entry();
		entryDown.eventID = EventTriggerType.PointerDown;
		entryDown.callback.AddListener((data) => { OnPress((PointerEventData)data); });
		trigger.triggers.Add(entryDown);

		EventTrigger.Entry entryUp = new EventTrigger.Entry();
		// The event system sends pointer-up to the object that received the press, so releasing
		// anywhere clears _pHeld.
		entryUp.eventID = EventTriggerType.PointerUp;
		entryUp.callback.AddListener((data) => { OnRelease((PointerEventData)data); });
		trigger.triggers.Add(entryUp);
	}
	void OnPress(PointerEventData data)
	{
		_held = true;
		Debug.Log(_held);
	}
	void OnRelease(PointerEventData data)
	{
		_held = false;
		Debug.Log(_held);
	}
}
