/*
 * Models one battle unit whose stats come from WorldStats by type, with an upgrade replacing them
 * when one is set. Attack builds damage step by step and passes it to the target's ReceiveDamages.
 * That method rolls evasion, applies the received-damage modifiers, and may start Berserk, which
 * Heal can end again. Movement changes the screen position and derives the map cell from it, then
 * notifies OnMapPositionChanged. InitRandomGenerator must run before any critical or evasion roll.
 * Reset prepares a troop for reuse. TroopBulk pairs a troop type with a count, stored as
 * "type;amount".
 */
using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;

namespace SOLNOZO.Model
{
  public class Troop : IAttackable, IAttacker
  {
    /// <summary>
    /// Reported through AbilityActivatedEvent and AbilityCanceledEvent. In the code shown, Critical
    /// is raised in Attack and Evasion in ReceiveDamages.
    /// </summary>
    public enum RandomAbility
    {
      Evasion,
      Critical,
      Roar,
      Berserk,
      BloodRage
    }

    /// <summary>
    /// The handler receives the previous cell. The new cell is read with GetMapPosition.
    /// </summary>
    public delegate void MapPositionChangedDelegate(Troop troop, int oldX, int oldY);

    public MapPositionChangedDelegate OnMapPositionChanged;

    public int type;
    protected global::TroopUpgrade upgrade;

    // screenPosition and mapPosition should match at pretty much all times
    public Vector3 screenPosition;
    /// <summary>
    /// Recomputed from the screen position by UpdateMapPosition and starts at (0,0).
    /// </summary>
    protected Point m_mapPosition = new Point(0, 0);

    public Vector3 landingPosition;

    public int hp;

    public bool isFlying;
    public bool isFalling;

    protected Int16 direction;

    protected TroopStats stats;
    protected TroopEffectManager effects;
    public bool cancelEvasion;
    /// <summary>
    /// Damage already applied by radiation during the frame stored in
    /// radiationZoneTimestampInFrames. A timestamp of -1 means no radiation hit yet.
    /// </summary>
    protected int radiationZoneLastDamage;
    protected long radiationZoneTimestampInFrames = -1;

    /// <summary>
    /// One generator per RandType, indexed by (int)RandType, so randTypes must equal the number of
    /// RandType values.
    /// </summary>
    protected System.Random[] randGen;
    private const int randTypes = 3;
    public enum RandType { General, Evasion, Critical }

    public Vector3 positionUsedNextToTarget;
    public Point m_battleContextGridCell = new Point(-1, -1);

    public bool isDefender;
    public int ID;

    public Troop(int type)
    {
      this.type = type;

      var worldStats = WorldStats.GetInstance();
      stats = worldStats.GetTroopStats(type);
      // Computed before effects exists, from the base stats, because no upgrade is set yet.
      hp = GetMaxHP();

      isFlying = stats != null ? stats.IsFlying() : false;

      effects = new TroopEffectManager(this);
      // Effects take the strength of the Courage and Enforce buffs from those troop types' own
      // stats.
      effects.CourageShootingSpeed = worldStats.GetTroopStats(TroopType.Courage).GetWeaponSpeed();
      effects.EnforceReceiveDamage = worldStats.GetTroopStats(TroopType.Enforce).GetDamageMultiplicator();
    }

    #region Events

    //Damaged
    public event OnDamageReceivedHandler DamageReceivedEvent;
    //Ability activated
    public event OnRandomAbilityHandler AbilityActivatedEvent;
    //Ability canceled
    public event OnRandomAbilityHandler AbilityCanceledEvent;
    //Healed
    public event OnHealedHandler HealedEvent;
    //Immobilize
    public event OnImmobilizeHandler ImmobilizeEvent;

    #endregion

    public void SetUpgrade(global::TroopUpgrade upgrade)
    {
      this.upgrade = upgrade;
      // Setting an upgrade also refills hp to the upgraded maximum.
      hp = GetMaxHP();
    }

    public string GetName()
    {
      return (stats == null) ? string.Empty : stats.GetName();
    }

    public int GetWeaponSpriteIndex()
    {
      return (stats == null) ? -1 : stats.GetWeaponResourceIndex();
    }

    public virtual int GetMaxHP()
    {
      // Upgrade values replace the base stats rather than adding to them. The same pattern is used
      // by the other upgrade-aware getters.
      return upgrade == null ? stats.GetMaxHP() : upgrade.GetMaxHPWithUpgrade();
    }

    public int GetSize()
    {
      return (stats == null) ? 0 : stats.GetSize();
    }

    public int GetWalkingSpeed()
    {
      // Converts the stat to units per frame and truncates. For example, a stat of 40 over 8
      // frames gives 5.
      return (int)((upgrade == null ? stats.GetWalkingSpeed() : upgrade.GetWalkingSpeedWithUpgrade()) / WorldStats.FRAME_NUMBER_FOR_800MS);
    }

    /// <summary>
    /// Returns an interval in frames: base seconds × effect modifier × frames per second. For
    /// example, 1.5 × 0.8 × 30 gives 36. While immobilized, it returns currentFrame + 1 instead.
    /// </summary>
    public int GetShootingSpeed(int currentFrame)
    {
      if (!effects.IsActive(TroopEffectType.Immobilize))
      {
        float baseShootingSpeed = GetBaseShootingSpeed();
        baseShootingSpeed *= effects.GetShootingSpeedMod(currentFrame);
        return (int)(baseShootingSpeed * WorldStats.FRAME_NUMBER_FOR_1000MS);
      }
      return currentFrame + 1;
    }

    protected virtual float GetBaseShootingSpeed()
    {
      return upgrade == null ? stats.GetShootingSpeed() : upgrade.GetAttackSpeedWithUpgrade();
    }

    public int GetShootingRange()
    {
      return (stats == null) ? 0 : stats.GetShootingRange();
    }

    public int GetShootingStartingHeight()
    {
      return (stats == null) ? 0 : stats.GetShootingStartingHeight();
    }

    public int GetShootingMaxHeight()
    {
      return (stats == null) ? 0 : stats.GetShootingMaxHeight();
    }

    public float GetWeaponSpeed()
    {
      return (stats == null) ? 0 : stats.GetWeaponSpeed();
    }

    public virtual int GetShootingDamages()
    {
      return upgrade == null ? stats.GetShootingDamages() : upgrade.GetDamageWithUpgrade();
    }

    public int GetDamageRange()
    { 
      return upgrade == null ? stats.GetDamageRange() : upgrade.GetDamageRangeWithUpgrade();
    }

    public float GetDamageMultiplicator()
    {
      return upgrade == null ? stats.GetDamageMultiplicator() : upgrade.GetDamageMultiplicatorWithUpgrade();
    }

    public Int16 GetImpactEffect()
    {
      return (stats == null) ? (Int16)0 : stats.GetImpactEffect();
    }

    public float GetImpactShakeTime()
    {
      return (stats == null) ? 0 : stats.GetImpactShakeTime();
    }

    public bool IsFlying()
    {
      return (stats != null && stats.IsFlying());
    }

    public bool IsTrainable()
    {
      return (stats != null && stats.IsTrainable());
    }

    public bool IsTank()
    {
      return (type == TroopStats.TROOP_TYPE_BEAR || type == TroopStats.TROOP_TYPE_BONE_CRUSHER || type == TroopStats.TROOP_TYPE_PIG_TANK || type == TroopStats.TROOP_TYPE_MORTAR);
    }

    public bool IsSuicidal()
    {
      return (type == TroopType.YetiKamikaze || type == TroopType.BerserkerSuicide);
    }

    public bool IsPacifist()
    {
      return (type == TroopType.Courage || type == TroopType.Enforce);
    }

    /// <summary>
    /// Linear scan of the hero id table.
    /// </summary>
    public bool IsHero()
    {
      for (int i = 0; i < HeroStats.HeroTroopId.Length; ++i)
      {
        if (type == HeroStats.HeroTroopId[i])
        {
          return true;
        }
      }
      return false;
    }

    public bool HasAura()
    {
      return (type == TroopStats.TROOP_TYPE_DVERGAR);
    }

    public bool HasIdleAnimation()
    {
      return (stats != null && stats.HasIdleAnimation());
    }

    public TroopStats.TargetType GetTargetType()
    {
      return (stats == null) ? TroopStats.TargetType.All : stats.GetTargetType();
    }

    public int GetDistanceToBuilding()
    {
      return (stats == null) ? 1 : stats.GetDistanceToBuilding();
    }

    public int[] GetTrainingSoundIndexes()
    {
      return (stats == null) ? null : stats.GetTrainingSoundIndexes();
    }

    public int[] GetAttackSoundIndexes()
    {
      return (stats == null) ? null : stats.GetAttackSoundIndexes();
    }

    public int GetExplosionSoundIndex()
    {
      return (stats == null) ? -1 : stats.GetExplosionSoundIndex();
    }

    public bool CanAttackFlyingUnits()
    {
      return (stats != null && stats.CanAttackFlyingUnits());
    }

    public int GetHP()
    {
      return hp;
    }
    /// <summary>
    /// Hides System.Object.GetType, so a call through a Troop-typed reference returns the int type
    /// id.
    /// </summary>
    public int GetType()
    {
      return type;
    }

    public void SetScreenPosition(Vector3 screenPosition)
    {
      this.screenPosition = screenPosition;
      UpdateMapPosition(screenPosition);
    }

    public Vector3 GetScreenPosition()
    {
      return screenPosition;
    }

    /// <summary>
    /// The old cell is captured before conversion so the handler can compare old and new. The
    /// handler fires on every call, even when the cell has not changed.
    /// </summary>
    public void UpdateMapPosition(Vector3 screenPos)
    {
      int oldX = m_mapPosition.X;
      int oldY = m_mapPosition.Y;
      WorldStats.ScreenToMapSafe(screenPos, ref m_mapPosition);
      if (OnMapPositionChanged != null)
      {
        OnMapPositionChanged(this, oldX, oldY);
      }
    }

    public Point GetMapPosition()
    {
      return m_mapPosition;
    }

    public virtual float GetEvasionChance()
    {
      return upgrade == null ? 0 : upgrade.GetEvasionChance();
    }

    public virtual float GetCriticalChance()
    {
      return upgrade == null ? 0 : upgrade.GetCriticalChance();
    }

    public virtual float GetCriticalCoef()
    {
      return upgrade == null ? 0 : upgrade.GetCriticalCoef();
    }

    public virtual float GetRoarCoef()
    {
      return upgrade == null ? 0 : upgrade.GetRoarCoef();
    }

    public virtual int GetRoarTime()
    {
      // The upgrade's roar time in seconds, converted to frames.
      return upgrade == null ? 0 : (int)(upgrade.GetRoarTime() * WorldStats.FRAME_NUMBER_FOR_1000MS);
    }

    public virtual float GetBerserkAttackSpeedBonus()
    {
      return upgrade == null ? 0 : upgrade.GetBerserkAttackSpeedBonus();
    }

    public virtual float GetBerserkDamageBonus()
    {
      return upgrade == null ? 0 : upgrade.GetBerserkDamageBonus();
    }

    #region IAttackable implementation

    //Is Alive
    public bool IsAlive()
    {
      // hp can fall below zero, so being alive means strictly positive.
      return hp > 0;
    }

    //Is Building
    public bool IsBuilding()
    {
      return false;
    }

    #endregion

    #region IAttacker implementation

    public BuildingStats.TargetType GetIAttackerTargetType()
    {
      return BuildingStats.TargetType.GroundAndAir;
    }

    //Attack
    public void Attack(IAttackable target)
    {
      if (target != null)
      {
        // Damage is applied in this order: base, the half-damage type, the hero wall modifier,
        // critical, the effect modifier, then the target multiplier. Example: base 20, crit
        // coefficient 1.5 gives 30, effect 1.2 gives 36, wall multiplier 2 gives 72.
        float damage = GetShootingDamages();

        if(type == TroopType.VHackemOfferballe)
        {
          damage *= 0.5f;
        }

        if (IsHero() && target is Building && ((Building)target).IsWall())
        {
          HeroStats heroStats = WorldStats.GetInstance().GetHeroStats(HeroStats.TroopIdHero[type]);
          damage *= heroStats.GetWallDamageMod();
        }

        float critChance = GetCriticalChance();
        // The critical generator is consumed only when the chance is positive, so troops without
        // crits leave their seeded sequence untouched. NextDouble is in [0,1), so a chance of 0.25
        // succeeds about a quarter of the time.
        if (critChance > 0 && GetNextRandom(RandType.Critical) <= critChance)
        {
          damage = damage * GetCriticalCoef();
          RaiseAbilityActivatedEvent(RandomAbility.Critical);
        }

        damage = damage * effects.GetShootingDamageMod();

        var troopTarget = target as Troop;
        // A reflecting target sends the hit back to this troop. The self multiplier is always 1
        // because a Troop is not a Building. The bounced damage still goes through this troop's
        // own evasion and receive modifiers.
        if (troopTarget != null && troopTarget.Effects.IsActive(TroopEffectType.Reflection))
        {
          damage *= troopTarget.Effects.ReflectedDamageMultiplier;
          damage *= GetDamageMultiplicatorForTarget(this);
          ReceiveDamages((int)damage, true);
        }
        else
        {
          // The result is truncated to int only after the final multiplication.
          target.ReceiveDamages((int)(damage * GetDamageMultiplicatorForTarget(target)), true);
        }
      }
    }

    public void ReceiveDamages(int hpDamage, bool applyModifiers = true)
    {
      float evasionChance = GetEvasionChance();
      // An evaded hit deals no damage. Setting cancelEvasion skips the roll entirely.
      if (!cancelEvasion && evasionChance > 0 && GetNextRandom(RandType.Evasion) <= evasionChance)
      {
        RaiseAbilityActivatedEvent(RandomAbility.Evasion);
      }
      else if (!Effects.IsActive(TroopEffectType.Reflection))
      {
        // With applyModifiers false, the raw amount is subtracted.
        hpDamage = (int)(hpDamage * (applyModifiers ? effects.GetReceiveDamageMod() : 1f));
        hp -= hpDamage;
        RaiseDamageReceivedEvent();

        // Berserk starts when a surviving troop drops below its activation fraction of max hp. For
        // example, max 200 with level 0.3 triggers below 60.
        if (!effects.IsActive(TroopEffectType.Berserk) && hp > 0 && GetBerserkAttackSpeedBonus() > 0 && hp < GetMaxHP() * stats.GetBerserkActivationLevel())
        {
          effects.Activate(TroopEffectType.Berserk, 0, GetBerserkAttackSpeedBonus(), GetBerserkDamageBonus());
        }
      }
    }

    public bool Heal(float percent, bool selfHealing)
    {
      if (IsAlive())
      {
        int maxHP = GetMaxHP();
        int oldHp = hp;
        // Heals a truncated share of max hp, capped at max. For example, max 200 at 0.15 adds 30.
        hp = Mathf.Min(maxHP, hp + (int)(maxHP * percent));

        // Berserk ends once hp is back at or above the same threshold that starts it.
        if (effects.IsActive(TroopEffectType.Berserk) && hp >= maxHP * stats.GetBerserkActivationLevel())
        {
          effects.Deactivate(TroopEffectType.Berserk);
        }

        // A troop already at full health gets false and raises no event. Dead troops always get
        // false.
        if (hp != oldHp)
        {
          if (HealedEvent != null) HealedEvent(selfHealing);
          return true;
        }
        else
        {
          return false;
        }

      }
      return false;
    }

    #endregion

    public TroopEffectManager Effects
    {
      get
      {
        return effects;
      }
    }

    public void RaiseImmobilizeEvent(bool isImmobilized)
    {
      if(ImmobilizeEvent != null)
      {
        ImmobilizeEvent(isImmobilized);
      }
    }

    public void RaiseAbilityActivatedEvent(RandomAbility ability)
    {
      if(AbilityActivatedEvent != null)
      {
        AbilityActivatedEvent(ability);
      }
    }

    public void RaiseAbilityCanceledEvent(RandomAbility ability)
    {
      if (AbilityCanceledEvent != null)
      {
        AbilityCanceledEvent(ability);
      }
    }

    public void RaiseDamageReceivedEvent()
    {
      if(DamageReceivedEvent != null)
      {
        DamageReceivedEvent();
      }
    }

    public void ReceiveDamageFromRadiationZone(int damage, int currentFrameNumber)
    {
      // A first hit in a frame is applied in full. A later hit in the same frame adds only its
      // excess over the damage already applied. So 10 then 15 totals 15, and 15 then 10 also
      // totals 15.
      if (currentFrameNumber != radiationZoneTimestampInFrames)
      {
        radiationZoneTimestampInFrames = currentFrameNumber;
        radiationZoneLastDamage = damage;
        ReceiveDamages(damage);
      }
      else if (damage > radiationZoneLastDamage) //Different DT in the same while loop (seems impossible)
      {
        ReceiveDamages(damage - radiationZoneLastDamage);
        radiationZoneLastDamage = damage;
      }
    }

    public bool IsInRadiationZone(int currentFrameNumber)
    {
      // True only if radiation damaged the troop during this exact frame.
      return currentFrameNumber == radiationZoneTimestampInFrames;
    }

    //ONLY for troops
    public float GetDamageMultiplicatorForTarget(IAttackable target)
    {
      var building = target as Building;
      // Returns the extra multiplier only against buildings. It applies to wall-targeting troops
      // against walls, to resource-targeting troops against resource containers other than the
      // town hall, and to Wildfire against resource containers or factories other than the town
      // hall. Everything else gets 1.
      if (building != null && ((GetTargetType() == TroopStats.TargetType.Wall && building.IsWall())
        || (GetTargetType() == TroopStats.TargetType.Resource && building.IsResourceContainer() && !building.IsTownhall())
        || ((type == TroopType.Wildfire && (building.IsResourceContainer() || building.IsFactory()) && !building.IsTownhall()))))
      {
        return GetDamageMultiplicator();
      }

      return 1;
    }

    /// <summary>
    /// Returns false when already within maxDistance, which means no move, or when the target is
    /// reached this step. It returns true otherwise, including while immobilized, when the troop
    /// does not move.
    /// </summary>
    public bool MoveTowards(Vector3 target, int currentFrame, int maxDistance)
    {
      if (!effects.IsActive(TroopEffectType.Immobilize))
      {
        float walkingSpeed = GetWalkingSpeed();
        walkingSpeed *= effects.GetWalkingSpeedMod(currentFrame);

        Vector3 v = target - screenPosition;
        float d = v.magnitude;

        if (d <= maxDistance)
        {
          return false;
        }
        else if (d <= walkingSpeed || d == 0)
        {
          screenPosition = target;
          UpdateMapPosition(target);
          return false;
        }

        // Advances one step along the unit vector toward the target.
        screenPosition += v / d * walkingSpeed;

        // On z-axis, 1 means "in front" and 0 means "at the back"
        screenPosition.z = -(1483 - screenPosition.y) / 1000f;

        UpdateMapPosition(screenPosition);
      }
      return true;
    }

    /// <summary>
    /// Every generator gets the same seed, and each is consumed separately, so the same seed
    /// reproduces the same rolls.
    /// </summary>
    public void InitRandomGenerator(int seed)
    {
      randGen = new System.Random[randTypes];
      for (int i = 0; i < randTypes; ++i)
        randGen[i] = new System.Random(seed);
    }

    public double GetNextRandom(RandType rt = RandType.General)
    {
      // randGen is null until InitRandomGenerator runs.
      return randGen[(int)rt].NextDouble();
    }

    /// <summary>
    /// Restores hp, clears every subscriber, the effects and radiation tracking. The upgrade,
    /// position and random generators are kept.
    /// </summary>
    public virtual void Reset()
    {
      hp = GetMaxHP();
      DamageReceivedEvent = null;
      HealedEvent = null;
      AbilityActivatedEvent = null;
      AbilityCanceledEvent = null;
      ImmobilizeEvent = null;
      OnMapPositionChanged = null;
      effects.Reset();
      cancelEvasion = false;
      radiationZoneLastDamage = 0;
      radiationZoneTimestampInFrames = -1;
    }

    public void SerializeToStringV01(StringBuilder output)
    {
      // Writes only the type. hp, upgrade and position are not stored.
      output.Append(type.ToString());
    }

    public static Troop FromStringV01(string data)
    {
      char fieldsSeparator = '$';
      // Only the first '$'-separated field is read, and any others are ignored.
      string[] attribTroop = data.Split(fieldsSeparator);
      int currentIndex = 0;
      int troopType = int.Parse(attribTroop[currentIndex++]);
      return new Troop(troopType);
    }
  }

  public class TroopBulk : ITroopBulk
  {
    protected int m_troop;
    protected int m_amount;

    public TroopBulk(string serialized)
    {
      // Parses the same "type;amount" form that ToString writes. For example, "12;5" is five
      // troops of type 12.
      string[] parts = serialized.Split(';');
      m_troop = int.Parse(parts[0]);
      m_amount = int.Parse(parts[1]);
    }

    public TroopBulk(int troop, int amount)
    {
      m_troop = troop;
      m_amount = amount;
    }

    public int Troop
    {
      get
      {
        return m_troop;
      }
    }

    public int Amount
    {
      get
      {
        return m_amount;
      }
    }

    /// <summary>
    /// A settable view of the same field that Amount reads.
    /// </summary>
    public int FixedAmount
    {
      get
      {
        return m_amount;
      }
      set
      {
        m_amount = value;
      }
    }

    public int GetGemValue(Player player, ref int beerValue, ref int nectarValue)
    {
      // Prices this single bulk by wrapping it in a one-entry map. The beer and nectar amounts
      // come back through the ref arguments.
      Dictionary<int, int> bulks = new Dictionary<int, int>();
      bulks[Troop] = Amount;
      return player.GetInstantBattleCostInGems(bulks, ref beerValue, ref nectarValue);
    }

    public string ToString()
    {
      return Troop + ";" + Amount;
    }
  }
}
