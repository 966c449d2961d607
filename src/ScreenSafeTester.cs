/*
 * Anchors this object's RectTransform to the screen's safe area, and in the editor can swap the
 * real safe area for a fixed rectangle per simulated device. Update calls Refresh every frame, and
 * ExecuteInEditMode makes that happen in edit mode too. Refresh asks GetSafeArea for the current
 * area and calls ApplySafeArea only when it differs from _lastSafeArea, which ApplySafeArea then
 * records. Awake (in play mode), OnDisable and OnDestroy set the device back to None and refresh,
 * so the panel returns to the real Screen.safeArea.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScreenSafeTester : MonoBehaviour
{
    public enum SimDevice
    {
        None,
        iPhoneX,
        iPhoneXsMax,
        Pixel3XL_LSL,
        Pixel3XL_LSR
    }

    /// <summary>
    /// None, or any run outside the editor, uses Screen.safeArea as reported.
    /// </summary>
    [SerializeField] private SimDevice _device = SimDevice.None;
    private RectTransform _panel;

    private void Awake()
    {
        _panel = GetComponent<RectTransform>();

        if (Application.isEditor && Application.isPlaying && _device != SimDevice.None)
        {
            _device = SimDevice.None;
            Refresh();
        }
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        Rect safeArea = GetSafeArea();

        if (safeArea != _lastSafeArea)
        {
            ApplySafeArea(safeArea);
        }
    }

    Rect GetSafeArea()
    {
        Rect safeArea = Screen.safeArea;
        
        if (Application.isEditor && _device != SimDevice.None)
        {
            Rect rect = new Rect(0, 0, Screen.width, Screen.height);

            // Each table holds fractions of the screen. Index 0 is used when the screen is taller
            // than wide, and index 1 otherwise, including a square screen.
            switch (_device)
            {
                case SimDevice.iPhoneX:
                    if (Screen.height > Screen.width) rect = _iPhoneX[0];
                    else rect = _iPhoneX[1];
                    break;
                case SimDevice.iPhoneXsMax:
                    if (Screen.height > Screen.width) rect = _iPhoneXsMax[0];
                    else rect = _iPhoneXsMax[1];
                    break;
                case SimDevice.Pixel3XL_LSL:
                    if (Screen.height > Screen.width) rect = _pixel3XL_LSL[0];
                    else rect = _pixel3XL_LSL[1];
                    break;
                case SimDevice.Pixel3XL_LSR:
                    if (Screen.height > Screen.width) rect = _pixel3XL_LSR[0];
                    else rect = _pixel3XL_LSR[1];
                    break;
            }

            // Scales the fractional rect to pixels; for example (0.05777027, 0, 0.94222975, 1) on
            // a 1000 x 500 screen gives x 57.77, y 0, width 942.23, height 500.
            safeArea = new Rect(Screen.width * rect.x, Screen.height * rect.y, Screen.width * rect.width,
                Screen.height * rect.height);
        }

        return safeArea;
    }

    void ApplySafeArea(Rect rect)
    {
        _lastSafeArea = rect;

        // Turns the pixel rect back into 0..1 anchors; the example above gives anchorMin (0.0578,
        // 0) and anchorMax (1, 1), so with zero offsets the panel edges sit on the safe area.
        Vector2 anchorMin = rect.position;
        Vector2 anchorMax = rect.position + rect.size;

        anchorMin.x /= Screen.width;
        anchorMin.y /= Screen.height;
        anchorMax.x /= Screen.width;
        anchorMax.y /= Screen.height;

        _panel.anchorMin = anchorMin;
        _panel.anchorMax = anchorMax;

        Debug.LogFormat("New safe area applied to {0}: x={1}, y={2}, w={3}, h={4} on full extents w={5}, h={6}",
            name, rect.x, rect.y, rect.width, rect.height, Screen.width, Screen.height);
    }

    private void OnDestroy()
    {
        _device = SimDevice.None;
        Refresh();
    }

    private void OnDisable()
    {
        _device = SimDevice.None;
        Refresh();
    }

    private Rect[] _iPhoneX = {
        new Rect(0, 0.04187192f, 1, 0.9039409f),
        new Rect(0.054187194f, 0.056f, 0.89162564f, 0.944f)
    };

    private Rect[] _iPhoneXsMax = {
        new Rect(0, 0.03794643f, 1, 0.9129464f),
        new Rect(0.04910714f, 0.050724637f, 0.90178573f, 0.9492754f)
    };

    private Rect[] _pixel3XL_LSL = {
        new Rect(0, 0, 1, 0.94222975f),
        new Rect(0, 0, 0.94222975f, 1)
    };

    private Rect[] _pixel3XL_LSR = {
        new Rect(0, 0, 1, 0.94222975f),
        new Rect(0.05777027f, 0, 0.94222975f, 1)
    };

    /// <summary>
    /// Starts as an empty rect, so the first Refresh with any non-empty safe area always applies
    /// anchors.
    /// </summary>
    private Rect _lastSafeArea = new Rect(0, 0, 0, 0);
}
