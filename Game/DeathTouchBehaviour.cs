/*
 * Marks the hero's target building with a pooled DeathTouchAnimation and passes this object as its
 * IAttacker with damageCooldown. Attack computes the damage from quantityPolynomial at the hero's
 * level. CanActivate refuses any building already in attackedBuildingList and shows an error
 * notification. The list is cleared only in OnDestroy. The other IAttacker members return fixed
 * values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DalviVan.SecureTypes;
using SOLNOZO.Model;

public class DeathTouchBehaviour : SpecialAttackBehaviour, IAttacker
{
    //! Game designers defined parameters
    private const int COOLDOWN = 0;

    /// <summary>
    /// The default of 1 holds only until Start replaces it with the stat.
    /// </summary>
    private SecureFloat damageCooldown = 1;

    private const int QUANTITY_POLYNOMIAL_FIRST_ARGUMENT = 1;

    /// <summary>
    /// Filled in Start by GetTrailingPolynomial from argument 1; Attack evaluates it with Horner at
    /// the hero's level.
    /// </summary>
    private double[] quantityPolynomial;

    private Hero heroTroop = null;

    /// <summary>
    /// Buildings are added in SpawnEffect and never removed before OnDestroy, so each building can
    /// be struck once.
    /// </summary>
    private List<Building> attackedBuildingList = new List<Building>();

    public DeathTouchBehaviour() : base((int)SpecialAttackStats.Id.DEATH_TOUCH, true)
    {

    }

    public void Start()
    {
        base.Start();

        damageCooldown = (float)stats.GetValue(COOLDOWN);

        quantityPolynomial = GetTrailingPolynomial(QUANTITY_POLYNOMIAL_FIRST_ARGUMENT);
    }


    public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
		Building target = hero.GetHeroTargetBuilding();

		// The duplicate check runs before the base checks, and its notification shows even if
		// those would also fail.
		if (CheckBuildingToAttack(target))
        {
            ImportantGameObjectHolder.notificationPanel.AddText("{deathtouch_alreadyaffected}", NotificationPanel.NotificationType.Error, false, null);
            return false;
        }

        // Short-circuits, so CheckForTarget runs only when the base check passes.
        return base.CanActivate(mapManager, hero) && CheckForTarget(hero);
    }

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        // Attack reads the level through heroTroop, so it relies on Execute having run first.
        heroTroop = hero.troop as Hero;

        SpawnEffect(mapManager, hero);
        yield return new WaitForFixedUpdate();
    }

    private void SpawnEffect(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
        GameObject impactPrefab = mapManager.ExplosionPrefab[21];
        string impactPrefabName = impactPrefab.name;
        
        ResourceManager resourceManager = GameManager.Instance.resourceManager;

		Building targetBuilding = hero.GetHeroTargetBuilding();
		// Recorded before the effect starts, so a repeat activation on this building is refused
		// while the effect is still running.
		attackedBuildingList.Add(targetBuilding);

        mapManager.HideHerosTarget();

        GameObject impactObj = resourceManager.GetObjectFromPool(impactPrefabName, impactPrefab, mapManager.transform, false);
		Vector3 impactPos = targetBuilding.GetScreenPosition();
        impactObj.transform.localPosition = new Vector3(impactPos.x, impactPos.y + 120, impactPos.z - 0.14f); //! 1st it hacky correction that explosion moved on 1 cell higher, 2nd it hacky approach to display correctly explosion placed a bit higher than ground
        
        DeathTouchAnimation impact = impactObj.GetComponent<DeathTouchAnimation>();

		// The animation receives the cooldown and this object as its attacker.
		impact.StartAttack(targetBuilding, damageCooldown, this);
    }

    public void OnDestroy()
    {
		attackedBuildingList.Clear();

        heroTroop = null;
    }


    //-- IAttacker specific implementation

    public bool CheckBuildingToAttack(Building building)
    {
		return attackedBuildingList.Contains(building);
    }

    public float GetImpactShakeTime()
    {
        return 0;
    }


    public void Attack(IAttackable target)
    {
        // The polynomial value is rounded to whole damage. For example, 10 + 5x at level 3 gives
        // 25.
        int attackStat = Mathf.RoundToInt((float)MathUtilities.Horner(quantityPolynomial, GetLevel(heroTroop)));
		
		target.ReceiveDamages(attackStat, true);
    }

    public int GetDamageRange()
    {
        return 0;
    }

    public int GetShootingMaxHeight()
    {
        return 0;
    }

    public int GetShootingStartingHeight()
    {
        return 0;
    }

    public float GetWeaponSpeed()
    {
        return 0;
    }

    public short GetImpactEffect()
    {
        return (short)stats.GetImpactPrefabId();
    }


    public bool IsFlying()
    {
        return false;
    }

    public bool IsBuilding()
    {
        return false;
    }

    public BuildingStats.TargetType GetIAttackerTargetType()
    {
		return BuildingStats.TargetType.GroundAndAir;
    }


    public int GetType()
    {
		return -1;
    }
}
