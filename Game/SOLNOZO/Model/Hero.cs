/*
 * Models a player's hero as a Troop whose combat stats come from its HeroStats entry plus the
 * bonuses of the items it has equipped. Level, xp and inventory are the source data, and
 * RefreshCache turns them into cached stats: max HP, damage, shooting speed, evasion, critical,
 * roar and berserk. RefreshCache must run again after anything that changes level or equipment,
 * which EquipItem, RemoveItem, AddXp on level-up, training and SetSpecificLevel do. Equipment is
 * three slots holding item Ids that point into the inventory list, so equipped items remain
 * inventory members. SerializeToString writes all of this as one '*'-separated string, and
 * FromString reads it back, treating the trailing fields as optional.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DalviVan.SecureTypes;
using System.Text;
using System.Linq;
using SOLNOZO.Helpers;

namespace SOLNOZO.Model
{
    public class Hero : Troop
    {
        private HeroStats.Type				heroType;
		private IntProtected				level;
		private IntProtected				levelCapIndex;
        /// <summary>
        /// Only serialization reads or writes this; when FromString finds no such field, it sets
        /// HeroThroneStats.LEVEL_CAP_VERSION and halves the cap index.
        /// </summary>
        private int                         levelCapVersion;
        private IntProtected                targetLevel;
		private IntProtected				xp;
		// we need to know the starting time of healing so we can update the healthbar and the healthbar percentage, etc
        private long                		startHealingTimestamp;
		/// <summary>
		/// Next Id handed out by InsertItemInInventory; it only grows, so Ids stay distinct within
		/// this hero even after items are removed.
		/// </summary>
		private int							lastItemId;
		
		private HeroStats 					heroStats;
        public int                          playerId;
		
		/// <summary>
		/// Slot contents are item Ids, with -1 meaning empty; a slot's index is the position of its
		/// item type in heroStats.GetUsedItemTypes (see TranslateSlotIdToEquipId).
		/// </summary>
		private int[]						equippedItems = new int[3];
		private List<Item>					inventory = new List<Item>();
        /// <summary>
        /// -1 means not placed on a throne; IsOnThrone and IsActive both test this.
        /// </summary>
        private int                         heroesThroneId = -1;
        /// <summary>
        /// GetInventorySize adds one to this for each occupied equip slot.
        /// </summary>
        public  int                         maxInventorySize = 24;
        /// <summary>
        /// Cached by RefreshCache and kept in step by AddXp while levels are gained.
        /// </summary>
        private IntProtected				xpForNextLevel;
        private IntProtected				maxHP;

        private SecureFloat					_baseShootingSpeed	= new SecureFloat(0);
        private SecureFloat					_evasionChance		= new SecureFloat(0);
        private SecureFloat					_criticalChance		= new SecureFloat(0);
        private SecureFloat					_criticalCoef		= new SecureFloat(0);
        private SecureFloat					_roarCoef			= new SecureFloat(0);
        private SecureFloat					_berserkBonus		= new SecureFloat(0);
        private IntProtected				damageDealt;
        private SecureInt          			roarTime;
        
        private bool                        replaceSpecialAttack = true;
        private int                         lastSeenItemSetID = -1;
        private int                         itemsSeen;
        /// <summary>
        /// Holds 47 + 3 × count rather than the count itself; the CraftsMadeRecentely property
        /// converts, so the initial 47 reads as zero crafts.
        /// </summary>
        private IntProtected				craftsMadeRecentely = new IntProtected(47);
        /// <summary>
        /// Level held before the latest AddXp that raised it; -1 when that call gained no level or
        /// after ResetLevelUpFlag.
        /// </summary>
        private int                         leveledUpFrom;
        private bool						trapMark;
		
        /// <summary>
        /// heroStats must be assigned before RefreshCache, since every cached stat is read from it.
        /// The inventory is still empty here, so stats carry no equipment bonus until items are
        /// equipped or FromString refreshes again. targetLevel starts equal to the current level.
        /// </summary>
        public Hero(HeroStats.Type type, IntProtected xp, IntProtected level, IntProtected levelCapIndex)
            : base(HeroStats.HeroTroopId[(int)type])
        {
            leveledUpFrom = -1;
            //We set the cached values
            this.heroType = type;
            this.xp = xp;
            this.level = level;
            this.levelCapIndex = levelCapIndex;
            this.heroStats = WorldStats.GetInstance().GetHeroStats(heroType);
            this.targetLevel = new IntProtected(level.Get());
            // -1 marks each slot empty.
            for (int i = 0; i < 3; ++i)
                equippedItems[i] = -1;

            SetPet();
            //Equip items
            RefreshCache();
        }

        #region Encapsulation
        private float baseShootingSpeed
        {
            get
            {
                return _baseShootingSpeed.GetValue();
            }
            set
            {
                _baseShootingSpeed.SetValue(value);
            }
        }
        private float evasionChance
        {
            get
            {
                return _evasionChance.GetValue();
            }
            set
            {
                _evasionChance.SetValue(value);
            }
        }
        private float criticalChance
        {
            get
            {
                return _criticalChance.GetValue();
            }
            set
            {
                _criticalChance.SetValue(value);
            }
        }
        private float criticalCoef
        {
            get
            {
                return _criticalCoef.GetValue();
            }
            set
            {
                _criticalCoef.SetValue(value);
            }
        }
        private float roarCoef
        {
            get
            {
                return _roarCoef.GetValue();
            }
            set
            {
                _roarCoef.SetValue(value);
            }
        }

        private float berserkBonus
        {
            get
            {
                return _berserkBonus.GetValue();
            }
            set
            {
                _berserkBonus.SetValue(value);
            }
        }

        public bool ReplaceSpecialAttack
        {
            get { return replaceSpecialAttack; }
            set { this.replaceSpecialAttack = value; }
        }

        public bool TrapMark
        {
            get { return trapMark; }
            set { this.trapMark = value; }
        }

        /// <summary>
        /// Example: setting 2 stores 53, and reading gives (53 - 47) / 3 = 2.
        /// </summary>
        public int CraftsMadeRecentely
        {
            get { return (this.craftsMadeRecentely.Get() - 47) / 3; }
            set { this.craftsMadeRecentely.Set(47 + 3*value); }
        }
        #endregion

        public HeroStats.Pet Pet
        {
			get;
			private set;
        }
		
		/// <summary>
		/// Only Freya and Hel are given a pet here; other types leave Pet unchanged.
		/// </summary>
		private void SetPet()
		{
			if( heroType == HeroStats.Type.Freya)
				Pet = HeroStats.Pet.Whog;
			else if( heroType == HeroStats.Type.Hel )
				Pet = HeroStats.Pet.Jaws;
		}

        /// <summary>
        /// Refreshes the cache to recompute managed variables
        /// </summary>
        private void RefreshCache()
        {
            int level = this.level.Get();
            //Recompute xpForNextLevel
            this.xpForNextLevel = new IntProtected(this.heroStats.GetXpForLevel(level + 1));
            //Recompute maxHP
            float newMaxHP = this.heroStats.GetHP(level);
            // The health bonus is added before the armor multiplier, so armor scales it too; base
            // 100 plus 20 from items with an armor factor of 1.5 gives 180.
            newMaxHP += GetEquipmentBonus(HeroStats.BonusType.Health);
            // Armor applies only when the hero's stats are influenced by it; otherwise max HP is
            // base plus health bonus.
            if (heroStats.IsStatInfluenced(HeroStats.BonusType.Armor))
                newMaxHP *= heroStats.GetArmor(level) + GetEquipmentBonus(HeroStats.BonusType.Armor);
            // Current hp is set to the new max right after this, so a caller that must keep damage
            // taken, like AddXp, saves hp before and restores it after.
            this.maxHP = new IntProtected((int)newMaxHP);
            //And current HP
            this.hp = (int)newMaxHP;

            //Recompute baseShootingSpeed
            this.baseShootingSpeed = this.heroStats.GetAttackSpeed(level) + GetRecursiveBonusWithEquipment(this.heroStats.GetAttackSpeed(level), HeroStats.BonusType.AttackSpeed, 0);

            //Recompute damageDealt
            this.damageDealt = new IntProtected(this.heroStats.GetDamageDealt(level) + (int)GetEquipmentBonus(HeroStats.BonusType.Damage));
            //Recompute evasionChance
            this.evasionChance = this.heroStats.GetEvasionChance(level) + GetEquipmentBonus(HeroStats.BonusType.Evasion);

            //Recompute criticalChance AND criticalCoef
            this.criticalChance = this.heroStats.GetCriticalChance(level) + GetEquipmentBonus(HeroStats.BonusType.Critical);
            // criticalCoef and roarCoef are only written when the matching chance or roar time is
            // positive; otherwise they keep their previous value, which is zero on a new hero.
            if (this.criticalChance > 0)
                this.criticalCoef = this.heroStats.GetStatConstant(HeroStats.BonusType.Critical);

            //Recompute roarCoef AND roarTime
            this.roarTime = (SecureInt)(int)((this.heroStats.GetRoarBonus(level) + GetEquipmentBonus(HeroStats.BonusType.Roar))*WorldStats.FRAME_NUMBER_FOR_1000MS);
            // roarTime is the stat roar bonus plus the item roar bonus, scaled by
            // WorldStats.FRAME_NUMBER_FOR_1000MS and truncated to int; GetRoarTime returns this
            // scaled value.
            if ((int)this.roarTime > 0)
                this.roarCoef = this.heroStats.GetStatConstant(HeroStats.BonusType.Roar);

            //Recompute berserkBonus
            this.berserkBonus = this.heroStats.GetBerserkBonus(level) + GetEquipmentBonus(HeroStats.BonusType.Berserk);


        }

        /// <summary>
        /// Gets the list of items currently on the hero
        /// </summary>
        /// <returns>The item list</returns>
        public List<Item> GetEquippedItems()
        {
            // The result follows inventory order, not slot order, so index 0 is whichever equipped
            // item was added to the inventory first.
            List<Item> items = new List<Item>();
            foreach (Item inventoryItem in inventory)
            {
                if (Array.IndexOf(equippedItems,inventoryItem.Id)>=0)
                    items.Add(inventoryItem);
            }
            return items;
        }
        /// <summary>
        /// Gets the item in a specified slot
        /// </summary>
        /// <param name="type">The type of item in the slot</param>
        /// <param name="slotId">The slotId</param>
        /// <returns>The item currently equipped on this hero</returns>
        public Item GetEquippedItem(HeroStats.ItemType type, int slotId)
        {
            // Finds the slot for the type and slot number, then the inventory item carrying that
            // slot's Id; returns null when no inventory item has that Id.
            return inventory.Find(i => i.Id == equippedItems[TranslateSlotIdToEquipId(type, slotId)]);
        }
        /// <summary>
        /// Returns the Stats influenced by the player level
        /// </summary>
        /// <returns>An array of BonusType influenced by level</returns>
        public HeroStats.BonusType[] GetInfluencedStats()
        {
            return heroStats.GetInfluencedStats();
        }

        /// <summary>
        /// Computes the bonus from equipment on the specified stat
        /// </summary>
        /// <param name = "stat">The stat to update</param>
        /// <returns>The new bonus</returns>
        public float GetEquipmentBonus(HeroStats.BonusType stat)
        {
            float newBonus = 0f;
            // Sums the stat over every inventory item whose Id sits in any slot; unequipped items
            // add nothing.
            foreach (Item item in inventory)
            {
                if (Array.IndexOf(equippedItems, item.Id) >= 0)
                    newBonus += item.GetStatBonus(stat);
            }
            return newBonus;
        }

        /// <summary>
        /// Recursive method to compute bonuses 
        /// because some items bonuses affects other item bonuses
        /// </summary>
        /// <param name="currValue">The value to add to</param>
        /// <param name="stat">The stat to update</param>
        /// <param name="equippedItemId">The id of the equipped item on this hero</param>
        /// <returns>The new bonus</returns>
        public float GetRecursiveBonusWithEquipment(float currValue, HeroStats.BonusType stat, int equippedItemId)
        {
            // Walks slots 0 to 2 in order, each slot multiplying the running value by its item's
            // bonus, so later items compound on earlier ones and an empty slot adds 0. With base
            // speed 1.0, slot 0 bonus 0.1, slot 1 bonus 0.2 and slot 2 empty, the steps give 0.1,
            // then 1.1 × 0.2 = 0.22, then 0, so RefreshCache gets a bonus of 0.32 and a speed of
            // 1.32.
            float newBonus = 0f;
            foreach (Item item in inventory)
            {
                // IndexOf returns the slot holding this item, so this matches the item in slot
                // equippedItemId.
                if (Array.IndexOf(equippedItems, item.Id) == equippedItemId)
                {
                    newBonus = currValue * item.GetStatBonus(stat);
                    break;
                }
            }

            // Recursion stops after slot 2; the next call receives the value already raised by
            // this slot's bonus.
            return newBonus + (equippedItemId >= 2 ? 0f : GetRecursiveBonusWithEquipment(currValue + newBonus, stat, ++equippedItemId));
        }


        #region Hero specific functions
        #region Stats
          public override int GetMaxHP()
        {
            // Reports 1 while RefreshCache has not yet assigned maxHP.
            if (maxHP == null)
                return 1;
            return maxHP.Get();
        }

        public int GetBaseHP()
        {
            // Unlike GetMaxHP, this leaves out the armor multiplier.
            return heroStats.GetHP(level.Get()) + (int)GetEquipmentBonus(HeroStats.BonusType.Health);
        }

        protected override float GetBaseShootingSpeed()
        {
            return baseShootingSpeed;
        }

        public override int GetShootingDamages()
        {
            return damageDealt.Get();
        }

        
        public override float GetEvasionChance()
        {
            return this.evasionChance;
        }

        public override float GetCriticalChance()
        {
            return this.criticalChance;
        }

        public override float GetCriticalCoef()
        {
            return this.criticalCoef;
        }

        public override float GetRoarCoef()
        {
            return this.roarCoef;
        }

        public override int GetRoarTime()
        {
            return (int)this.roarTime;
        }

        public override float GetBerserkAttackSpeedBonus()
        {
            return this.berserkBonus;
        }

        /// <summary>
        /// Attack speed and damage berserk bonuses share the same cached value.
        /// </summary>
        public override float GetBerserkDamageBonus()
        {
            return this.berserkBonus;
        }

        public float GetWallDamageMod()
        {
            return this.heroStats.GetWallDamageMod();
        }
        #endregion
        #region Hero Throne management
        public int GetHeroLevelCap()
        {
            // levelCapIndex indexes the hero throne stats list, and the cap is that entry's max
            // level.
            return WorldStats.GetInstance().GetHeroThroneStats()[levelCapIndex.Get()].GetHeroMaxLevel();
        }


        public int GetHeroLevelCapIndex()
        {
            return levelCapIndex.Get();
        }
        
        public int GetThroneId()
        {
            return heroesThroneId;
        }

        public void SetThroneId(int throneId)
        {
            this.heroesThroneId = throneId;
        }

        public bool IsOnThrone(bool neagate = false)
        {
            // With neagate true the test is inverted, returning true when the hero is not on a
            // throne.
            return !neagate ? GetThroneId() != -1 : GetThroneId() == -1;
        }

        #endregion
        #region Levely things
        public int GetExp()
        {
            return this.xp.Get();
        }
        /// <summary>
        /// Gets the experience required to reach next level
        /// </summary>
        /// <returns>The Experience</returns>
        public int GetExpForNextLevel()
        {
            return this.xpForNextLevel.Get();
        }
        
        /// <summary>
        /// Gets the experience required to reach the specified level
        /// </summary>
        /// <param name="level">The level</param>
        /// <returns>The Experience</returns>
        public int GetExpForLevel(int level)
        {
            // Passes level + 1, matching how xpForNextLevel is computed, so
            // GetExpForLevel(GetLevel()) equals GetExpForNextLevel() once the cache is fresh.
            return heroStats.GetXpForLevel(level+1);
        }

        public int GetLevel()
        {
            return this.level.Get();
        }
		
		public HeroStats.Type GetHeroType()
		{
			// Reads the type from heroStats rather than from the heroType field.
			return heroStats.GetHeroType();
		}
        #endregion
        #region Special attack

        
        public int GetSpecialAttackId()
        {
            // The set's attack is used only when replaceSpecialAttack is on and
            // HasItemSkillAvailable confirms three equipped items of one Skill set; items[0] then
            // stands for the whole set.
            if(replaceSpecialAttack)
            { 
                List<Item> items = GetEquippedItems();

                if ( HasItemSkillAvailable() )
                    return WorldStats.GetInstance().GetItemSetStats( items[0].SpecialSetID ).GetSpecialAttackID();
            }

            return heroStats.GetSpecialAttackId();
        }

        public int GetDefaultSpecialAttackId()
        {
            return heroStats.GetSpecialAttackId();
        }

        public int GetSetSpecialAttackId()
        {
            if(HasItemSkillAvailable())
            { 
                List<Item> items = GetEquippedItems();
                return WorldStats.GetInstance().GetItemSetStats( items[0].SpecialSetID ).GetSpecialAttackID();
            }

            // -1 when no complete Skill set is equipped.
            return -1;
        }

        public bool ForceClassicTargeting()
        {
            int specialAttackId = GetSpecialAttackId();
            return SpecialAttackStats.IsIdWithClassicTargeting(specialAttackId);
        }
        #endregion
        #region Training
        public int GetTargetLevel()
        {
            // Never reports below the current level, so a target left behind after levelling past
            // it is ignored.
            if (this.targetLevel.Get() < this.level.Get())
                return this.level.Get();
            else
                return this.targetLevel.Get();
        }
        
        public void SetTargetLevel( int targetLevel )
        {
            this.targetLevel.Set(targetLevel);
        }
        #endregion
        #region Healing
        public bool IsHeroHealing()
        {
            // A zero timestamp means no healing is running; StopHealingHero puts it back to zero.
            return (startHealingTimestamp != 0);
        }
        public void StartHealing()
        {
            // Healing starts only if hp is below max and no heal is in progress, so a repeated
            // call does not restart the clock.
            if(GetHPDiffFromCurrentToMax() > 0 && !IsHeroHealing())
                startHealingTimestamp = GameManager.GetTimeNowInMiliseconds();
        }
        public int GetHPDiffFromCurrentToMax()
        {
            return Mathf.Max(GetMaxHP() - GetHP(), 0);
        }
        public float GetHealthPercentageHealed()
        {
            float res = GetHealingProgress();
            // Reaching full progress ends healing as a side effect, applying the healed hp and
            // clearing the timestamp.
            if ( res == 1.0f )
                StopHealingHero();
            return res;
        }

        private float GetHealingProgress()
        {
            // percentage based on the heal time in relation to max hp to max hp, not required to heal for more than the base cost
            float totalHealTimeAssumingFullHeal = GetTotalTimeToHealHeroInMilliseconds();
            // Progress is elapsed milliseconds divided by the fixed total heal time, clamped to
            // 0..1; 64000 ms after the start gives 0.5, and 200000 ms gives 1.
            return Mathf.Max( Mathf.Min( (GameManager.GetTimeNowInMiliseconds() - startHealingTimestamp) / totalHealTimeAssumingFullHeal, 1.0f ), 0.0f );
        }
        
        public long GetTotalTimeToHealHeroInMilliseconds()
        {
            // The duration is the same however much hp is missing.
            return 128000L;
        }
        public void StopHealingHero()
        {
            if (!IsHeroHealing())
                return;
            // Adds the missing hp scaled by progress, capped at max HP; with max 500, hp 300 and
            // progress 0.5, round(200 × 0.5) = 100, so hp becomes 400. Progress must be read
            // before the timestamp is cleared.
            hp += Mathf.Min( Mathf.RoundToInt(GetHPDiffFromCurrentToMax() * GetHealingProgress()), GetMaxHP());
            startHealingTimestamp = 0;
        }
        #endregion

        #region Equipment

        /// <summary>
        /// Spends xpAdded across level-ups until it runs out or the level cap is reached; xp left
        /// over at the cap is discarded. Example: at level 3 with xp 40 and 100 needed, adding 150
        /// reaches level 4 with 90 left and xp reset to 0; if level 5 needs 120, the loop ends with
        /// xp 90 and leveledUpFrom recording 3.
        /// </summary>
        public void AddXp(int xpAdded)
        {
            //We compute how much xp and level we are going to gain.
            int xpForNextLevel = this.xpForNextLevel.Get();
            int xp = this.xp.Get();
            int level = leveledUpFrom = this.level.Get();
            int maxLevel = GetHeroLevelCap();
            bool levelUp = false;
            while (level < maxLevel && xpAdded > 0) //While there's still some xp and we're not at max level
            {
                if (xp + xpAdded >= xpForNextLevel) //We're leveling up
                {
                    this.level.Set(++level);
                    // Only the xp missing for this level is consumed; the rest carries into the
                    // next pass.
                    xpAdded -= xpForNextLevel - xp;
                    this.xp.Set(0);
                    xp = 0;
                    xpForNextLevel = this.heroStats.GetXpForLevel(level + 1);
                    this.xpForNextLevel.Set(xpForNextLevel);
                    levelUp = true;
                }
                else //We're not leveling up, that's the last loop
                {
                    this.xp.Set(xp + xpAdded);
                    xpAdded = 0;
                }
            }
            // leveledUpFrom stays set only when the level actually rose.
            if ( leveledUpFrom == level )
                leveledUpFrom = -1;

            if (levelUp)
            {
                int currHp = this.hp;
                RefreshCache();//We are updating the max health value;
                this.hp = currHp;//We reset HP because RefreshCache() has reset it to max
            }
            


        }
        #endregion
		
		#region Inventory
        
		public List<Item> GetInventory()
		{
			return inventory;
		}
        /// <summary>
        /// Adds the item in the inventory
        /// </summary>
        /// <param name="item">The item</param>
        public void InsertItemInInventory(Item item)
		{
			// Overwrites the item's Id with the next counter value, so an item must be inserted
			// before any slot refers to it by Id.
			item.Id = lastItemId++;
			inventory.Add(item);
		}

        public int PeekOnNewAbility()
        {
            // Consumes the set Id left by PeekOnNewItem once; the next call returns -1 until
            // another special item is seen.
            if (lastSeenItemSetID > -1)
            {
                int _lastSeenItemSetID = lastSeenItemSetID;
                lastSeenItemSetID = -1;
                // Reports the set's special attack when more than two slots are covered by
                // inventory items of that set, and the set exists and is of Skill type.
                if (CountSpecialItemsFromSet(_lastSeenItemSetID) > 2
                    && WorldStats.GetInstance().GetItemSetStats(_lastSeenItemSetID) != null
                    && WorldStats.GetInstance().GetItemSetStats(_lastSeenItemSetID).GetSetType() == ItemSetStats.SetType.Skill)
                    return WorldStats.GetInstance().GetItemSetStats(_lastSeenItemSetID).GetSpecialAttackID();
            }
            return -1;
        }

        public Item PeekOnNewItem()
        {
			// RemoveItem can push itemsSeen below zero, so it is clamped here.
			if( itemsSeen < 0 )
				itemsSeen = 0;
			
			int inventoryCount = inventory.Count;
			int itemsLeftToSee = inventory.Count - itemsSeen;
            // Returns the oldest unseen item: with 5 items and itemsSeen 3, itemsLeftToSee is 2,
            // index 5 - 2 = 3 is returned, and itemsSeen becomes 4.
            if (itemsLeftToSee > 0 && itemsLeftToSee <= inventoryCount)
            {
                ++itemsSeen;
                Item item = inventory[inventoryCount - itemsLeftToSee];
                // A special item also arms PeekOnNewAbility with its set Id.
                if (item.ItemRarity == Item.Rarity.Special)
                    lastSeenItemSetID = item.SpecialSetID;
                return item;
            }

            return null;
        }

        /// <summary>
        /// Does the inventory contain a special item x set Y
        /// it is used to prevent the user from equipping two items of the same type from the same set
        /// because of the second set bonus
        /// </summary>
        /// <param name="equip"></param>
        /// <returns>true if user already have an item of the equip set</returns>
        public bool CheckIfSpecialItemIsInInventory(Item item, int id = 0)
        {
            // id skips that many matches first, so id 0 accepts any match and id 1 needs at least
            // two special items of the same set and type.
            for (int i = 0; i < inventory.Count; ++i)
                if (inventory[i].ItemRarity == Item.Rarity.Special
                && inventory[i].SpecialSetID == item.SpecialSetID
                && inventory[i].Type == item.Type
                && id-- <= 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Counts the special items from a specified set
        /// </summary>
        /// <param name="setID">The setId</param>
        /// <returns>The count</returns>
        public int CountSpecialItemsFromSet(int setID)
        {            
            // Distinct stops a type used by several slots from being counted twice, since
            // CountHowNeedsItemToFinishSet already counts every slot of that type.
            List<HeroStats.ItemType> heroUsedItemTypes = new List<HeroStats.ItemType>(heroStats.GetUsedItemTypes());
            heroUsedItemTypes =  heroUsedItemTypes.Distinct().ToList(); //removes duplicates

            int needToFinishSetCount = 0;
            foreach (HeroStats.ItemType itemType in heroUsedItemTypes )
                needToFinishSetCount += CountHowNeedsItemToFinishSet(itemType, setID);

            // Total slots minus the slots still lacking a set item. With slot types [A, B, B] and
            // one set item each of types A and B in the inventory, A needs 0 and B needs 1, giving
            // 3 - 1 = 2. Unequipped items count too.
            return heroStats.GetUsedItemTypes().Count() - needToFinishSetCount;
        }
        /// <summary>
        /// Counts the bonus items from a specified set
        /// </summary>
        /// <param name="setID">The setId</param>
        /// <returns>The count</returns>
        public int CountBonusItemsFromSet(int setID)
        {
            int count = 0;
            for (int i = 0; i < inventory.Count; ++i)
                if (inventory[i].ItemRarity == Item.Rarity.BonusSpecial && inventory[i].SpecialSetID == setID)
                    ++count;

            return count;
        }
        /// <summary>
        /// Gets the item in inventory corresponding to parameters
        /// </summary>
        /// <param name="type">The item type</param>
        /// <param name="rarity">The item rarity</param>
        /// <param name="setID">The item set ID</param>
        /// <returns></returns>
        public int GetItemInInventory(HeroStats.ItemType type, Item.Rarity rarity, int setID)
        {
            for (int i = 0; i < inventory.Count; ++i)
                if (inventory[i].ItemRarity == rarity
                 && (!(rarity == Item.Rarity.Special || rarity == Item.Rarity.BonusSpecial) || inventory[i].SpecialSetID == setID)
                 && inventory[i].Type == type)
                return i;

            return -1;
        }

        private int CountHowNeedsItemToFinishSet(HeroStats.ItemType type, int setID)
        {
            // Slots of this type minus matching special set items in the inventory, floored at
            // zero so surplus items of one type do not offset another type.
            int countInstancesOfItemTypeOnHero = heroStats.GetUsedItemTypes().Where(t => t == type).Count();
            int countInstancesOfItemTypeFromSetInInventory = inventory.Where(i => i.Type == type && i.SpecialSetID == setID && i.ItemRarity == Item.Rarity.Special).Count(); 
            return Mathf.Max(countInstancesOfItemTypeOnHero - countInstancesOfItemTypeFromSetInInventory, 0);
        }

        public bool NeedsItemToFinishSet(HeroStats.ItemType type, int setID)
        {
            return CountHowNeedsItemToFinishSet(type,setID) > 0;
        }

        /// <summary>
        /// GetInventorySize
        /// </summary>
        /// <returns></returns>
        public int GetInventorySize()
        {
            // Equipped items stay in the inventory, so each occupied slot adds room: 24 with two
            // items equipped gives 26.
            int slotCount = maxInventorySize;
            for (int i = 0; i < 3; ++i)
                if (equippedItems[i] != -1)
                    ++slotCount;
            return slotCount;
        }

        /// <summary>
        /// isInventoryFull
        /// </summary>
        /// <returns></returns>
        public bool isInventoryFull()
        {
            // Full once the inventory count reaches that size.
            return GetInventorySize() <= inventory.Count;
        }

        /// <summary>
        /// EquipItem
        /// </summary>
        /// <param name="item">The item</param>
        /// <param name="slotId">The slotId</param>
        public void EquipItem(Item item, int slotId = 0)
        {
            // Overwrites whatever Id the slot held; the previous item stays in the inventory,
            // unequipped.
            equippedItems[TranslateSlotIdToEquipId(item.Type,slotId)] = item.Id;
            RefreshCache();
        }
        
        public bool IsItemEquiped(Item item)
        {
            for (int i = 0; i < 3; ++i)
                if (equippedItems[i] == item.Id) return true;

            return false;
        }

        /// <summary>
        /// TranslateSlotId
        /// </summary>
        /// <param name="type">The item type</param>
        /// <param name="slotId">The slot id</param>
        /// <returns></returns>
        public int TranslateSlotIdToEquipId(HeroStats.ItemType type, int slotId)
        {
            // Returns the index of the slotId-th occurrence of type in the hero's slot types: for
            // [A, B, B], type B with slotId 1 finds 1, then searches from 2 and gets 2.
            // Array.IndexOf yields -1 when the type does not occur.
            int equipId = Array.IndexOf(heroStats.GetUsedItemTypes(), type);
            for (int i = 0; i < slotId; ++i)
                equipId = Array.IndexOf(heroStats.GetUsedItemTypes(), type, equipId + 1);
            return equipId;
        }

        /// <summary>
        /// Gets the total number of slots on the hero for the specified item type.
        /// </summary>
        /// <param name="type">The item type</param>
        /// <returns></returns>
        public int CountEquipSlots(HeroStats.ItemType type)
        {
            return heroStats.GetUsedItemTypes().Where(t => t == type).Count();
        }

        /// <summary>
        /// Is the slot currently taken for the specified item type?
        /// </summary>
        /// <param name="type">The item type.</param>
        /// <param name="slotId">The slotId.</param>
        /// <returns>The result</returns>
        public bool IsEquipSlotFree(HeroStats.ItemType type, int slotId = 0)
        {
            return equippedItems[TranslateSlotIdToEquipId(type, slotId)] == -1;
        }

        /// <summary>
        /// Removes the item from both inventory and Equip slots
        /// </summary>
        /// <param name="item">The item to remove</param>
        public void RemoveItem(Item item)
        {
            // Clears every slot holding the item's Id before the item leaves the inventory.
            for (int i = 0; i < 3; ++i)
            {
                if (equippedItems[i] == item.Id)
                    equippedItems[i] = -1;
                RefreshCache();
            }
            // A removed item lowers itemsSeen unless its hash equals the fixed marker string that
            // FromString also uses to skip items.
            if (inventory.Remove(item))
                if (item.hash!="<N3w173M<")
					--itemsSeen;
        }

		public int GetEquippedItemsAverageLevel()
		{
            float averageLevel = 0;
            foreach (Item inventoryItem in inventory)
            {
                if (Array.IndexOf(equippedItems, inventoryItem.Id)>=0)
                    averageLevel += inventoryItem.Level;
            }
            // Always divides by 3, so empty slots count as level zero: items of level 6 and 9 in
            // two slots give 5.
            return (int)(averageLevel / 3);
		}
		
		public bool IsHeroFullyEquiped()
		{
			bool res=true;
			for (int i = 0; i < 3; ++i)
				res = res && equippedItems[i] != -1;
			return res;
		}

        /// <summary>
        /// Gets the highest item rarity present in inventory
        /// </summary>
        public int GetMaxItemRarity()
        {
            int maxRarity = 0;
            for (int i = 0; i < inventory.Count; ++i)
                maxRarity = Math.Max((int)inventory[i].ItemRarity, maxRarity);

            return maxRarity;
        }
        #endregion
        public bool HasItemSkillAvailable()
        {
            List<Item> itemHero = GetEquippedItems();
            // Requires exactly three equipped items sharing one set Id above -1, and that set's
            // type must be Skill.
            return itemHero.Count == 3 && itemHero[0].SpecialSetID > -1 && WorldStats.GetInstance().GetItemSetStats(itemHero[0].SpecialSetID).GetSetType() == ItemSetStats.SetType.Skill
                && itemHero[1].SpecialSetID == itemHero[0].SpecialSetID && itemHero[2].SpecialSetID == itemHero[0].SpecialSetID;
        }
        #endregion

        /// <summary>
        /// Raises the level-cap index unless it is already the last one
        /// </summary>
        public void IncrementHeroLevelCapIndex()
        {
            if ( levelCapIndex.Get() < WorldStats.GetInstance().GetHeroThroneStats().Count-1 )
                levelCapIndex.Set(levelCapIndex.Get()+1);
        }

        
        public void IncreaseHeroLevelByTraining()
        {
            // Jumps straight to the target level; RefreshCache then sets hp to the new max, unlike
            // AddXp, which keeps current hp.
            level.Set(GetTargetLevel());
            RefreshCache();
        }

        public bool IsActive()
        {
            return this.heroesThroneId != -1;
        }

        public bool HasLeveledRecently()
        {
            // Stays true until ResetLevelUpFlag or an AddXp call that gains no level.
            return leveledUpFrom != -1;
        }

        public int GetPreviousLevel()
        {
            return leveledUpFrom;
        }

        public void ResetLevelUpFlag()
        {
            leveledUpFrom = -1;
        }

        /// <summary>
        /// Sets player's level to specified level, not affecting player's experience
        /// </summary>
        public void SetSpecificLevel( int targetLvl )
        {
            // xp is kept as it is, while xpForNextLevel and the other stats are recomputed by
            // RefreshCache; the cap index comes from WorldStats for the new level.
            level = new IntProtected(targetLvl);
            levelCapIndex = new IntProtected(WorldStats.GetInstance().GetHeroThroneStatsIndexForLevel(targetLvl));
            RefreshCache();
        }

		public override void Reset()
		{
            this.trapMark = false;
			// Marks the hero as having no battle grid cell before the base reset runs.
			m_battleContextGridCell = new Point(-1, -1);
			
			base.Reset();
		}

		public bool HasPet()
		{
			return Pet != HeroStats.Pet.None;
		}

              
        /// <summary>
        /// Field order: type, level, cap index, xp, three slot Ids, inventory count, each item,
        /// healing timestamp, throne Id, last item Id, items seen, replace flag as 1 or 0, raw
        /// crafts value, pet, level cap version and target level. FromString reads this exact
        /// order, so new fields belong at the end.
        /// </summary>
        public void SerializeToString(StringBuilder output)
        {
            string separator = "*";
            output.Append(((int)heroType).ToString());
            output.Append(separator);
            output.Append(level.Get().ToString());
            output.Append(separator);
            output.Append(levelCapIndex.Get().ToString());
            output.Append(separator);
            output.Append(xp.Get().ToString());
            output.Append(separator);
            for (int i = 0; i < 3; ++i)
            {
                output.Append(equippedItems[i].ToString());
                output.Append(separator);
            }
            output.Append(inventory.Count.ToString());
            output.Append(separator);
            foreach (Item inventoryItem in inventory)
            {
                // Each item must serialize without the '*' separator, because FromString reads it
                // back as a single token.
                inventoryItem.SerializeToString(output);
                output.Append(separator);
            }
            output.Append(startHealingTimestamp.ToString());
            output.Append(separator);
            output.Append(heroesThroneId.ToString());
            output.Append(separator);
            output.Append(lastItemId.ToString());
            output.Append(separator);
            output.Append(itemsSeen.ToString());
            output.Append(separator);
            output.Append(this.replaceSpecialAttack?"1":"0");
            output.Append(separator);
            // Writes the stored encoded value, not the count; FromString sets it back as it is.
            output.Append(this.craftsMadeRecentely.Get().ToString());
            output.Append(separator);
            output.Append(((int)this.Pet).ToString());
            output.Append(separator);
            output.Append(this.levelCapVersion.ToString());
            output.Append(separator);
            output.Append(this.targetLevel.Get().ToString());
        }

        public static Hero FromString(string data, string playerDataVersion, int playerId)
        {
            char c = '*';
            string[] split = data.Split(c); //Quicker to split all of it and read it
            int k = 0;
            HeroStats.Type heroType = (HeroStats.Type)int.Parse(split[k++]);
            IntProtected  level      = new IntProtected(int.Parse(split[k++]));
            IntProtected  levelCapIndex= new IntProtected(int.Parse(split[k++]));
            IntProtected  xp         = new IntProtected(int.Parse(split[k++]));
            // Built with an empty inventory; slot Ids and items are filled in afterwards, and the
            // RefreshCache at the end recomputes stats with them.
            Hero hero = new Hero(heroType, xp, level, levelCapIndex);
            hero.playerId = playerId;
            for (int i = 0; i < 3; ++i)
                hero.equippedItems[i] = int.Parse(split[k++]);
            int inventoryCount = int.Parse(split[k++]);
            for (int i = 0; i < inventoryCount; ++i)
            {
                // Every item token is consumed even when the item is dropped, keeping k aligned;
                // items whose hash equals the marker are not added.
                Item item = Item.FromString(split[k++], hero, playerDataVersion);
                if (item.hash != "<N3w173M<")
                    hero.inventory.Add(item);
            }
            // Fields from here on are read only if the string still has tokens, so shorter strings
            // load with defaults.
            if ( k < split.Length )
                hero.startHealingTimestamp = WorldStats.ParseLong(split[k++]);
            
            if ( k < split.Length )
                hero.heroesThroneId = int.Parse(split[k++]);
            
            if ( k < split.Length )
                hero.lastItemId = int.Parse(split[k++]);
            
            // k is advanced inside the condition, hence split[k - 1]; a missing or empty token
            // gives 0.
            if ( k < split.Length && split[k++] != string.Empty )
                hero.itemsSeen = int.Parse(split[k - 1]);
            else
                hero.itemsSeen = 0;
            
            // A missing or empty token leaves the flag true.
            if ( k < split.Length && split[k] != string.Empty )
                hero.replaceSpecialAttack = split[k++][0] == '1';
            else
                hero.replaceSpecialAttack = true;

            if ( k < split.Length )
                hero.craftsMadeRecentely.Set(int.Parse(split[k++]));

            if ( k < split.Length )
            {
                hero.Pet = (HeroStats.Pet)int.Parse(split[k++]);
            }

            if ( k < split.Length )
            {
                hero.levelCapVersion = int.Parse(split[k++]);
            }
            else
            {
                // assume a legacy version
                hero.levelCapVersion = HeroThroneStats.LEVEL_CAP_VERSION;
                // Without the version field, the stored cap index is halved with integer division,
                // so 5 becomes 2.
                hero.levelCapIndex.Set( (hero.levelCapIndex.Get()) / 2 );
            }

            if ( k < split.Length )
            {
                // When absent, the constructor's value, the loaded level, is kept.
                hero.targetLevel = new IntProtected(int.Parse(split[k++]));
            }

            // Needed because the constructor's refresh ran before the equipment was loaded; this
            // also sets hp to max.
            hero.RefreshCache();
            return hero;
        }
    }
}
