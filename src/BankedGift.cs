/// <summary>
/// A gift waiting in MergeManager's queue until the board is showing and has an empty slot.
/// MergeManager saves the type, level, reason and placement (the slot index is not saved).
/// </summary>
public class BankedGift
{
    private MergeSlot.eGiftType _giftType;
    private int _monsterLevel;
    private eEventReasonNomCreate _reason;
    private eEventPlacementNewNom _placement;
    private int _allocatedSlotIndex;

    public MergeSlot.eGiftType _pGiftType { get { return _giftType; } }
    public int _pMonsterLevel { get { return _monsterLevel; } }
    public eEventReasonNomCreate _pReason { get { return _reason; } }
    public eEventPlacementNewNom _pPlacement { get { return _placement; } }
    // The slot chosen when the gift was banked, or -1 for any empty slot.
    public int _pAllocatedSlotIndex { get { return _allocatedSlotIndex; } }

    public BankedGift(MergeSlot.eGiftType giftType, int monsterLevel, eEventReasonNomCreate reason, eEventPlacementNewNom placement, int allocatedSlotIndex = -1)
    {
        _giftType = giftType;
        _monsterLevel = monsterLevel;
        _reason = reason;
        _placement = placement;
        _allocatedSlotIndex = allocatedSlotIndex;
    }
}
