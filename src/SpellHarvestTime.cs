using DataBlueprints;
using UnityEngine;

/// <summary>
/// Harvest time (the farmer hat's power): while it runs, OmNom harvests on his own, sent to the
/// fruit nearest him whenever he is not already on his way somewhere, eating or reminding.
/// </summary>
public class SpellHarvestTime : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "SpellHarvestTime - ";

    private const string SAVE_KEY = "1C83E5F7";

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public override void Update()
    {
        base.Update();

        if (!_pIsActive) { return; }

        OmNomController omNom = OmNomController._pInstance;
        if (omNom == null || omNom._pActorOmNom == null) { return; }

        if (omNom._pHasDestinationSet || omNom._pIsGivingReminder || omNom._pActorOmNom._pIsEatingFruit) { return; }

        ActorLogicEnemy fruit;
        ActorDataEnemy.GetNearestEnemyToPos(omNom._pActorOmNom._pPosition, out fruit);
        if (fruit == null) { return; }

        // Forced, as the spell sends him, not a tap: no flag cooldown or permission applies. The
        // destination also makes that fruit his target.
        omNom.SetOmNomDestinationPosition(fruit._pPosition, true);
    }
}
