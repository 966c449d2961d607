// Plain stand-in for the Unity engine's UI (UnityEngine.UI): graphics, buttons, sliders, scroll views and layout groups holding their values.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float _fillAmount = 1f;
        public Sprite sprite { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f) };
        public bool IsInteractable() => interactable;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        // A click reaches the listeners only while the button is active, enabled and interactable, as on the device.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // eventData is ignored here, so any pointer button clicks; Unity's Button reacts only
            // to the left button.
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        float _min, _max = 1f, _value;

        public float minValue { get => _min; set { _min = value; this.value = _value; } }
        public float maxValue { get => _max; set { _max = value; this.value = _value; } }
        /// <summary>
        /// Setting the value fires no change event here, unlike Unity's Slider, which invokes
        /// onValueChanged.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp(value, _min, _max); }

        public float normalizedValue
        {
            get => _max == _min ? 0f : (_value - _min) / (_max - _min);
            set => this.value = _min + (_max - _min) * Mathf.Clamp01(value);
        }
    }

    public class ScrollRect : UIBehaviour
    {
        RectTransform _viewport;

        public RectTransform viewport { get => _viewport != null ? _viewport : transform as RectTransform; set => _viewport = value; }
        public Vector2 velocity { get; set; }
        public float verticalNormalizedPosition { get; set; }

        // The game's lists scroll vertically only.
        public Vector2 normalizedPosition
        {
            get => new Vector2(0f, verticalNormalizedPosition);
            // The x of the given vector is dropped here; Unity's ScrollRect also sets the
            // horizontal position from it.
            set => verticalNormalizedPosition = value.y;
        }

        public void StopMovement() => velocity = Vector2.zero;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
    }

    public class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Does nothing in this stub; Unity rebuilds the layout under the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
