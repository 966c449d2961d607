using DataBlueprints;
using UnityEngine;

/// <summary>
/// Fruit party (the fruit hat's power): while it runs, each wave spawn brings the blueprint's
/// multiple of fruit, which the waves read through _pSpawnCountMultiplier.
/// </summary>
public class SpellFruitParty : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellFruitParty - ";
    private const string NAME_BPPARAM_MULTI_SPAWN_COUNT = "MultiplierSpawnCount";

    private const string SAVE_KEY = "2B5A9D41";

    private static SpellFruitParty _instance;

    private float _multiplierSpawnCount = 2f;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    /// <summary>
    /// How many fruit come for each one a wave spawns: the multiplier while the spell runs, 1
    /// otherwise.
    /// </summary>
    public static float _pSpawnCountMultiplier
    {
        get
        {
            if (_instance == null || !_instance._pIsActive) { return 1f; }
            return _instance._multiplierSpawnCount;
        }
    }

    public SpellFruitParty()
    {
        // The spell ControllerSpells made last is the one in play.
        _instance = this;
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_MULTI_SPAWN_COUNT, out _multiplierSpawnCount))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_SPAWN_COUNT + " missing from bp " + _bp._pName);
            _multiplierSpawnCount = 2f;
        }
    }
}
