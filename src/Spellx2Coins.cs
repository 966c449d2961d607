using DataBlueprints;
using UnityEngine;

/// <summary>
/// Double coins: while it runs, gold per second counts double. The extra gold, at the current gold
/// per second rate, is paid once a second and when the spell runs out; the monsters glow gold for
/// its time and ControllerSpells shows the coins reward banner on the cast.
/// </summary>
public class Spellx2Coins : SpellTimed
{
    private const string DEBUG_LOG_PREFIX = "Spellx2Coins - ";
    private const string NAME_BPPARAM_MULTI_COINS = "MultiplierCoins";

    private const string SAVE_KEY = "2D1F0A37";

    private const float TIME_BETWEEN_PAYMENTS = 1f;

    private float   _multiplierCoins = 2f;
    private double  _goldOwed;
    private float   _timerPayment;

    protected override string _pSaveKey { get { return SAVE_KEY; } }

    public override void Update()
    {
        if (_pIsActive && ControllerEarningsPerSecond._pInstance != null)
        {
            // Only the time the spell still had to run counts, so the last frame adds no more.
            float time = Mathf.Min(Time.deltaTime, _timerActive);
            _goldOwed += ControllerEarningsPerSecond._pInstance._pGoldGatheredPerSecToDisplay * (_multiplierCoins - 1f) * time;
        }

        // Pays what is left when the spell runs out (OnTimedSpellFinished).
        base.Update();

        if (_pIsActive)
        {
            _timerPayment += Time.deltaTime;
            if (_timerPayment >= TIME_BETWEEN_PAYMENTS)
            {
                _timerPayment -= TIME_BETWEEN_PAYMENTS;
                PayGoldOwed();
            }
        }
    }

    public override void Cast(object[] data)
    {
        if (!_pCanBeCast) { return; }

        base.Cast(data);

        _goldOwed = 0;
        _timerPayment = 0f;

        // The monsters' gold glow follows the shared double-gold timer (ActorVisualMonster), which
        // stacks. It is only fed while something listens for its end, as ControllerUpgrades calls
        // that listener unchecked.
        if (ControllerUpgrades.instance != null && ControllerUpgrades.instance._OnDoubleCoinBuffFinished != null)
        {
            ControllerUpgrades._pDoubleGoldDuration += _timeActive;
        }
    }

    protected override void OnTimedSpellFinished()
    {
        PayGoldOwed();

        base.OnTimedSpellFinished();
    }

    protected override void InitialiseDataFromBp()
    {
        if (_bp == null) { return; }

        base.InitialiseDataFromBp();

        if (!_bp.TryGetFloat(NAME_BPPARAM_MULTI_COINS, out _multiplierCoins))
        {
            Debug.LogWarning(DEBUG_LOG_PREFIX + "param " + NAME_BPPARAM_MULTI_COINS + " missing from bp " + _bp._pName);
            _multiplierCoins = 2f;
        }
    }

    private void PayGoldOwed()
    {
        if (_goldOwed > 0)
        {
            ControllerCurrency.CoinsAdd(_goldOwed, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);
        }

        _goldOwed = 0;
    }
}
