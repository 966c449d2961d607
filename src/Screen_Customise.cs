/*
 * Shows the hat customisation screen. On show it hides every hat preview, previews the
 * controller's current hat if there is one, and rebuilds the hat slots from the controller's hat
 * array. SetUIHat turns on the preview object whose index equals the hat's type and fills in the
 * localised name and description. It also refreshes the slots unless the call is only a preview.
 * Closing waits for the close button animation before ending the flow. Tapping the character
 * cycles the animator through misc animation ids.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class Screen_Customise : ScreenBaseProject
{
    private const string DEBUG_LOG_PREFIX = "[Screen_Customise] ";

    private static Screen_Customise _instance = null;

    [SerializeField]
    private CanvasGroup _containerCanvasGroup = null;
    [SerializeField]
    private Animation _closeButtonAnim = null;
    [SerializeField]
    private GameObject _customSlotPrefab = null;
    [SerializeField]
    private RectTransform _slotContentRect = null;
    [SerializeField]
    private TMP_Text _hatNameText = null;
    [SerializeField]
    private TMP_Text _hatDescriptionText = null;
    [SerializeField]
    private GameObject[] _hatsUIObjs = null;
    [SerializeField]
    private RectTransform _closeButton = null;
    [SerializeField]
    private Animator _animator = null;
    [SerializeField]
    private GameObject _lockIcon = null;

    /// <summary>
    /// Set on each showing and cleared on the first close press, so a close runs at most once per
    /// showing.
    /// </summary>
    private bool _canCloseScreen = false;
    /// <summary>
    /// Slot components in display order (new, then normal, then locked); the leading slot built
    /// with a null hat is not included.
    /// </summary>
    private List<CustomSlot> _customSlots = new List<CustomSlot>();
    private int _currentAnimIndex = 0;
    /// <summary>
    /// Only the array's length is used, so the misc id cycles through 0 to 6.
    /// </summary>
    private int[] _animationIds = new int[] { 0, 1, 2, 3, 4, 5, 6 };

    public static Screen_Customise _pInstance
    {
        get { return _instance; }
    }

    public TMP_Text _pHatNameText
    {
        get { return _hatNameText; }
    }

    public TMP_Text _pHatDescriptionText
    {
        get { return _hatDescriptionText; }
    }

    protected override void Awake()
    {
        base.Awake();

        _instance = this;
    }

    protected override void OnShowScreen()
    {
        base.OnShowScreen();

        _canCloseScreen = true;

        if (_closeButton != null)
        {
            _closeButton.localScale = Vector3.one;
        }

        // Leaves every preview hidden when there is no current hat.
        RemoveAllHats();

        if (OmNomController._pInstance?.GetCurrentHat() != null)
        {
            SetUIHat(OmNomController._pInstance?.GetCurrentHat());
        }

        // SetUIHat above refreshes the slot list left from the previous showing, because the list
        // is only rebuilt here afterwards.
        CreateButtons();
    }

    public void RemoveAllHats()
    {
        foreach (GameObject uiObj in _hatsUIObjs)
        {
            uiObj.SetActive(false);
        }
    }

    public void SetUIHat(Hat hat, bool isPreview = false)
    {
        RemoveAllHats();

        for (int i = 0; i < _hatsUIObjs.Length; i++)
        {
            // The hat's type cast to int is the index, so a type with value 2 turns on the third
            // object; if no index matches, every preview stays hidden and the texts keep their old
            // values.
            if (i == (int)(hat._pType))
            {
                _hatsUIObjs[i].SetActive(true);

                if (_hatNameText != null)
                {
                    _hatNameText.text = "'" + LocalisationFacade.Instance?.GetString(hat._pNameNode) + "'";
                }
                if (_hatDescriptionText != null)
                {
                    _hatDescriptionText.text = LocalisationFacade.Instance?.GetString(hat._pDescriptionNode);
                }
            }
        }

        // The lock icon shows only for previews, and previews also skip refreshing the slots.
        _lockIcon.SetActive(isPreview);

        if (isPreview == false)
        {
            RefreshButtons();
        }
    }

    private void RefreshButtons()
    {
        if (_customSlots == null) return;

        if (_customSlots.Count == 0)
        {
            return;
        }

        foreach (CustomSlot slot in _customSlots)
        {
            slot.Refresh();
        }
    }

    public void CreateButtons()
    {
        if (OmNomController._pInstance == null)
        {
            return;
        }

        if (_slotContentRect != null)
        {
            if (_slotContentRect.childCount > 0)
            {
                foreach (Transform transform in _slotContentRect)
                {
                    // Destroy takes effect at the end of the frame, so the old children are still
                    // present while the new slots are added.
                    Destroy(transform.gameObject);
                }
            }

            _customSlots = new List<CustomSlot>();

            var hats = OmNomController._pInstance._pHats;

            List<CustomSlot> newHats = new List<CustomSlot>();
            List<CustomSlot> normalHats = new List<CustomSlot>();
            List<CustomSlot> lockedHats = new List<CustomSlot>();

            if (hats != null)
            {
                // This first slot is built with a null hat and the flag true. It is never added to
                // _customSlots, so it stays first and is not refreshed.
                GameObject obj = Instantiate(_customSlotPrefab, _slotContentRect);
                obj.GetComponent<RectTransform>().localScale = Vector3.one;
                CustomSlot slot = obj.GetComponent<CustomSlot>();
                slot.SetUp(null, true);

                for (int i = 0; i < hats.Length; i++)
                {
                    obj = Instantiate(_customSlotPrefab, _slotContentRect);
                    obj.GetComponent<RectTransform>().localScale = Vector3.one;
                    slot = obj.GetComponent<CustomSlot>();
                    slot.SetUp(hats[i], false);

                    if (slot._isNew == true)
                    {
                        newHats.Add(slot);
                    }

                    if (slot._isNew == false && slot._isLocked == false)
                    {
                        normalHats.Add(slot);
                    }

                    if (slot._isLocked)
                    {
                        lockedHats.Add(slot);
                    }
                }

                foreach (CustomSlot newSlot in newHats)
                {
                    _customSlots.Add(newSlot);
                }
                foreach (CustomSlot normalSlot in normalHats)
                {
                    _customSlots.Add(normalSlot);
                }
                foreach (CustomSlot lockedSlot in lockedHats)
                {
                    _customSlots.Add(lockedSlot);
                }

                // Moving each listed slot to the end in list order fixes the final order. For
                // example, hats A (locked), B (new) and C (normal) end up as the null-hat slot,
                // then B, C, A.
                foreach (CustomSlot slotF in _customSlots)
                {
                    slotF.transform.SetAsLastSibling();
                }
            }
        }
    }

    protected override void Update()
    {
        base.Update();
    }

    public void OnClosePressed()
    {
        if (_canCloseScreen == false)
        {
            return;
        }

        _canCloseScreen = false;

        if (_closeButtonAnim != null)
        {
            _closeButtonAnim.Rewind();
            _closeButtonAnim.Play();

            // Invoke calls the method by name after the clip's length in seconds, so the flow ends
            // only when the button animation has finished.
            Invoke("CloseScreenWithDelay", _closeButtonAnim.clip.length);
        }
        else
        {
            CloseScreenWithDelay();
        }
    }

    private void CloseScreenWithDelay()
    {
        EndFlow();
    }

    /// <summary>
    /// Blanks both texts, hides every preview and refreshes the slots, leaving no hat selected in
    /// the display.
    /// </summary>
    public void ClearUI()
    {
        if (_hatNameText != null)
        {
            _hatNameText.text = string.Empty;
        }
        if (_hatDescriptionText != null)
        {
            _hatDescriptionText.text = string.Empty;
        }

        RemoveAllHats();

        RefreshButtons();
    }
    // Provides animator the current animation id and sends a misc animation trigger.
    public void OnTapOmNom()
    {
        if (_animator != null)
        {
            // Layer 7 gets full weight before the trigger so that the misc animation on that layer
            // is visible.
            _animator.SetLayerWeight(7, 1f);
            _animator.SetInteger("MiscId", _currentAnimIndex);
            _animator.SetTrigger("Misc");

            // Advances and wraps the id, so after id 6 the next tap uses 0.
            ++_currentAnimIndex;
            _currentAnimIndex %= _animationIds.Length;
        }
    }
}
