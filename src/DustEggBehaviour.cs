/*
 * Shows an egg's crafting progress: each of three click counts sets the strength of one colour
 * tint on a renderer, and each matching dust particle system plays for a short time after PlayFX
 * is called. The click setters rebuild the material property block right away, and Update counts
 * the three effect timers down and starts or stops the particles to match.
 */
using UnityEngine;

public class DustEggBehaviour : MonoBehaviour
{
    /// <summary>
    /// Tint multipliers for zero clicks and for a finished count.
    /// </summary>
    private const float SATURATION_MIN = 0.3f;
    private const float SATURATION_MAX = 4f;

    [SerializeField] private ParticleSystem _pfxDustL;
    [SerializeField] private ParticleSystem _pfxDustH;
    [SerializeField] private ParticleSystem _pfxDustS;
    [SerializeField] private Color _colorLove;
    [SerializeField] private Color _colorHappiness;
    [SerializeField] private Color _colorSilliness;

    [SerializeField] private Renderer _renderer;

    private int _clicksL;
    private int _clicksH;
    private int _clicksS;

    /// <summary>
    /// Each setter pushes the new tint straight to the renderer, so this can be set before Start
    /// runs.
    /// </summary>
    public int _pClicksL
    {
        get { return _clicksL; }
        set { _clicksL = value; UpdateMaterialProperties(); }
    }
    public int _pClicksH
    {
        get { return _clicksH; }
        set { _clicksH = value; UpdateMaterialProperties(); }
    }
    public int _pClicksS
    {
        get { return _clicksS; }
        set { _clicksS = value; UpdateMaterialProperties(); }
    }

    float _fxTimerL;
    float _fxTimerH;
    float _fxTimerS;

    /// <summary>
    /// Write-only, so other code can restart an effect but can't read how much of it is left.
    /// </summary>
    public float _pFxTimerL { set { _fxTimerL = value; } }
    public float _pFxTimerH { set { _fxTimerH = value; } }
    public float _pFxTimerS { set { _fxTimerS = value; } }

    MaterialPropertyBlock _mpb;

    void Start()
    {
        // Clears any particles that are already there, while the stops in Update let existing
        // particles die out.
        _pfxDustL?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        _pfxDustH?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        _pfxDustS?.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        _fxTimerL = 0f;
        _fxTimerH = 0f;
        _fxTimerS = 0f;

        UpdateMaterialProperties();
    }

    void Update()
    {
        // Timers are clamped at 0, so a stopped effect can't build up negative time.
        _fxTimerL = Mathf.Max(_fxTimerL - Time.deltaTime, 0f);
        _fxTimerH = Mathf.Max(_fxTimerH - Time.deltaTime, 0f);
        _fxTimerS = Mathf.Max(_fxTimerS - Time.deltaTime, 0f);

        if (_pfxDustL != null)
        {
            if (_fxTimerL <= 0f)
            {
                _pfxDustL?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (!_pfxDustL.isPlaying)
            {
                _pfxDustL.Play();
            }
        }

        if (_pfxDustH != null)
        {
            if (_fxTimerH <= 0f)
            {
                _pfxDustH?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (!_pfxDustH.isPlaying)
            {
                _pfxDustH.Play();
            }
        }

        if (_pfxDustS != null)
        {
            if (_fxTimerS <= 0f)
            {
                _pfxDustS?.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else if (!_pfxDustS.isPlaying)
            {
                _pfxDustS.Play();
            }
        }
    }

    /// <summary>
    /// Each call plays that dust for 0.1 seconds, so the effect keeps going only while calls come
    /// in less than 0.1 seconds apart; an ingredient not in the switch does nothing.
    /// </summary>
    public void PlayFX(Hatchery.Egg.eCraftingIngredient ingredient)
    {
        switch (ingredient)
        {
            case Hatchery.Egg.eCraftingIngredient.LOVE:
                _pFxTimerL = 0.1f;
                break;
            case Hatchery.Egg.eCraftingIngredient.HAPPINESS:
                _pFxTimerH = 0.1f;
                break;
            case Hatchery.Egg.eCraftingIngredient.SILLINESS:
                _pFxTimerS = 0.1f;
                break;
        }
    }

    void UpdateMaterialProperties()
    {
        // Mathf.Lerp clamps its factor to 0..1: with 10 clicks to finish, 5 clicks gives 0.3 + 0.5
        // × 3.7 = 2.15, and 12 clicks stays at 4.
        float lerpL = Mathf.Lerp(SATURATION_MIN, SATURATION_MAX, (float)_clicksL / GameData._pInstance._pEggMakerClicksToFinish);
        float lerpH = Mathf.Lerp(SATURATION_MIN, SATURATION_MAX, (float)_clicksH / GameData._pInstance._pEggMakerClicksToFinish);
        float lerpS = Mathf.Lerp(SATURATION_MIN, SATURATION_MAX, (float)_clicksS / GameData._pInstance._pEggMakerClicksToFinish);

        // Created on first use, because the click setters can run before Start.
        if (_mpb == null)
        {
            _mpb = new MaterialPropertyBlock();
        }

        // Multiplying a Color by a float scales alpha as well as RGB, so the tint's alpha grows
        // with the click count too.
        _mpb.SetColor("_RedChannelTint", _colorLove * lerpL);
        _mpb.SetColor("_GreenChannelTint", _colorHappiness * lerpH);
        _mpb.SetColor("_BlueChannelTint", _colorSilliness * lerpS);
        _renderer.SetPropertyBlock(_mpb);
    }
}
