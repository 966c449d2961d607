using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One slot of the merge board: empty, a gift box, a creature (FULL), a creature sent to the field
/// (INPLAY), a premium slot still to be bought (LOCKED) or a slot kept for members (SUBSCRIPTION).
/// A tap opens a gift, calls a creature back from the field, buys a premium slot or shows the
/// membership offer. A creature dragged onto another slot merges with an equal one (one creature of
/// the next level), swaps with a different one or moves into an empty slot; dropped on the play
/// area (GameSlot) it goes into play. MergeManager owns the slots, saves each one as MS&lt;i&gt; and
/// calls DoUpdate every frame.
/// </summary>
public class MergeSlot : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler, IPointerClickHandler
{
    #region Enums
    // AD is the red gift of the ad timer; LARGE and SMALL are the crates of treasure chests.
    public enum eGiftType
    {
        FREE,
        PURCHASED,
        PREMIUM,
        MEGA,
        AD,
        LARGE,
        SMALL
    }

    // The values are the numbers MergeManager saves and casts back on restore (EMPTY 0, FULL 1,
    // INPLAY 2, LOCKED 5, SUBSCRIPTION 6). A GIFT is saved as 1, so it comes back opened.
    public enum eMergeSlotState
    {
        EMPTY = 0,
        FULL = 1,
        INPLAY = 2,
        GIFT = 3,
        LOCKED = 5,
        SUBSCRIPTION = 6
    }
    #endregion

    #region Constants
    private const string DEBUG_LOG_PREFIX = "MergeSlot - ";
    // The actor prefab a creature in play is created from.
    private const string MONSTER_PREFAB = "Monster";
    // Half the size of the square around the field centre where a creature put into play without a
    // drop point appears.
    private const float FIELD_SPAWN_RADIUS = 3.0f;
    // The reminder wiggle: degrees either side, and radians per second.
    private const float REMINDER_WIGGLE_ANGLE = 10.0f;
    private const float REMINDER_WIGGLE_SPEED = 12.0f;
    #endregion

    #region Public Variables
    // Set by MergeManager and saved by it: the contents, the creature level (-1 for none), the
    // price of a premium slot and its place in the premium block (-1 for an ordinary slot).
    public eMergeSlotState _state = eMergeSlotState.EMPTY;
    public int _monsterIndex = -1;
    public int _cost;
    public int _premiumSlotIndex = -1;

    [Header("Object Links")]
    public Image _slotImage;
    public Image _iconImage;
    public Image _levelLabelBG;
    public Image _levelLabelFG;
    public TextMeshProUGUI _levelText;
    public TextMeshProUGUI _costText;
    // Shown while the merge reminder points at this slot.
    public GameObject _reminderObj;
    #endregion

    #region Private Variables
    private eGiftType _giftType = eGiftType.FREE;
    // A red gift from the ad timer is the ad present, opened through its popup.
    private bool _adGiftSealed;
    private ActorLogicBase _gameActor;
    private GameObject _gameMonster;

    private Vector3 _iconRestPos;
    private bool _dragging;
    // Animation clocks, below zero when not running.
    private float _giftFallCounter = -1.0f;
    private float _mergeCounter = -1.0f;
    private bool _reminderOn;

    // What the visuals show, so they are only set again when it changes.
    private bool _shownValid;
    private eMergeSlotState _shownState;
    private int _shownLevel;
    private eGiftType _shownGiftType;
    private int _shownCost;
    #endregion

    #region Public Properties
    // The creature's actor on the field; null when none (also once it has been destroyed).
    public GameObject _pGameMonster { get { return (_gameMonster != null) ? _gameMonster : null; } }
    public eGiftType _pGiftType { get { return _giftType; } }
    public bool _pHasCreature { get { return _state == eMergeSlotState.FULL || _state == eMergeSlotState.INPLAY; } }
    #endregion

    #region MergeManager Calls
    // Called by MergeManager after it has set the state, level and premium index of a new slot.
    public void Initialise()
    {
        // A slot cloned from the template starts with the template's private values.
        _gameActor = null;
        _gameMonster = null;
        _dragging = false;
        _giftFallCounter = -1.0f;
        _mergeCounter = -1.0f;
        _adGiftSealed = false;
        _shownValid = false;

        if (_iconImage != null)
        {
            _iconRestPos = _iconImage.transform.localPosition;
        }
        SetReminder(false);
        ApplyPremiumLock();
        RefreshVisuals();
    }

    // Back to an empty slot (premium slots locked again), after MergeManager.ResetAll.
    public void ResetSlot()
    {
        DespawnFieldCreature();
        _state = eMergeSlotState.EMPTY;
        _monsterIndex = -1;
        _giftType = eGiftType.FREE;
        _adGiftSealed = false;
        _giftFallCounter = -1.0f;
        _mergeCounter = -1.0f;
        SetReminder(false);
        ApplyPremiumLock();
        RefreshVisuals();
    }

    public void DoUpdate(float deltaTime)
    {
        // Other code changes the state directly (the trash can empties a slot), so a creature left
        // on the field by a slot that is no longer in play is removed here; an actor the field has
        // already taken back (deactivated for reuse) is only forgotten.
        if (_gameMonster != null && (_state != eMergeSlotState.INPLAY || !_gameMonster.activeSelf))
        {
            DespawnFieldCreature();
        }

        // Members may use their slots: a subscription slot opens up while the membership is owned.
        if (_state == eMergeSlotState.SUBSCRIPTION && ControllerSubscription._pInstance != null && ControllerSubscription._pInstance._pIsPurchased)
        {
            _state = eMergeSlotState.EMPTY;
            _monsterIndex = -1;
            Store();
        }

        RefreshVisuals();
        UpdateIcon(deltaTime);
    }

    // Drop a gift of this type holding a creature of this level into the slot.
    public void CreateGift(eGiftType giftType, int monsterLevel)
    {
        DespawnFieldCreature();
        _giftType = giftType;
        _monsterIndex = monsterLevel;
        _state = eMergeSlotState.GIFT;
        // MergeManager drops the red gift when its ad counter has run out; a red gift given for a
        // video already watched (MergeManager.ShopRewardNom) arrives while the counter still runs.
        _adGiftSealed = (giftType == eGiftType.AD) && MergeManager._pInstance != null && MergeManager._pInstance._pGiftAdCounter <= 0.0f;
        _giftFallCounter = 0.0f;
        _mergeCounter = -1.0f;
        Store();
    }

    // Put the creature into play at a random place near the middle of the field, or keep the one
    // already there (MergeManager calls this again when it is enabled and when it restores).
    public void PutNommieInPlay()
    {
        PutNommieInPlay(RandomFieldPosition());
    }

    // Put the creature into play at this point of the field (a drop on the play area).
    public void PutNommieInPlay(Vector3 position)
    {
        if (!_pHasCreature)
        {
            return;
        }
        _state = eMergeSlotState.INPLAY;
        if (_gameMonster == null || !_gameMonster.activeSelf)
        {
            SpawnFieldCreature(position);
        }
    }

    public void SetReminder(bool on)
    {
        _reminderOn = on;
        if (_reminderObj != null && _reminderObj.activeSelf != on)
        {
            _reminderObj.SetActive(on);
        }
    }
    #endregion

    #region Pointer Events
    public void OnPointerClick(PointerEventData eventData)
    {
        if (_dragging)
        {
            return;
        }
        switch (_state)
        {
            case eMergeSlotState.GIFT:
                OpenGift();
                break;
            case eMergeSlotState.INPLAY:
                ReturnNommieFromPlay();
                break;
            case eMergeSlotState.LOCKED:
                TryUnlockPremiumSlot();
                break;
            case eMergeSlotState.SUBSCRIPTION:
                // The membership offer of the premium shop.
                if (ScreenInRoom._pInstance != null)
                {
                    ScreenInRoom._pInstance.OnBtnVIP();
                }
                break;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        MergeManager mergeManager = MergeManager._pInstance;
        if (mergeManager == null || !_pHasCreature)
        {
            return;
        }
        mergeManager.SetDraggedSlot(name);
        // SetDraggedSlot looks the slot up by name; a clash of names must not drag another slot.
        if (mergeManager._pDraggedSlot != this)
        {
            mergeManager._pDraggedSlot = this;
        }
        mergeManager._pDragging = true;
        _dragging = true;
        SetReminder(false);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!_dragging || _iconImage == null)
        {
            return;
        }
        // The icon follows the finger.
        Vector2 delta = eventData.position - eventData.pressPosition;
        _iconImage.transform.localPosition = _iconRestPos + new Vector3(delta.x, delta.y, 0.0f);
    }

    // Drop comes first, on the slot or area under the finger; the dragged slot ends its drag after.
    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_dragging)
        {
            return;
        }
        _dragging = false;
        if (_iconImage != null)
        {
            _iconImage.transform.localPosition = _iconRestPos;
        }

        MergeManager mergeManager = MergeManager._pInstance;
        if (mergeManager != null)
        {
            mergeManager._pDragging = false;
            if (mergeManager._pDraggedSlot == this)
            {
                mergeManager.ResetDraggedSlot();
            }
        }
    }

    // A creature dragged from another slot is dropped on this one.
    public void OnDrop(PointerEventData eventData)
    {
        MergeManager mergeManager = MergeManager._pInstance;
        if (mergeManager == null)
        {
            return;
        }
        MergeSlot draggedSlot = mergeManager._pDraggedSlot;
        if (draggedSlot == null || draggedSlot == this || !draggedSlot._pHasCreature)
        {
            return;
        }

        switch (_state)
        {
            case eMergeSlotState.EMPTY:
                MoveFrom(draggedSlot);
                break;

            case eMergeSlotState.FULL:
            case eMergeSlotState.INPLAY:
                if (_monsterIndex != draggedSlot._monsterIndex)
                {
                    SwapWith(draggedSlot);
                }
                else if (_monsterIndex < mergeManager.MaxMonsterLevel())
                {
                    MergeFrom(draggedSlot);
                }
                else
                {
                    // Two creatures of the highest level cannot merge.
                    PlaySound("GuiDecline");
                }
                break;

            default:
                // Gifts, locked and subscription slots take nothing.
                PlaySound("GuiDecline");
                break;
        }
    }
    #endregion

    #region Private Functions
    private void OpenGift()
    {
        if (_state != eMergeSlotState.GIFT)
        {
            return;
        }
        if (_giftType == eGiftType.AD && _adGiftSealed)
        {
            OpenAdPresent();
            return;
        }

        _state = eMergeSlotState.FULL;
        _adGiftSealed = false;
        _giftFallCounter = -1.0f;
        _mergeCounter = 0.0f;

        // A gift can hold a level never seen before (the red gift is above the best one).
        ControllerLevel._pInstance.RegisterMonsterLevelSeen(_monsterIndex);

        PlaySound("GameChestOpen");
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
        AutoDeploy();
        Store();
    }

    // The red gift is the ad present: it opens into Screen_NommieChoice, which gives a small
    // creature free or a large one for a video or gems, and the present is gone from the board.
    private void OpenAdPresent()
    {
        Screen_NommieChoice choice = Screen_NommieChoice._pInstance;
        if (choice == null || choice._pIsShowing)
        {
            PlaySound("GuiDecline");
            return;
        }

        PlaySound("GameChestOpen");
        Empty();
        Store();
        Facades<ScreenFacade>.Instance.ShowPopupOverlay(choice);
    }

    private void ReturnNommieFromPlay()
    {
        DespawnFieldCreature();
        _state = eMergeSlotState.FULL;
        PlaySound("GuiSelect");
        Store();
    }

    // Premium slots are bought with gems, in order, so the saved count of unlocked premium slots
    // (GameBoard) always names the unlocked ones.
    private void TryUnlockPremiumSlot()
    {
        GameBoard gameBoard = GameBoard._pInstance;
        if (gameBoard == null || GameData._pInstance == null)
        {
            return;
        }
        if (GameData._pInstance._pUsePlayerLevelFeature && !ControllerPlayerLevel._pInstance._pIsFeatureUnlocked_PremiumSlots)
        {
            PlaySound("GuiDecline");
            return;
        }
        if (_premiumSlotIndex != gameBoard._pPremiumSlotsUnlocked)
        {
            PlaySound("GuiDecline");
            return;
        }

        ulong cost = (ulong)Mathf.Max(0, _cost);
        if (ControllerCurrency._pGems < cost)
        {
            AnalyticsManager.OnGemsLacking(_cost, eEventReasonCurrencyHardSpend.UPGRADES);
            PlaySound("GuiPurchaseFail");
            // The premium shop, on its gems.
            if (ScreenInRoom._pInstance != null)
            {
                ScreenInRoom._pInstance.OnBtnGemPurchase();
            }
            return;
        }

        if (cost > 0)
        {
            ControllerCurrency.GemsRemove(cost, eEventReasonCurrencyHardSpend.UPGRADES);
        }
        gameBoard.IncrementPremiumSlotsUnlocked();
        _state = eMergeSlotState.EMPTY;

        PlaySound("GuiPurchaseSuccess");
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
        Store();
    }

    // Equal levels: the dragged creature goes, this one becomes the next level. A creature in play
    // here stays in play where it was.
    private void MergeFrom(MergeSlot draggedSlot)
    {
        MergeManager mergeManager = MergeManager._pInstance;
        int newLevel = _monsterIndex + 1;
        bool wasInPlay = (_state == eMergeSlotState.INPLAY);
        Vector3 fieldPosition = (_gameMonster != null) ? _gameMonster.transform.position : RandomFieldPosition();

        draggedSlot.Empty();
        DespawnFieldCreature();
        _monsterIndex = newLevel;
        _state = eMergeSlotState.FULL;
        _mergeCounter = 0.0f;
        if (wasInPlay)
        {
            PutNommieInPlay(fieldPosition);
        }
        else
        {
            AutoDeploy();
        }

        mergeManager.IncreaseNomMergeCount(newLevel, 1);
        AnalyticsManager.OnMergeMade();
        ControllerLevel._pInstance.RegisterMonsterLevelSeen(newLevel);

        PlaySound("GuiMerge");
        HapticManager.DoHaptic(eHapticType.LIGHT_IMPACT);
        mergeManager.StoreMergeSlot(draggedSlot);
        mergeManager.StoreMergeSlot(this);
    }

    // Different levels: the two slots exchange their creatures (with their field actors).
    private void SwapWith(MergeSlot otherSlot)
    {
        eMergeSlotState state = _state;
        int level = _monsterIndex;
        ActorLogicBase actor = _gameActor;
        GameObject monster = _gameMonster;

        _state = otherSlot._state;
        _monsterIndex = otherSlot._monsterIndex;
        _gameActor = otherSlot._gameActor;
        _gameMonster = otherSlot._gameMonster;

        otherSlot._state = state;
        otherSlot._monsterIndex = level;
        otherSlot._gameActor = actor;
        otherSlot._gameMonster = monster;

        PlaySound("GuiSelect");
        Store();
        otherSlot.Store();
    }

    // Into an empty slot: the creature (and its field actor) moves here.
    private void MoveFrom(MergeSlot otherSlot)
    {
        _state = otherSlot._state;
        _monsterIndex = otherSlot._monsterIndex;
        _gameActor = otherSlot._gameActor;
        _gameMonster = otherSlot._gameMonster;

        otherSlot._gameActor = null;
        otherSlot._gameMonster = null;
        otherSlot.Empty();

        PlaySound("GuiSelect");
        Store();
        otherSlot.Store();
    }

    private void Empty()
    {
        DespawnFieldCreature();
        _state = eMergeSlotState.EMPTY;
        _monsterIndex = -1;
        _mergeCounter = -1.0f;
        SetReminder(false);
    }

    // With auto-deploy every new creature goes straight into play.
    private void AutoDeploy()
    {
        if (GameData._pInstance != null && GameData._pInstance._pAutoDeployNoms && GameFeaturePermissions.CheckPermission(eFeature.NOM_SEND_TO_PLAY))
        {
            PutNommieInPlay();
        }
    }

    private void SpawnFieldCreature(Vector3 position)
    {
        ActorLogicBase actor = DorreVo.ActorDataBase.CreateActor(MONSTER_PREFAB, position);
        if (actor == null)
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "No field actor for the creature of " + name);
            return;
        }
        actor.transform.parent = ControllerWaves._pMonstersParentTrans;

        ActorDataMonster actorData = actor.GetComponent<ActorDataMonster>();
        if (actorData != null)
        {
            actorData._pLevel = _monsterIndex;
        }
        _gameActor = actor;
        _gameMonster = actor.gameObject;
    }

    private void DespawnFieldCreature()
    {
        if (_gameMonster != null && _gameMonster.activeSelf)
        {
            if (_gameActor != null)
            {
                _gameActor.ReturnActor();
            }
            else
            {
                Destroy(_gameMonster);
            }
        }
        _gameActor = null;
        _gameMonster = null;
    }

    private Vector3 RandomFieldPosition()
    {
        return new Vector3(UnityEngine.Random.Range(-FIELD_SPAWN_RADIUS, FIELD_SPAWN_RADIUS), 0.0f, UnityEngine.Random.Range(-FIELD_SPAWN_RADIUS, FIELD_SPAWN_RADIUS));
    }

    // A premium slot gets its price, and is locked while it is not among the unlocked ones.
    private void ApplyPremiumLock()
    {
        if (_premiumSlotIndex < 0 || GameData._pInstance == null || !GameData._pInstance._pUsePremiumSlots)
        {
            return;
        }
        if (_cost == 0)
        {
            _cost = PremiumSlotCost(_premiumSlotIndex);
        }
        if (_state == eMergeSlotState.EMPTY && GameBoard._pInstance != null && _premiumSlotIndex >= GameBoard._pInstance._pPremiumSlotsUnlocked)
        {
            _state = eMergeSlotState.LOCKED;
        }
    }

    private int PremiumSlotCost(int premiumSlotIndex)
    {
        switch (premiumSlotIndex)
        {
            case 0: return GameData._pInstance._pLockedSlot1;
            case 1: return GameData._pInstance._pLockedSlot2;
            case 2: return GameData._pInstance._pLockedSlot3;
            case 3: return GameData._pInstance._pLockedSlot4;
            case 4: return GameData._pInstance._pLockedSlot5;
        }
        return 0;
    }

    private void Store()
    {
        if (MergeManager._pInstance != null)
        {
            MergeManager._pInstance.StoreMergeSlot(this);
        }
    }

    private void PlaySound(string soundGroup)
    {
        if (SoundFacade._pExists)
        {
            SoundFacade._pInstance.PlayOneShotSFX(soundGroup);
        }
    }

    // Slot sprite, icon, level label and price, set again only when what they show has changed.
    private void RefreshVisuals()
    {
        if (_shownValid && _shownState == _state && _shownLevel == _monsterIndex && _shownGiftType == _giftType && _shownCost == _cost)
        {
            return;
        }
        _shownValid = true;
        _shownState = _state;
        _shownLevel = _monsterIndex;
        _shownGiftType = _giftType;
        _shownCost = _cost;

        MergeManager mergeManager = MergeManager._pInstance;
        GameData gameData = GameData._pInstance;

        if (_slotImage != null && mergeManager != null)
        {
            _slotImage.sprite = SlotSprite(mergeManager);
        }

        Sprite icon = null;
        if (_state == eMergeSlotState.GIFT && mergeManager != null)
        {
            icon = GiftSprite(mergeManager);
        }
        else if (_pHasCreature && gameData != null)
        {
            icon = gameData.GetMonsterIconSprite(_monsterIndex);
        }
        if (_iconImage != null)
        {
            _iconImage.sprite = icon;
            SetShown(_iconImage, icon != null);
        }

        bool showLevel = _pHasCreature && gameData != null;
        if (showLevel)
        {
            if (_levelText != null)
            {
                _levelText.text = (_monsterIndex + 1).ToString();
            }
            if (_levelLabelFG != null)
            {
                _levelLabelFG.color = gameData.GetMonsterColour(_monsterIndex);
            }
            if (_levelLabelBG != null)
            {
                _levelLabelBG.color = gameData.GetMonsterColourBG(_monsterIndex);
            }
        }
        SetShown(_levelText, showLevel);
        SetShown(_levelLabelFG, showLevel);
        SetShown(_levelLabelBG, showLevel);

        bool showCost = (_state == eMergeSlotState.LOCKED);
        if (showCost && _costText != null)
        {
            _costText.text = _cost.ToString();
        }
        SetShown(_costText, showCost);
    }

    private Sprite SlotSprite(MergeManager mergeManager)
    {
        switch (_state)
        {
            case eMergeSlotState.FULL:
            case eMergeSlotState.GIFT:
                return mergeManager._slotFullSprite;
            case eMergeSlotState.INPLAY:
                return mergeManager._slotInPlaySprite;
            case eMergeSlotState.LOCKED:
                return mergeManager._slotLockedSprite;
            case eMergeSlotState.SUBSCRIPTION:
                return mergeManager._slotSubscriptionSprite;
        }
        return mergeManager._slotEmptySprite;
    }

    private Sprite GiftSprite(MergeManager mergeManager)
    {
        switch (_giftType)
        {
            case eGiftType.PURCHASED:
                return mergeManager._giftPurchaseSprite;
            case eGiftType.PREMIUM:
            case eGiftType.LARGE:
                return mergeManager._giftPremiumSprite;
            case eGiftType.MEGA:
                return mergeManager._giftMegaSprite;
            case eGiftType.AD:
                return mergeManager._giftAdSprite;
        }
        return mergeManager._giftSprite;
    }

    // Hides a part of the slot; a part on the slot's own object is disabled instead.
    private void SetShown(Component part, bool shown)
    {
        if (part == null)
        {
            return;
        }
        if (part.gameObject != gameObject)
        {
            if (part.gameObject.activeSelf != shown)
            {
                part.gameObject.SetActive(shown);
            }
        }
        else if (part is Behaviour)
        {
            ((Behaviour)part).enabled = shown;
        }
    }

    // The falling gift and the merge pop play MergeManager's curves on the icon; the reminder
    // wiggles it. A missing curve leaves its value at rest.
    private void UpdateIcon(float deltaTime)
    {
        if (_iconImage == null || _dragging)
        {
            return;
        }
        MergeManager mergeManager = MergeManager._pInstance;
        Vector3 position = _iconRestPos;
        Vector3 scale = Vector3.one;
        float alpha = 1.0f;
        float angle = 0.0f;

        if (_giftFallCounter >= 0.0f && mergeManager != null)
        {
            _giftFallCounter += deltaTime;
            float t = (mergeManager._giftFallTime > 0.0f) ? Mathf.Clamp01(_giftFallCounter / mergeManager._giftFallTime) : 1.0f;
            position.y += Evaluate(mergeManager._giftFallYPosition, t, 0.0f);
            scale = new Vector3(Evaluate(mergeManager._giftFallXScale, t, 1.0f), Evaluate(mergeManager._giftFallYScale, t, 1.0f), 1.0f);
            alpha = Evaluate(mergeManager._giftFallAlpha, t, 1.0f);
            if (t >= 1.0f)
            {
                _giftFallCounter = -1.0f;
            }
        }
        else if (_mergeCounter >= 0.0f && mergeManager != null)
        {
            _mergeCounter += deltaTime;
            float t = (mergeManager._iconMergeTime > 0.0f) ? Mathf.Clamp01(_mergeCounter / mergeManager._iconMergeTime) : 1.0f;
            position.y += Evaluate(mergeManager._iconMergeYPosition, t, 0.0f);
            scale = new Vector3(Evaluate(mergeManager._iconMergeXScale, t, 1.0f), Evaluate(mergeManager._iconMergeYScale, t, 1.0f), 1.0f);
            if (t >= 1.0f)
            {
                _mergeCounter = -1.0f;
            }
        }
        else if (_reminderOn)
        {
            angle = Mathf.Sin(Time.time * REMINDER_WIGGLE_SPEED) * REMINDER_WIGGLE_ANGLE;
        }

        Transform iconTrans = _iconImage.transform;
        iconTrans.localPosition = position;
        iconTrans.localScale = scale;
        iconTrans.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
        Color colour = _iconImage.color;
        if (colour.a != alpha)
        {
            colour.a = alpha;
            _iconImage.color = colour;
        }
    }

    private static float Evaluate(AnimationCurve curve, float t, float restValue)
    {
        return (curve != null) ? curve.Evaluate(t) : restValue;
    }
    #endregion
}
