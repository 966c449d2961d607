using UnityEngine;

/// <summary>
/// One themed background of the merge panel. ScreenInRoom sets the wanted alpha when the
/// environment theme changes (1 for the matching theme, 0 for the others) and the background
/// fades towards it on its own.
/// </summary>
public class MergePanelBackground : MonoBehaviour
{
    [SerializeField] private eEnviroTheme _theme;
    [SerializeField] private CanvasGroup _canvasGroup;
    // Alpha change per second, so a full fade takes half a second.
    [SerializeField] private float _fadeSpeed = 2.0f;

    private float _wantedAlpha;

    public eEnviroTheme _pTheme { get { return _theme; } }
    public float _pWantedAlpha
    {
        get { return _wantedAlpha; }
        set { _wantedAlpha = Mathf.Clamp01(value); }
    }

    void Awake()
    {
        if (_canvasGroup == null)
        {
            _canvasGroup = GetComponent<CanvasGroup>();
        }
        // ScreenInRoom starts on the default theme and only sets alphas when the theme changes, so
        // the background of the default theme starts shown and the others hidden.
        _wantedAlpha = (_theme == default(eEnviroTheme)) ? 1.0f : 0.0f;
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = _wantedAlpha;
        }
    }

    void Update()
    {
        if (_canvasGroup == null || _canvasGroup.alpha == _wantedAlpha)
        {
            return;
        }
        _canvasGroup.alpha = Mathf.MoveTowards(_canvasGroup.alpha, _wantedAlpha, _fadeSpeed * Time.deltaTime);
    }
}
