using DataBlueprints;
using UnityEngine;

/// <summary>
/// Magician (the magician hat's power): while it runs, the waves conjure their fruit, spawning
/// each through ActorVisualEnemy.StartSpawnProcedure with isMagicianSpell set, as
/// _pSpawnsByMagic tells them.
/// </summary>
public class SpellMagician : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellMagician - ";

    private const string SAVE_KEY = "35B17C02";

    private static SpellMagician _instance;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public static bool _pSpawnsByMagic
    {
        get { return _instance != null && _instance._pIsActive; }
    }

    public SpellMagician()
    {
        // The spell ControllerSpells made last is the one in play.
        _instance = this;
    }
}
