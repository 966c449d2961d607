using UnityEngine;

/// <summary>
/// Idle reminders on the merge board, driven by MergeManager every frame. When the player has not
/// dragged anything for a while on the room screen, two creatures that can merge (the lowest such
/// level) start to wiggle; with no merge possible, the best creature waiting in a slot is pointed
/// at instead, to be sent to the field. A drag, or a change to those slots, ends the reminder.
/// </summary>
public class ControllerMergeReminder
{
    // Seconds without a drag before a reminder shows.
    private const float IDLE_TIME_BEFORE_REMINDER = 8.0f;

    private MergeManager _mergeManager;
    private float _idleTimer;
    private MergeSlot _slotA;
    private MergeSlot _slotB;
    private int _remindedLevel = -1;

    public ControllerMergeReminder(MergeManager mergeManager)
    {
        _mergeManager = mergeManager;
    }

    public void Update()
    {
        if (_mergeManager == null || !_mergeManager._pSetUp)
        {
            return;
        }

        if (!CanRemind() || _mergeManager._pDragging)
        {
            Clear();
            _idleTimer = 0.0f;
            return;
        }

        if (_slotA != null)
        {
            if (!IsReminderValid())
            {
                Clear();
                _idleTimer = 0.0f;
            }
            return;
        }

        _idleTimer += Time.deltaTime;
        if (_idleTimer < IDLE_TIME_BEFORE_REMINDER)
        {
            return;
        }
        _idleTimer = 0.0f;

        MergeSlot slotA = null;
        MergeSlot slotB = null;
        if (_mergeManager.LookForPossibleMerges(ref slotA, ref slotB) && slotA != null && slotB != null)
        {
            Show(slotA, slotB);
        }
        else if (GameFeaturePermissions.CheckPermission(eFeature.NOM_SEND_TO_PLAY) && _mergeManager.LookForIdleNoms(ref slotA))
        {
            Show(slotA, null);
        }
    }

    // Only on the room screen, outside the tutorial, which points at things itself.
    private bool CanRemind()
    {
        if (ControllerFtue._pFtueActive)
        {
            return false;
        }
        return ScreenInRoom._pInstance != null && Facades<ScreenFacade>.Instance._pCurrentScreen == ScreenInRoom._pInstance;
    }

    private void Show(MergeSlot slotA, MergeSlot slotB)
    {
        _slotA = slotA;
        _slotB = slotB;
        _remindedLevel = slotA._monsterIndex;
        _slotA.SetReminder(true);
        if (_slotB != null)
        {
            _slotB.SetReminder(true);
        }
    }

    // A merge reminder holds while both slots keep creatures of the level shown; an idle one while
    // its creature still waits in the slot.
    private bool IsReminderValid()
    {
        if (_slotA == null || !_slotA._pHasCreature || _slotA._monsterIndex != _remindedLevel)
        {
            return false;
        }
        if (_slotB == null)
        {
            return _slotA._state == MergeSlot.eMergeSlotState.FULL;
        }
        return _slotB._pHasCreature && _slotB._monsterIndex == _remindedLevel;
    }

    private void Clear()
    {
        if (_slotA != null)
        {
            _slotA.SetReminder(false);
        }
        if (_slotB != null)
        {
            _slotB.SetReminder(false);
        }
        _slotA = null;
        _slotB = null;
        _remindedLevel = -1;
    }
}
