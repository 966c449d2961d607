using System;
using UnityEngine;

/// <summary>
/// A fruit (or boss) on the field: it stands where it grew, takes damage from the creatures and the
/// hero, and dies when its health runs out. Its death pays out the gold gathered on the field and
/// is counted; a boss's death is announced through _OnBossKilled.
/// </summary>
[RequireComponent(typeof(ActorDataEnemy))]
public class ActorLogicEnemy : ActorLogicCharacter
{
	/// <summary>
	/// Time from death to leaving the field, for the death effects.
	/// </summary>
	private const float TIME_DEATH_TO_RETURN = 0.5f;

	/// <summary>
	/// Coin icons flying to the counter when a death pays out gold.
	/// </summary>
	private const int NUM_UI_COINS_ON_DEATH = 3;

	/// <summary>
	/// A boss was killed; the argument is the id of the actor that dealt the last blow.
	/// </summary>
	public static Action<int> _OnBossKilled;

	/// <summary>
	/// Any enemy was killed (boss or not), with the killer's actor id.
	/// </summary>
	public static Action<ActorLogicEnemy, int> _OnEnemyKilled;

	private ActorDataEnemy _actorDataEnemy;
	private float _health;
	private bool _isMarkedForOmNom;

	public ActorDataEnemy _pActorDataEnemy
	{
		get { return _actorDataEnemy; }
	}

	public override bool _pIsEnemy
	{
		get { return true; }
	}

	/// <summary>
	/// Not while it is still appearing (its spawn move holds it).
	/// </summary>
	public override bool _pIsTargetable
	{
		get
		{
			if (_pIsAlive == false)
			{
				return false;
			}
			return _pMovementSystem == null || _pMovementSystem._pMoveControllingMovement == false;
		}
	}

	public bool _pIsBoss
	{
		get { return _actorDataEnemy != null && _actorDataEnemy._pIsBoss; }
	}

	public float _pHealth
	{
		get { return _health; }
	}

	public float _pHealthNormalised
	{
		get
		{
			if (_actorDataEnemy == null || _actorDataEnemy._pHealthMax <= 0.0f)
			{
				return 0.0f;
			}
			return Mathf.Clamp01(_health / _actorDataEnemy._pHealthMax);
		}
	}

	/// <summary>
	/// Set while the hero has picked this fruit, so the player's tap and its auto mode agree.
	/// </summary>
	public bool _pIsMarkedForOmNom
	{
		get { return _isMarkedForOmNom; }
		set { _isMarkedForOmNom = value; }
	}

	protected override void Awake()
	{
		base.Awake();

		_actorDataEnemy = GetComponent<ActorDataEnemy>();
	}

	/// <summary>
	/// Gives a fruit (or boss) just put in play its health and kind.
	/// </summary>
	public void SetUpEnemy(float health, bool isBoss, int enemyType)
	{
		if (_actorDataEnemy == null)
		{
			_actorDataEnemy = GetComponent<ActorDataEnemy>();
		}

		_actorDataEnemy._pIsBoss = isBoss;
		_actorDataEnemy._pEnemyType = enemyType;
		_actorDataEnemy._pHealthMax = health;
		_health = _actorDataEnemy._pHealthMax;
		_isMarkedForOmNom = false;
	}

	public override void InitialiseActor()
	{
		base.InitialiseActor();

		_isMarkedForOmNom = false;
		if (_actorDataEnemy != null)
		{
			_health = _actorDataEnemy._pHealthMax;
		}
	}

	public override void ReturnActor()
	{
		_isMarkedForOmNom = false;

		base.ReturnActor();
	}

	public override void ApplyDamage(float amount, Vector3 pos, Vector3 normal, int damageType, int damagerId)
	{
		if (_pIsAlive == false || amount <= 0.0f)
		{
			return;
		}

		_health = Mathf.Max(_health - amount, 0.0f);

		// The killing hit kills before the visual shows the hit, so it plays only the death sound.
		if (_health <= 0.0f)
		{
			Kill(damageType, damagerId);
		}
	}

	/// <summary>
	/// Dies at once: pays out, is counted, and leaves the field shortly after.
	/// </summary>
	public void Kill(int damageType = 0, int killerId = -1)
	{
		if (_pIsAlive == false)
		{
			return;
		}

		MarkDead();
		Die(damageType, killerId);
	}

	private void Die(int damageType, int killerId)
	{
		_health = 0.0f;
		StopAllMovement();

		if (_actorVisualCharacter != null)
		{
			_actorVisualCharacter.OnDeath(false, damageType, killerId);
		}

		CollectFieldGold();

		if (GameBoard._pInstance != null)
		{
			GameBoard._pInstance._pFruitsEaten += 1;
			if (_pIsBoss)
			{
				GameBoard._pInstance._pBossesKilled += 1;
			}
		}

		if (_OnEnemyKilled != null)
		{
			_OnEnemyKilled(this, killerId);
		}

		if (_pIsBoss && _OnBossKilled != null)
		{
			_OnBossKilled(killerId);
		}

		Invoke(nameof(ReturnActor), TIME_DEATH_TO_RETURN);
	}

	/// <summary>
	/// Leaves the field without dying (a boss escaping): no reward, no count.
	/// </summary>
	public void Leave()
	{
		if (_pIsInUse == false)
		{
			return;
		}

		MarkDead();
		ReturnActor();
	}

	/// <summary>
	/// The gold the creatures and the hero have gathered since the last fruit fell is paid out by
	/// this one.
	/// </summary>
	private void CollectFieldGold()
	{
		ControllerEarningsPerSecond earnings = ControllerEarningsPerSecond._pInstance;
		if (earnings == null)
		{
			return;
		}

		double gold = earnings._pStoredGold;
		earnings.ResetGoldTotals();
		earnings._pOmnomTotalGold = 0;

		if (gold <= 0)
		{
			return;
		}

		ControllerCurrency.CoinsAdd(gold, eEventReasonCurrencySoftGain.GAMEPLAY, eEventCurrencyType.FREE);

		if (ScreenInRoom._pInstance != null && Camera.main != null)
		{
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, _pTargetPos);
			for (int i = 0; i < NUM_UI_COINS_ON_DEATH; i++)
			{
				ScreenInRoom._pInstance.CreateUIReward(screenPos, ScreenInRoom.eUIRewardType.COINS, ScreenInRoom.eUIRewardMovement.EXPLODE);
			}
		}
	}
}
