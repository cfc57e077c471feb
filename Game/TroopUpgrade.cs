/*
 * Tracks which upgrades from a troop type's upgrade tree have been bought, and turns them into
 * stat multipliers, bonus chances and a level. Tree and base stats come from the WorldStats
 * singleton in the constructor. Each accepted Upgrade call appends an id and rebuilds every
 * derived value from scratch in UpdateAllStats, so the coefficients always reflect the whole id
 * list rather than a running total. The getters combine those coefficients with the base
 * TroopStats, and the V01 string methods save and restore the troop type plus the id list.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using SOLNOZO.Helpers;
using UnityEngine;

using System;
using DalviVan.SecureTypes;

/// <summary>
/// One instance per troop type; the id list is the only gameplay state, and everything else is
/// either config or recomputed from it.
/// </summary>
public class TroopUpgrade
{
	#region Members

	// Based on type.
	private int troopType;

	/// <summary>
	/// Each coefficient below lives in a secure wrapper and is read and written only through the
	/// private property beside it, so arithmetic such as += goes through GetValue then SetValue.
	/// </summary>
	private DalviVan.SecureTypes.SecureFloat _ExtraHealthCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float ExtraHealthCoef
	{
		get{ return _ExtraHealthCoef.GetValue(); }
		set{_ExtraHealthCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _ArmorCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float ArmorCoef
	{
		get{ return _ArmorCoef.GetValue(); }
		set{ _ArmorCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _ExtraDamageCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float ExtraDamageCoef
	{
		get { return _ExtraDamageCoef.GetValue(); }
		set{ _ExtraDamageCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _AttackSpeedCoef= new DalviVan.SecureTypes.SecureFloat(0);
	private float AttackSpeedCoef
	{
		get{ return _AttackSpeedCoef.GetValue(); }
		set{_AttackSpeedCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _SpeedCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float SpeedCoef
	{
		get{ return _SpeedCoef.GetValue(); }
		set{_SpeedCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _CriticalCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float CriticalCoef
	{
		get{ return _CriticalCoef.GetValue(); }
		set{ _CriticalCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _CriticalChance = new DalviVan.SecureTypes.SecureFloat(0);
	private float CriticalChance
	{
		get{ return _CriticalChance.GetValue(); }
		set{ _CriticalChance.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _EvasionChance = new DalviVan.SecureTypes.SecureFloat(0);
	private float EvasionChance
	{
		get{ return _EvasionChance.GetValue(); }
		set{ _EvasionChance.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _RoarCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float RoarCoef
	{
		get{ return _RoarCoef.GetValue(); }
		set{ _RoarCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _RoarTime = new DalviVan.SecureTypes.SecureFloat(0);
	private float RoarTime
	{
		get{ return _RoarTime.GetValue(); }
		set{ _RoarTime.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _BerserkAttackSpeed = new DalviVan.SecureTypes.SecureFloat(0);
	private float BerserkAttackSpeed
	{
		get{ return _BerserkAttackSpeed.GetValue(); }
		set{ _BerserkAttackSpeed.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _BerserkDamage = new DalviVan.SecureTypes.SecureFloat(0);
	private float BerserkDamage
	{
		get{ return _BerserkDamage.GetValue(); }
		set{ _BerserkDamage.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _SplashDamageRadiusCoef= new DalviVan.SecureTypes.SecureFloat(0);
	private float SplashDamageRadiusCoef
	{
		get{ return _SplashDamageRadiusCoef.GetValue(); }
		set{ _SplashDamageRadiusCoef.SetValue(value); }
	}
	private DalviVan.SecureTypes.SecureFloat _DamageMultiplicatorCoef = new DalviVan.SecureTypes.SecureFloat(0);
	private float DamageMultiplicatorCoef
	{
		get{ return _DamageMultiplicatorCoef.GetValue(); }
		set{ _DamageMultiplicatorCoef.SetValue(value); }
	}

	/// <summary>
	/// Sum of the extra training cost of every applied upgrade found in the tree, rebuilt in
	/// UpdateAllStats.
	/// </summary>
	private DalviVan.SecureTypes.SecureInt _ExtraTrainingCost = new DalviVan.SecureTypes.SecureInt(0);
	private int ExtraTrainingCost
	{
		get{ return _ExtraTrainingCost.GetValue(); }
		set{ _ExtraTrainingCost.SetValue(value); }
	}
	// Level based on Tavern upgrades.
	private IntProtected level;
	/// <summary>
	/// Highest tavern level required by any applied upgrade's line, or 0 when none are applied.
	/// </summary>
	public int Level { get { return level.Get(); } }

	// Data based on config.
	private TroopStats troopStats;
	/// <summary>
	/// Keyed by upgrade id; lookups with an id absent from this tree throw KeyNotFoundException in
	/// the indexer-based methods below.
	/// </summary>
	private Dictionary<int, UpgradeStats> upgradeStats;

	#region Upgrades

	// Data based on game play
	private List<int> upgradedIdList = new List<int>();

	#endregion

	#endregion

	#region Methods

	#region Constructor

	/// <summary>
	/// level has to be created before UpdateAllStats runs, because that method ends by writing it.
	/// </summary>
	public TroopUpgrade(int troopType)
	{
		// Setup.
		this.troopType = troopType;
		// Get stats.
		upgradeStats = WorldStats.GetInstance().GetTroopUpgradeStats(troopType);
		troopStats = WorldStats.GetInstance().GetTroopStats(troopType);
		// Init param.
		level = new IntProtected(0);
		// Update bonus stats.
		UpdateAllStats();
	}

	#endregion

	#region Public methods

	public int GetTroopType()
	{
		return troopType;
	}

	/// <summary>
	/// Compares counts only, so it is true when the owned id count equals the tree's size, and also
	/// when the tree is null.
	/// </summary>
	public bool IsUpgradeTreeCompleted()
	{
		return upgradeStats == null || upgradedIdList == null || upgradeStats.Count == upgradedIdList.Count;
	}

	/// <summary>
	/// Returns how many upgrades have been applied so far, not the size of the tree.
	/// </summary>
	public int HowManyUpgradesTreeHave()
	{
		return upgradedIdList.Count;
	}

	/// <summary>
	/// Ignores null, an upgrade of another troop type, and an id already owned, so repeated calls
	/// are harmless; otherwise the id is kept and all stats are rebuilt.
	/// </summary>
	public void Upgrade(UpgradeStats upgradedStat)
	{
		if (upgradedStat != null && upgradedStat.GetTroopType() == troopType && !upgradedIdList.Contains(upgradedStat.GetID()))
		{
			upgradedIdList.Add(upgradedStat.GetID());
			UpdateAllStats();
		}
	}

	public bool HasUpgrade(int id)
	{
		return upgradedIdList.Contains(id);
	}

	/// <summary>
	/// Returns true when the upgrade cannot be bought now: either a requirement fails or it is
	/// already owned. A parent or extra parent id of -1 means no such requirement.
	/// </summary>
	public bool IsUpgradeLocked(int id, int forgeLevel, int tavernLevel)
	{
		TroopStats troopStats = WorldStats.GetInstance().GetTroopStats(troopType);
		UpgradeStats upgradeStats = this.upgradeStats[id];
		UpgradeStats parent = upgradeStats.GetParentID() == -1 ? null : this.upgradeStats[upgradeStats.GetParentID()];
		UpgradeStats extraParent = upgradeStats.GetExtraParentID() == -1 ? null : this.upgradeStats[upgradeStats.GetExtraParentID()];

        // The negation covers only the four requirements; the trailing HasUpgrade is ORed outside
        // it, so an owned upgrade reads as locked even when every requirement holds.
        return !(tavernLevel >= troopStats.GetUnlockOrder() 
            && forgeLevel >= upgradeStats.GetUnlockLevelCondition() 
            && (parent == null || HasUpgrade(parent.GetID())) 
            && (extraParent == null || HasUpgrade(extraParent.GetID())))  || HasUpgrade(upgradeStats.GetID());
	}

	// return the lvl of the tavern or forge which is causing the lock
	public int GetUpgradeNextLevelUnlock (int id, int forgeLevel, int tavernLevel,out bool tavernLock)
	{
		// Parent requirements are not checked here, so a return of 0 does not by itself mean the
		// upgrade is unlocked.
		UpgradeStats upgradeStats = this.upgradeStats[id];
		tavernLock = false;
		// The tavern condition is tested first, so when both levels are too low the tavern level
		// is reported and tavernLock is true.
		if (tavernLevel < troopStats.GetUnlockOrder ())
		{
			tavernLock = true;
			return troopStats.GetUnlockOrder ();
		}
		else if (forgeLevel < upgradeStats.GetUnlockLevelCondition ())
		{
			return upgradeStats.GetUnlockLevelCondition ();
		}
		// Neither the tavern nor the forge level is the blocking factor.
		return 0;
	}


	/// <summary>
	/// Highest chance among owned upgrades of the same type as the given id, or 0 when none are
	/// owned; e.g. owned chances 0.1 and 0.25 give 0.25.
	/// </summary>
	public float GetCurrentChance(int idToUpgrade)
	{
		UpgradeStats upgradeToUpgrade = upgradeStats[idToUpgrade];
		float currentChance = 0;
		foreach (int id in upgradedIdList)
			if (upgradeStats[id].GetUpgradeType() == upgradeToUpgrade.GetUpgradeType() && upgradeStats[id].GetChance() > currentChance)
				currentChance = upgradeStats[id].GetChance();
		return currentChance;
	}

	/// <summary>
	/// Best value already owned for the given upgrade's type, used as the current level of that
	/// stat.
	/// </summary>
	public float GetCurrentValue(int idToUpgrade)
	{
		UpgradeStats upgradeToUpgrade = upgradeStats[idToUpgrade];
		// Evasion starts from 0 since it has no multiplier of its own; every other type starts
		// from the neutral multiplier 1, so owned values at or below 1 leave 1.
		float currentVal = upgradeToUpgrade.GetUpgradeTypeId() == (int)UpgradeStats.UpgradeType.Evasion ? 0 : 1;
		foreach (int id in upgradedIdList)
			if (upgradeStats[id].GetUpgradeType() == upgradeToUpgrade.GetUpgradeType() && upgradeStats[id].GetUpgradeValue() > currentVal)
				currentVal = upgradeStats[id].GetUpgradeValue();
		return currentVal;
	}

		/// <summary>
		/// Highest value of the given upgrade's type across the whole tree, owned or not, never
		/// below 1.
		/// </summary>
		public float GetMaxValue(int idToUpgrade)
		{
		UpgradeStats upgradeToUpgrade = upgradeStats [idToUpgrade];
		float maxVal = 1;

		foreach (int id in upgradeStats.Keys)
		if (upgradeStats [id].GetUpgradeType () == upgradeToUpgrade.GetUpgradeType () && upgradeStats [id].GetUpgradeValue () > maxVal)
		maxVal = upgradeStats [id].GetUpgradeValue ();

		return maxVal;
	}

	/// <summary>
	/// Same search as GetMaxValue but by type id; with no upgrades of that type the result is 1, so
	/// the max-upgrade getters fall back to base stats.
	/// </summary>
	public float GetMaxValueFromUpgradeType(UpgradeStats.UpgradeType type)
	{
		float maxVal = 1;

		foreach (int id in upgradeStats.Keys)
			if (upgradeStats [id].GetUpgradeTypeId () == (int)type && upgradeStats [id].GetUpgradeValue () > maxVal)
				maxVal = upgradeStats [id].GetUpgradeValue ();

		return maxVal;
	}

	#endregion

	#region Private methods

	// Call after upgrade to rebuild all these stats.
	private void UpdateAllStats()
	{
		// May be null, in which case the level stays 0.
		List<TroopLevelStats.Level> troopLevelStats = WorldStats.GetInstance().GetTroopLevelStatsForType(troopType);
		int tavernLevel = 0;

		// Multiplicative coefficients reset to 1 so they leave base stats unchanged when nothing
		// applies.
		ExtraHealthCoef = 1f;
		ArmorCoef = 1f;
		ExtraDamageCoef = 1f;
		AttackSpeedCoef = 1f;
		SpeedCoef = 1f;
		SplashDamageRadiusCoef = 1f;
		// Additive bonuses reset to 0.
		CriticalCoef = 0f;
		CriticalChance = 0f;
		EvasionChance = 0f;
		RoarCoef = 0f;
		BerserkAttackSpeed = 0f;
		BerserkDamage = 0f;

		ExtraTrainingCost = 0;

		// Values of the same type do not stack: each coefficient keeps the largest value seen,
		// e.g. HP upgrades of 1.2 and 1.5 give 1.5, not 1.8.
		foreach (int id in upgradedIdList)
		{
			// Upgrade stat
			if (upgradeStats.ContainsKey(id))
			{
				UpgradeStats upgrade = upgradeStats[id];
				// Training cost is the only value that accumulates across upgrades.
				ExtraTrainingCost += upgrade.GetExtraTrainingCost();

				// Apply them to the Bonus.
				if (upgrade.GetUpgradeType() == "HP")
					ExtraHealthCoef = upgrade.GetUpgradeValue() > ExtraHealthCoef ? upgrade.GetUpgradeValue() : ExtraHealthCoef;
				else if (upgrade.GetUpgradeType() == "ARM")
					ArmorCoef = upgrade.GetUpgradeValue() > ArmorCoef ? upgrade.GetUpgradeValue() : ArmorCoef;
				else if (upgrade.GetUpgradeType() == "DAM")
					ExtraDamageCoef = upgrade.GetUpgradeValue() > ExtraDamageCoef ? upgrade.GetUpgradeValue() : ExtraDamageCoef;
				else if (upgrade.GetUpgradeType() == "ATS")
					AttackSpeedCoef = upgrade.GetUpgradeValue() > AttackSpeedCoef ? upgrade.GetUpgradeValue() : AttackSpeedCoef;
				else if (upgrade.GetUpgradeType() == "SPE")
					SpeedCoef = upgrade.GetUpgradeValue() > SpeedCoef ? upgrade.GetUpgradeValue() : SpeedCoef;
				else if (upgrade.GetUpgradeType() == "CRI")
				{
					// For critical upgrades the value is the critical coefficient and the chance
					// field is the critical chance.
					CriticalCoef = upgrade.GetUpgradeValue() > CriticalCoef ? upgrade.GetUpgradeValue() : CriticalCoef;
					CriticalChance = upgrade.GetChance() > CriticalChance ? upgrade.GetChance() : CriticalChance;
				}
				else if (upgrade.GetUpgradeType() == "EVA")
				{
					EvasionChance = upgrade.GetChance() > EvasionChance ? upgrade.GetChance() : EvasionChance;
				}
				else if (upgrade.GetUpgradeType() == "ROR")
				{
					// Roar and berserk reuse the chance field for their second stat: roar time and
					// berserk damage.
					RoarCoef =  upgrade.GetUpgradeValue() > RoarCoef ? upgrade.GetUpgradeValue() : RoarCoef;
					RoarTime =  upgrade.GetChance() > RoarTime ? upgrade.GetChance() : RoarTime;

				}
				else if (upgrade.GetUpgradeType() == "BER")
				{
					BerserkAttackSpeed =  upgrade.GetUpgradeValue() > BerserkAttackSpeed ? upgrade.GetUpgradeValue() : BerserkAttackSpeed;
					BerserkDamage =  upgrade.GetChance() > BerserkDamage ? upgrade.GetChance() : BerserkDamage;

				}
				else if (upgrade.GetUpgradeType() == "SDR")
					SplashDamageRadiusCoef = upgrade.GetUpgradeValue() > SplashDamageRadiusCoef ? upgrade.GetUpgradeValue() : SplashDamageRadiusCoef;

				else if (upgrade.GetUpgradeType() == "DMU")
					DamageMultiplicatorCoef = upgrade.GetUpgradeValue() > DamageMultiplicatorCoef ? upgrade.GetUpgradeValue() : DamageMultiplicatorCoef;

				// Update tavern level
				if (troopLevelStats != null)
					tavernLevel = Mathf.Max(tavernLevel, TroopLevelStats.GetUpgradeLevel(troopLevelStats, upgrade.GetLine()));
			}
		}

		// Written after the loop so the level is the maximum over all applied upgrades.
		level.Set(tavernLevel);
	}

	/// <summary>
	/// Result is truncated toward zero, e.g. 15 damage with coefficient 1.3 gives 19.
	/// </summary>
	public int GetDamageWithUpgrade()
	{
		return (int)(troopStats.GetShootingDamages() * ExtraDamageCoef);
	}

	/// <summary>
	/// The base shooting speed is divided, not multiplied, so a larger coefficient yields a smaller
	/// value: 1.0 with 1.25 gives 0.8.
	/// </summary>
	public float GetAttackSpeedWithUpgrade()
	{
		return troopStats.GetShootingSpeed() / AttackSpeedCoef;
	}

	/// <summary>
	/// Health and armor both scale max HP: 100 with 1.2 and 1.1 gives 132 after truncation.
	/// </summary>
	public int GetMaxHPWithUpgrade()
	{
		return (int)(troopStats.GetMaxHP() * ExtraHealthCoef * ArmorCoef);
	}

	public float GetWalkingSpeedWithUpgrade()
	{
		return troopStats.GetWalkingSpeed() * SpeedCoef;
	}

	/// <summary>
	/// Same formulas as the upgraded getters, but using the best value of each type anywhere in the
	/// tree.
	/// </summary>
	public int GetDamageWithMaxUpgrade ()
	{
		int dmg = (int)(troopStats.GetShootingDamages () * GetMaxValueFromUpgradeType (UpgradeStats.UpgradeType.Damage));

		return dmg;

	}

	public float GetAttackSpeedWithMaxUpgrade ()
	{
		return troopStats.GetShootingSpeed () / GetMaxValueFromUpgradeType (UpgradeStats.UpgradeType.AttackSpeed);
	}

	public int GetMaxHPWithMaxUpgrade ()
	{
		// Health and armor maxima are looked up separately and multiplied, matching
		// GetMaxHPWithUpgrade.
		return (int)(troopStats.GetMaxHP () * GetMaxValueFromUpgradeType (UpgradeStats.UpgradeType.Health) * GetMaxValueFromUpgradeType (UpgradeStats.UpgradeType.Armor));
	}

	public float GetWalkingSpeedWithMaxUpgrade ()
	{
		return troopStats.GetWalkingSpeed () * GetMaxValueFromUpgradeType (UpgradeStats.UpgradeType.Speed);
	}




	public float GetEvasionChance()
	{
		return EvasionChance;
	}

	public float GetCriticalCoef()
	{
		return CriticalCoef;
	}

	public float GetCriticalChance()
	{
		return CriticalChance;
	}

	public float GetRoarCoef()
	{
		return RoarCoef;
	}

	public float GetRoarTime()
	{
		return RoarTime;
	}

	public float GetBerserkAttackSpeedBonus()
	{
		return BerserkAttackSpeed;
	}

	public float GetBerserkDamageBonus()
	{
		return BerserkDamage;
	}

	public int GetDamageRangeWithUpgrade()
	{
		return (int)(troopStats.GetDamageRange() * SplashDamageRadiusCoef);
	}

	/// <summary>
	/// A positive upgraded multiplier replaces the base one instead of scaling it; 0 means no such
	/// upgrade applied, and the base value is used.
	/// </summary>
	public float GetDamageMultiplicatorWithUpgrade()
	{
		return DamageMultiplicatorCoef > 0 ? DamageMultiplicatorCoef : troopStats.GetDamageMultiplicator();
	}

	public int GetTrainingCost()
	{
		// Base cost plus the cost of the current level's entry; the level list is indexed directly
		// by level, and level 0 adds nothing.
		return WorldStats.GetInstance().GetTroopStats(troopType).GetTrainingCost() + (level.Get() <= 0 ? 0 : WorldStats.GetInstance().GetTroopLevelStatsForType(troopType)[level.Get()].Cost);
	}

	public string GetMultiplicatorLabel()
	{
		// A positive base multiplier gets a label naming its target, Wall for wall-targeting
		// troops and Loot otherwise.
		if (troopStats.GetDamageMultiplicator() > 0)
			return troopStats.GetTargetType() == TroopStats.TargetType.Wall ? "Wall" : "Loot";
		else
			return string.Empty;
	}

	#endregion

	#region Serialization

	/// <summary>
	/// Produces troopType, count, then each id, every field followed by "$": type 3 with ids 5 and
	/// 7 gives "3$2$5$7$".
	/// </summary>
	public string SerializeToStringV01()
	{
		string sep = "$";
		string res = string.Empty;
		res += troopType + sep;
		if (upgradedIdList != null)
		{
			res += upgradedIdList.Count + sep;
			for (int i = 0; i < upgradedIdList.Count; ++i)
			{
				res += upgradedIdList[i] + sep;
			}
		}
		else
		{
			// A null list is written with a count of 0 so the reader still finds a count field.
			res += 0 + sep;
		}

		return res;
	}

	/// <summary>
	/// Reads the V01 layout in order; a missing field throws IndexOutOfRangeException and a
	/// non-numeric one FormatException. The trailing separator yields an empty last element that is
	/// never read.
	/// </summary>
	public static TroopUpgrade FromStringV01(string data)
	{
		char sep = '$';
		string[] split = data.Split(new char[]{sep});

		int index = 0;

		int troopType = int.Parse(split[index]);
		index++;

		// The constructor already loads the tree and base stats, so upgrades are replayed onto a
		// fresh instance.
		TroopUpgrade troopUpgrade = new TroopUpgrade(troopType);

		int upgradedIdList_Count = int.Parse(split[index]);
		index++;

		for (int i = 0; i < upgradedIdList_Count; ++i)
		{
			int upgradeId = int.Parse(split[index]);
			index++;
			UpgradeStats upgradedStat = WorldStats.GetInstance().GetTroopUpgradeStats(troopType, upgradeId);

			// Replaying through Upgrade reapplies its checks, so ids that do not resolve to an
			// upgrade of this troop type, or that repeat, are dropped, and stats are rebuilt after
			// each one kept.
			troopUpgrade.Upgrade(upgradedStat);
		}

		return troopUpgrade;
	}

	#endregion

	#endregion
}
