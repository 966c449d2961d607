using DataBlueprints;
using UnityEngine;

/// <summary>
/// Spawn rate: while it runs, the enemy waves spawn faster by the blueprint's multiplier, which
/// the waves read through _pSpawnRateMultiplier.
/// </summary>
public class SpellSpawnRate : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellSpawnRate - ";
    private const string NAME_BPPARAM_MULTI_SPAWN_RATE = "MultiplierSpawnRate";

    private const string SAVE_KEY = "1E6B02C9";

    private static SpellSpawnRate _instance;

    private float _multiplierSpawnRate = 2f;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    /// <summary>
    /// How many times faster enemies spawn: the multiplier while the spell runs, 1 otherwise.
    /// </summary>
    public static float _pSpawnRateMultiplier
    {
        get
        {
            if (_instance == null || !_instance._pIsActive) { return 1f; }
            return _instance._multiplierSpawnRate;
        }
    }

    public SpellSpawnRate()
    {
        // The spell ControllerSpells made last is the one in play.
        _instance = this;
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_MULTI_SPAWN_RATE, out _multiplierSpawnRate))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_SPAWN_RATE + " missing from bp " + _bp._pName);
            _multiplierSpawnRate = 2f;
        }
    }
}
