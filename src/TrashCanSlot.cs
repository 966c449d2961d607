/*
 * A drop target that deletes merge items. While a drag is in progress the can opens and pulses;
 * otherwise it stays closed. A pointer release over it empties the dragged MergeSlot, returns it
 * through StoreMergeSlot, and plays a sound, an analytics event and a haptic. It also starts a
 * short animation of the deleted monster's icon driven by two curves. Update and PointerUp both do
 * nothing without the DELETE feature permission.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrashCanSlot : MonoBehaviour
{
	public RectTransform _transIcon;
	public Image _imageIcon;

	public Image _slotIcon;
	public Sprite _openTrashCanIcon;
	public Sprite _closedTrashCanIcon;

	public AnimationCurve _trashScale;
	public AnimationCurve _trashRotation;

	private float _trashCounter;
	private bool _trashActive;
	private float _trashZRotation;
	private float _trashZRotationAdd;

	private Image _panelImage;
	private Image _skullImage;

	void Start()
	{
		_panelImage = GetComponent<Image>();
		Transform tSlot = transform.Find("ImgSlot");
		if(tSlot != null)
		{
			_skullImage = tSlot.GetComponent<Image>();
		}

		// The PointerUp handler is added at runtime, so the object must carry an EventTrigger
		// component.
		EventTrigger trigger = GetComponent<EventTrigger>();
		EventTrigger.Entry entry = new EventTrigger.Entry()
		{
			eventID = EventTriggerType.PointerUp,
		};
		entry.callback.AddListener((data) => { PointerUp((PointerEventData)data); });
		trigger.triggers.Add(entry);

		_trashActive = false; 
		_trashCounter = 0.0f;

		_slotIcon.sprite = _closedTrashCanIcon;
	}

	void Update()
	{
		if(MergeManager._pInstance == null)
		{
			return;
		}

		if(!GameFeaturePermissions.CheckPermission(eFeature.DELETE))
		{
			return;
		}
		
		Color col = Color.white;
		float scale = 1.0f;

		if(MergeManager._pInstance._pDragging)
		{
			if(MergeManager._pInstance._pDraggedSlot != this)
			{
				// Goes 0 to 1 to 0 every third of a second; a value of 0.5 gives scale 1.15 and a
				// colour halfway to light blue.
				float pingPong = Mathf.PingPong(Time.time * 6.0f, 1.0f);
				col = Color.Lerp(col, new Color(0.7f, 0.9f, 1.0f, 1.0f), pingPong);
				scale = 1.0f + pingPong * 0.3f;

				_slotIcon.sprite = _openTrashCanIcon;
			}
		}
		else
		{
			_slotIcon.sprite = _closedTrashCanIcon;
		}

		_skullImage.color = col;
		_skullImage.transform.localScale = new Vector3(scale, scale, scale);

		if(_transIcon != null)
		{
			_transIcon.gameObject.SetActive(_trashActive);
		}

		if(_trashActive)
		{
			// The rotation applied here is the one evaluated on the previous frame; the first
			// frame uses the 0 set in PointerUp.
			float trsh = _trashCounter;
			float value = _trashScale.Evaluate(trsh);

			if(_transIcon != null)
			{
				_transIcon.localScale = new Vector3(value, value, 1.0f);
				_transIcon.localEulerAngles = new Vector3(0.0f, 0.0f, _trashZRotation);
			}

			_trashZRotation = _trashRotation.Evaluate(trsh);

			// Advances at 0.66 per second, so the animation lasts about 1.5 s. On the next frame
			// the icon is hidden by the SetActive call above.
			_trashCounter = MathProject.Clamp01(_trashCounter + Time.deltaTime * 0.66f);
			if(_trashCounter >= 1.0f)
			{
				_trashActive = false;
				_slotIcon.sprite = _closedTrashCanIcon;
			}
		}
	}

	private void PointerUp(PointerEventData data)
	{
		if(!GameFeaturePermissions.CheckPermission(eFeature.DELETE))
		{
			return;
		}

		if(GameData._pInstance == null)
		{
			return;
		}

		MergeSlot draggedSlot = MergeManager._pInstance._pDraggedSlot;
		if(draggedSlot != null)
		{
			// FULL slots can always be deleted; INPLAY slots only when auto-deploy is on. Other
			// states are ignored.
			if(draggedSlot._state == MergeSlot.eMergeSlotState.FULL || (draggedSlot._state == MergeSlot.eMergeSlotState.INPLAY && GameData._pInstance._pAutoDeployNoms))
			{
				// Captured before the slot is cleared to -1, because it is needed for the icon and
				// the analytics event.
				int monsterTypeToDelete = draggedSlot._monsterIndex;

				draggedSlot._state = MergeSlot.eMergeSlotState.EMPTY;
				draggedSlot._monsterIndex = -1;
				
				_trashActive = true;
				_trashCounter = 0.0f;
				_trashZRotation = 0.0f;
				_trashZRotationAdd = 0.0f;

				if(_imageIcon != null)
				{
					Sprite iconSpriteToUse = null;

					iconSpriteToUse = GameData._pInstance.GetMonsterIconSprite(monsterTypeToDelete);

					_imageIcon.sprite = iconSpriteToUse;
				}

				// Called after the slot has been set to EMPTY with index -1.
				MergeManager._pInstance.StoreMergeSlot(draggedSlot);

				if(SoundFacade._pExists)
				{
					SoundFacade._pInstance.PlayOneShotSFX("GuiMergeDelete");
				}

				if(PrinoLix.Analytics.AnalyticsFacade._pInstance != null)
				{
					PrinoLix.Analytics.AnalyticsFacade._pInstance.CustomEvent("GAME_NOMMIE_DELETED", new Dictionary<string, object>()
																										{
																											{"level", ControllerLevel._pLevelCurrent},
																											{"nommie_id", GameData._pInstance.GetMonsterDisplayName(monsterTypeToDelete)}
																										});
				}

				HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
			}
		}
	}
}
