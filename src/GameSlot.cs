/*
 * Turns pointer events on a game-area UI element into world actions. Start attaches Drop, Drag and
 * PointerUp listeners to the object's EventTrigger. A drop takes the merge slot being dragged and,
 * if it is full, places its content where the pointer's camera ray meets the horizontal plane y =
 * 0, then clears the dragged slot on MergeManager. A pointer release with no drag in progress
 * walks OmNom to that same plane point, unless the ray first hits a chest or totem collider.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PrinoLix;

/*
================================================================================================
GameSlot
================================================================================================
*/
public class GameSlot : MonoBehaviour 
{
	/// <summary>
	/// Static, so every instance shares it. Each Awake that finds a RectTransform overwrites it, so
	/// it ends up holding the world position of the last one to run.
	/// </summary>
	public static Vector3 _posCentreGameArea;

	void Awake()
	{
		RectTransform rt = GetComponent<RectTransform>();
		if(rt!=null)
		{
			_posCentreGameArea = rt.position;
		}
	}

	
	// Use this for initialization
	void Start () 
	{
		// Start assumes an EventTrigger component is present. The new entries are appended, so any
		// triggers already on it remain.
		EventTrigger trigger = GetComponent<EventTrigger>();
		
		EventTrigger.Entry entry = new EventTrigger.Entry();
		entry.eventID = EventTriggerType.Drop;
		entry.callback.AddListener( ( data ) => { Drop((PointerEventData)data); } );
		trigger.triggers.Add(entry);

		EventTrigger.Entry entry2 = new EventTrigger.Entry();
		entry2.eventID = EventTriggerType.Drag;
		entry2.callback.AddListener( ( data2 ) => { PointerDrag((PointerEventData)data2); } );
		trigger.triggers.Add(entry2);

		EventTrigger.Entry entry3 = new EventTrigger.Entry();
		entry3.eventID = EventTriggerType.PointerUp;
		entry3.callback.AddListener( ( data3 ) => { PointerUp((PointerEventData)data3); } );
		trigger.triggers.Add(entry3);
	}

	private void Drop(PointerEventData data)
	{
		if(!GameFeaturePermissions.CheckPermission( eFeature.NOM_SEND_TO_PLAY ))
		{
			return;
		}
		
		if (MergeManager._pInstance == null)
		{
			return;
		}
		
		MergeSlot draggedSlot = MergeManager._pInstance._pDraggedSlot;
		
		if(draggedSlot != null)
		{
			// Only a FULL slot is sent into play; any other state falls through to the reset
			// below.
			if (draggedSlot._state == MergeSlot.eMergeSlotState.FULL)
			{
				// The plane faces up and passes through the origin, so any hit point has y = 0.
				// Raycast returns false when the ray runs parallel to the plane or points away
				// from it, and then nothing is placed.
				Plane x_z_plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
				Camera uiCamera = Camera.main.GetComponent<Camera>();
				Ray ray = uiCamera.ScreenPointToRay (data.position);
				float rayDistance;
				if (x_z_plane.Raycast (ray, out rayDistance))
				{
					Vector3 desiredPosition = ray.GetPoint (rayDistance);
					draggedSlot.PutNommieInPlay(desiredPosition);
					
					if(SoundFacade._pExists)
					{
						SoundFacade._pInstance.PlayOneShotSFX("GuiMergeSend");
					}

					AnalyticsManager.OnNomMoved(eEventDirectionNomMove.FIELD);
					
					MergeManager._pInstance.StoreMergeSlot(draggedSlot);
				}
			}
		}
		
		// Reached whenever the permission and manager checks pass, whether or not placement
		// happened, so a drop onto this area always ends the drag.
		MergeManager._pInstance.SetDraggedSlot("NOSLOT");
	}

	private void PointerUp(PointerEventData data)
	{
		if(!ScreenHelper._pHudOnTop)
		{
			return;
		}

		// While a slot is being dragged, the release belongs to the drag and Drop handles it.
		if(MergeManager._pInstance._pDraggedSlot != null)
		{
			return;
		}

        Plane x_z_plane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
        Camera camera = Camera.main.GetComponent<Camera>();
        Ray ray = camera.ScreenPointToRay (data.position);

        // check if we can click a chest, or a totem - if so, don't walk
        RaycastHit hit = new RaycastHit();
	    // A physics hit on a chest or a totem hands the tap to that object, so OmNom does not
	    // walk.
	    if (Physics.Raycast (ray, out hit))
	    {
	    	ActorVisualChest goChest = hit.collider.GetComponent<ActorVisualChest>();
            if(goChest)
            {
                return;
            }

            Totem goTotem = hit.collider.GetComponent<Totem>();
            if(goTotem)
            {
            	return;
            }
        }

        // check if we can move (was nothing nearby that we'd rather click)
        float rayDistance;
        if (x_z_plane.Raycast (ray, out rayDistance))
		{
            Vector3 desiredPosition = ray.GetPoint (rayDistance);
            if(OmNomController._pInstance!=null)
            {
                OmNomController._pInstance.SetOmNomDestinationPosition(desiredPosition,false);
            }
		}
    }

	private void PointerDrag(PointerEventData data)
	{
	}
}
