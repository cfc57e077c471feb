/*
 * Tracks a player's achievement progress as a table of integers indexed by achievement ID and
 * level, shaped from the WorldStats achievement stats. An entry is 0 while locked, -1 when
 * completed and -2 when collected; a positive entry is an active level holding its progress plus
 * one. Update unlocks level 0 of each achievement by townhall level. The Update* helpers feed game
 * events into UpdateSpecificAchievement, which advances the active level and carries progress into
 * the next one. CollectReward turns one completed level into gems and experience, and a parallel
 * per-ID list flags fresh unlocks. The table round-trips through a '*'-separated string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SOLNOZO.Model
{
	public class Achievements
	{
		public const int ACHIEVEMENT_LOCKED = 0;//Not unlocked
		public const int ACHIEVEMENT_COMPLETED = -1;//Completed
		public const int ACHIEVEMENT_COLLECTED = -2;//Completed and collected
		
		public const int REWARD_GEMS = 0;
		public const int REWARD_EXPERIENCE = 1;
		public const int REWARD_ACHIEVEMENT_LEVEL = 2;
		
		public const int OLD_ACHIEVEMENT = 0; // pre TH9 achievement (collected or not)
		public const int NEW_ACHIEVEMENT = 1; // new TH9 achievement not opened yet in UI
		public const int SEEN_NEW_ACHIEVEMENT = 2; // old (collected or not) + new TH9 achievement already seen in UI
		
		/// <summary>
		/// isAdditive tells listeners whether the level-0 condition type is TYPE_ADDITIVE, that is,
		/// whether value is an increment or an absolute value.
		/// </summary>
		public delegate void OnAchievementProgress(int id, int value, bool isAdditive);
		public OnAchievementProgress OnAchievementProgressEvent;

		/// <summary>
		/// The outer index is the achievement ID and the inner index is the level. Sizes follow the
		/// stats layout at construction, and the other methods index the stats and this table with
		/// the same indices.
		/// </summary>
		public List<List<int>> progression = new List<List<int>>();

		#region NEW_ACHIEVEMENT_MODIFICATION
		/// <summary>
		/// Holds one flag per achievement ID. Update sets it to NEW_ACHIEVEMENT on unlock, and
		/// CollectReward sets it back to OLD_ACHIEVEMENT.
		/// </summary>
		private List<short> newAchievements = new List<short>();
		#endregion

		/// <summary>
		/// Every entry starts locked and every flag starts as OLD_ACHIEVEMENT. FromString fills
		/// values into this default shape.
		/// </summary>
		public Achievements()
		{
			List<List<AchievementStats>> availableAchievements = WorldStats.GetInstance().GetAchievementStats();
			for (int i = 0; i < availableAchievements.Count; i++)
			{
				//Initialize Achivement Data Lists
				progression.Add(new List<int>());
				newAchievements.Add(OLD_ACHIEVEMENT);
				for (int j = 0; j < availableAchievements[i].Count; j++)
				{
					progression[i].Add(ACHIEVEMENT_LOCKED);
				}
			}
		}
		
		/// <summary>
		/// Afterwards progression is null, so any later call that reads it throws.
		/// </summary>
		public void Destroy()
		{
			progression.Clear();
			progression = null;
			OnAchievementProgressEvent = null;
		}

		/// <summary>
		/// Returns the live table, not a copy, so changes made by callers alter this object's
		/// state.
		/// </summary>
		public List<List<int>> GetAllAchievementsProgression()
		{
			return progression;
		}
		
		#region NEW_ACHIEVEMENT_MODIFICATION
		public List<short> GetNewUnlockedAchievements()
		{
			return newAchievements;
		}
		
		public int GetNumberOfNewAchievements()
		{
			int count = 0;
			for (int i = 0; i < newAchievements.Count; i++)
			{
				if (newAchievements[i] == NEW_ACHIEVEMENT)
				{
					++count;
				}
			}
			
			return count;
		}
		#endregion

#region NEW_ACHIEVEMENT_MODIFICATION
		/// <summary>
		/// Counts completed but uncollected levels. The player-type filter uses each achievement's
		/// level-0 stats for all of its levels.
		/// </summary>
		public int GetAchievementsNumberToCollect(int playerAchievementType)
		{
			List<List<AchievementStats>> availableAchievements = WorldStats.GetInstance().GetAchievementStats();
			int countToCollect = 0;
			for (int i = 0; i < progression.Count; i++)
			{
				 for (int j = 0; j < progression[i].Count; j++)
				{
					 if(availableAchievements[i][0].GetAchievementPlayerType() <= playerAchievementType)
					 { //TH9 filter
						if (progression[i][j] == ACHIEVEMENT_COMPLETED)
						{
							countToCollect++;
						}
					 }
				}
			}
			return countToCollect;
		}
		#endregion
	
		/// <summary>
		/// Only level 0 is unlocked here; higher levels open in UpdateSpecificAchievement when the
		/// previous level completes. Returns true if any achievement was unlocked.
		/// </summary>
		public bool Update(int playerTHLevel)
		{
			bool anyUpdate = false;
			for (int i = 0; i < progression.Count; i++)
			{
				AchievementStats availableLevel0 = WorldStats.GetInstance().GetAchievementStatByIDAndLevel(i, 0);
				// TH9 filter, should unlock new achievements as well after update
				if (availableLevel0 != null && progression[i][0] == ACHIEVEMENT_LOCKED && this.IsUnlockable(playerTHLevel, i))
				{
					// Storing the default plus one keeps a default of 0 apart from the locked
					// marker, so a default of 0 is stored as 1.
					progression[i][0] = availableLevel0.GetDefaultValue() + 1;
					newAchievements[i] = NEW_ACHIEVEMENT; //TH9 New achievements
					anyUpdate = true;
				}
			}
			return anyUpdate;
		}
			
		/// <summary>
		/// Expects an existing level-0 stat. Update checks it for null first, and the &amp;&amp;
		/// order skips this call when it is null.
		/// </summary>
		private bool IsUnlockable(int playerTHLevel, int ID)
		{
			AchievementStats stat = WorldStats.GetInstance().GetAchievementStatByIDAndLevel(ID, 0);
			bool result = true;
			if(playerTHLevel < stat.GetUnlockLevelCondition())
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Collects only the first completed level per call, so an achievement with several
		/// completed levels needs repeated calls. With none completed, it returns 0 gems, 0
		/// experience and level -1.
		/// </summary>
		public int[] CollectReward(int ID)
		{
			int[] values = new int[3];
			values[REWARD_GEMS] = 0;
			values[REWARD_EXPERIENCE] = 0;
			values[REWARD_ACHIEVEMENT_LEVEL] = -1;

			for (int i = 0; i < progression[ID].Count; i++)
			{
				if (progression[ID][i] == ACHIEVEMENT_COMPLETED)
				{
					List<List<AchievementStats>> availableAchievements = WorldStats.GetInstance().GetAchievementStats();
					if (!string.IsNullOrEmpty(availableAchievements[ID][i].GetGooogleAchievementID()))
					{
						GooglePlayGameServices.UnlockAchievement(availableAchievements[ID][i].GetGooogleAchievementID());
					}
					progression[ID][i] = ACHIEVEMENT_COLLECTED;
					values[REWARD_GEMS] = this.GetRewardValues(ID, i)[REWARD_GEMS];
					values[REWARD_EXPERIENCE] = this.GetRewardValues(ID, i)[REWARD_EXPERIENCE];
					values[REWARD_ACHIEVEMENT_LEVEL] = i;
					newAchievements[ID] = OLD_ACHIEVEMENT; //TH9 New achievements removed
					return values;
				}
			}

			return values;
		}

		/// <summary>
		/// Two-element array indexed by REWARD_GEMS and REWARD_EXPERIENCE.
		/// </summary>
		private int[] GetRewardValues(int ID, int level)
		{
			int[] values = new int[2];

			AchievementStats availableAchievement = WorldStats.GetInstance().GetAchievementStatByIDAndLevel(ID, level);
			values[REWARD_GEMS] = availableAchievement.GetGemsReward();
			values[REWARD_EXPERIENCE] = availableAchievement.GetXpReward();

			return values;
		}

		/// <summary>
		/// For multi-level achievements, only the unbroken run of collected levels starting at
		/// level 0 is counted, because j moves on only past collected entries. So [-2,-2,-1] counts
		/// 2 and [-2,-1,-2] counts 1.
		/// </summary>
		public int GetNumberOfCollectedAchievements()
		{
			int collectedAchievements = 0;

			for (int i = 0; i < progression.Count; i++)
			{
				int j = 0;
				int newProgression = 0;
				if (progression[i].Count == 1)
				{
					newProgression = progression[i][j];
					if(newProgression == ACHIEVEMENT_COLLECTED)
					{
						collectedAchievements++;
					}
				}
				else
				{
					newProgression = progression[i][j];
					for (int k = 0; k < progression[i].Count; k++)
					{
						if (newProgression == ACHIEVEMENT_COLLECTED)
						{
							collectedAchievements++;
							if (++j < progression[i].Count)
							{
								newProgression = progression[i][j];
							}
						}
					}
				}
			}

			return collectedAchievements;
		}

		/// <summary>
		/// Divides the raw stored entry by the level's first goal, and the float cast avoids
		/// integer division. The entry still carries the +1 offset and is negative once completed.
		/// A stored 3 against a goal of 10 gives 0.3.
		/// </summary>
		public float GetPercentageProgress(int ID, int level)
		{
			float progress = (float)this.progression[ID][level] / WorldStats.GetInstance().GetAchievementStatByIDAndLevel(ID, level).GetGoals()[0];
			return progress;
		}

		/// <summary>
		/// The event fires before the player-type filter and the active check, so listeners hear of
		/// values that may leave progress unchanged. Locked, completed and collected levels are
		/// never changed here. TYPE_ADDITIVE adds value, TYPE_HIGHEST overwrites the entry with
		/// value plus one, and any other type only gets the goal check.
		/// </summary>
		public void UpdateSpecificAchievement(int ID, int value, bool updateExternalEvents = true)
		{
#region NEW_ACHIEVEMENT_MODIFICATION
			// Ignores IDs beyond the stats list, which also keeps the level-0 lookup below in
			// range.
			if(WorldStats.GetInstance().GetAchievementStats().Count <= ID)
				return;
#endregion

			//Get available achievement stats
			AchievementStats availableAchievement = WorldStats.GetInstance().GetAchievementStatByIDAndLevel(ID, 0);
						
			if(OnAchievementProgressEvent != null)
			{
				if(updateExternalEvents)
				{
					OnAchievementProgressEvent(ID, value, availableAchievement.GetConditionType() == AchievementStats.TYPE_ADDITIVE);//adding up
				}
			}

			if (this.progression.Count > ID)
			{
				#region NEW_ACHIEVEMENT_MODIFICATION
				if(GameManager.Instance == null || GameManager.GetPlayerData() == null || availableAchievement.GetAchievementPlayerType() > GameManager.GetPlayerData().GetPlayerAchievementType())//TH9 filter
					return;
				#endregion

				if (this.progression[ID].Count == 1)
				{
					if (this.progression[ID][0] > 0)
					{
						int categoryType = availableAchievement.GetConditionType();
						switch (categoryType)
						{
							case AchievementStats.TYPE_ADDITIVE:
								int addValue = this.progression[ID][0] + value;
								this.progression[ID][0] = addValue;
								break;

							case AchievementStats.TYPE_HIGHEST:
								//Only supporting highest as default achievement. Should not be a multilevel achievement.
								int newValue = value + 1;
								this.progression[ID][0] = newValue;
								break;
						}

						//Check if should unlock.
						if (availableAchievement.GetGoals()[0] <= (this.progression[ID][0] - 1))
						{
							this.progression[ID][0] = ACHIEVEMENT_COMPLETED;
						}
					}
				}
				else
				{
					// Walks the levels in order and skips those that are not active. It stops at
					// the first active level that stays below its goal.
					for (int j = 0; j < this.progression[ID].Count; j++)
					{
						if (this.progression[ID][j] > 0)
						{
							availableAchievement = WorldStats.GetInstance().GetAchievementStatByIDAndLevel(ID, j);
							int categoryType = availableAchievement.GetConditionType();
							switch (categoryType)
							{
								case AchievementStats.TYPE_ADDITIVE:
									int addValue = this.progression[ID][j] + value;
									this.progression[ID][j] = addValue;
									break;

								case AchievementStats.TYPE_HIGHEST:
									int newValue = value + 1;
									this.progression[ID][j] = newValue;
									break;
							}

							//Check if should unlock.
							if (availableAchievement.GetGoals()[0] <= (this.progression[ID][j] - 1))
							{
								//Unlock continuation for multilevel achievements
								if (this.progression[ID].Count > 1 && j < (this.progression[ID].Count - 1))
								{
									// For additive types the next level is seeded with the value
									// before this update, because the loop reaches that level next
									// in the same pass and adds value again. With goals [5,10],
									// stored [4,0] and value 2, level 0 becomes 6 and completes,
									// level 1 is seeded with 4 and then becomes 6, giving [-1,6].
									// For TYPE_HIGHEST the seed is value plus one, and the loop
									// writes the same value again.
									this.progression[ID][j + 1] = this.progression[ID][j] - (categoryType == AchievementStats.TYPE_ADDITIVE ? value : 0);
								}
								//Unlock level
								this.progression[ID][j] = ACHIEVEMENT_COMPLETED;
							}
							else
							{
								//Still need to work on this achievement level, aborting iteration.
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Each recruit adds 1 to its group achievement and, for some types, to a type-specific
		/// one. The nectar check runs for every type, whatever its group.
		/// </summary>
		public void UpdateTroopRecruitAchievement(int type)
		{
			if(type == TroopStats.TROOP_TYPE_ARCHER || type == TroopStats.TROOP_TYPE_WARRIOR || type == TroopStats.TROOP_TYPE_ASSASSIN)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_WALKING_UNITS, 1);

				if(type == TroopStats.TROOP_TYPE_ARCHER)
				{
					this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_ARCHERS, 1);
				}
				else if(type == TroopStats.TROOP_TYPE_WARRIOR)
				{
					this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_VIKINGS, 1);
				}
			}
			else if(type == TroopStats.TROOP_TYPE_BEAR || type == TroopStats.TROOP_TYPE_WALL_BREAKER)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_MOUNTED_UNITS, 1);

				if(type == TroopStats.TROOP_TYPE_WALL_BREAKER)
				{
					this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_WALL_BREAKERS, 1);
				}
			}
			else if(type == TroopStats.TROOP_TYPE_FAIRIES || type == TroopStats.TROOP_TYPE_FLYING_GOBLIN)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_FLYING_UNITS, 1);
			}
			else if(type == TroopStats.TROOP_TYPE_SORCERESS || type == TroopStats.TROOP_TYPE_BONE_CRUSHER || type == TroopStats.TROOP_TYPE_PIG_TANK)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_RECRUIT_X_POWERFUL_UNITS, 1);
			}

			if(WorldStats.GetInstance().GetTroopStats(type).IsNectarTavernUnit())
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_X_NECTAR_UNITS, 1);
			}
		}
		
		/// <summary>
		/// Passes the stored quantity unchanged; other production types are ignored.
		/// </summary>
		public void UpdateCurrentResourceAchievements(BuildingStats.BuildingProductionType type, int resourceQuantity)
		{
			if (type == BuildingStats.BuildingProductionType.Gold)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_GOLD_UNITS_STORED, resourceQuantity);
			}
			else if (type == BuildingStats.BuildingProductionType.Beer)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_BEER_UNITS_STORED, resourceQuantity);
			}
		}

		/// <summary>
		/// The booleans become 0 or 1 so they go through the same integer path as counts.
		/// </summary>
		public void UpdateTechTreeAchievements(bool allTechTreeCompleted, bool pigatorTechTree, bool archerTechTree, int amountOfUpgrades)
		{
			int allTechTree = allTechTreeCompleted == false ? 0 : 1;
			UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMPLETE_ALL_TECH_TREE, allTechTree);
			int pigTechTree = pigatorTechTree == false ? 0 : 1;
			UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMPLETE_PIGATOR_TECH_TREE, pigTechTree);
			int archerTree = archerTechTree == false ? 0 : 1;
			UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMPLETE_ARCHER_TECH_TREE, archerTree);
			UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMPLETE_X_FORGE_UPGRADES, amountOfUpgrades);
		}
		
		/// <summary>
		/// Passes current counts and highest levels from the player's cache. Several values feed
		/// more than one achievement, such as the townhall level, the gold factory count and the
		/// beer factory count.
		/// </summary>
		public void UpdateBuildingRelatedAchievements(Player player)
		{
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UNLOCK_TOWNHALL_LEVEL_X, player.GetTownhallLevel());
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_X_WORKERS_HOUSE, player.GetBuildersMaxCount());
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_A_X_LEVEL_FORGE, player.GetForgeMaxLevel());

			int fortBuildingsBuilt = player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_GOLD_FACTORY, true);
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_GOLD_FACTORY, fortBuildingsBuilt);

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_BEER_FACTORY, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_BEER_FACTORY, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HAVE_X_WALLS, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_WALL, true));
			
			//Update Alliance House Level
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_REPAIR_GUILD_HOUSE, player.GetGuildHouseLevel());

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_X_CANNONS, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_CANON, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_GOLD_MINE, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_GOLD_FACTORY, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_BEER_FACTORY, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_BEER_FACTORY, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_CHICKEN_TOWER, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_CHICKEN_TOWER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_HAMMER_TRAP, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_TRAP_HAMMER, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_SHEEP_TOWER, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_SHEEP_CANON, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_ASGARD_GATE, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_ASGARD_GATE, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_SECON_GOLD_CONTAINER, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_GOLD_CONTAINER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_THUNDER_TRAP, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_TRAP_LIGHTNING, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_NECTAR_CONTAINER, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_NECTAR_CONTAINER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_NECTAR_FACTORY, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_NECTAR_FACTORY, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_BUILD_NECTAR_TAVERN, player.GetBuildingQuantityOfBuildedBuildingsFromCache(BuildingStats.TYPE_NECTAR_TAVERN, true));

			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_GOLD_MINE_TO_LEVEL, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_GOLD_FACTORY, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_BEER_FACTORY_TO_LEVEL, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_BEER_FACTORY, true));
			this.UpdateSpecificAchievement(AchievementStats.UPGRADE_BEER_CONTAINER_TO_LEVEL_X_NEWMISSIONS, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_BEER_CONTAINER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_TAVERN_TO_LEVEL, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_TRAIN_CAMP, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_YOUR_GOLD_CONTAINER_TO_LEVEL_X, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_GOLD_CONTAINER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_NECTAR_CONTAINER, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_NECTAR_CONTAINER, true));
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_ASGARD_GATE_TO_LVL_2, player.GetBuildingHighestLevelFromCache(BuildingStats.TYPE_ASGARD_GATE, true));

			int thLevel = player.GetTownhallLevel();
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_UPGRADE_TH_TO_LEVEL_3, thLevel);
		}
		
		/// <summary>
		/// Aggregates over all heroes: the highest level, whether any hero is fully equipped, and
		/// the highest item rarity. Each is sent only when it is non-zero or true, so a player with
		/// no heroes sends nothing.
		/// </summary>
		public void UpdateHeroAchievements(Player player)
		{
			int maxHeroLevel = 0;
			bool isAnyHeroEquiped = false;
			int highestRarityEquiped = 0; 
			for(int i = 0; i < player.heroes.Count; ++i)
			{
				maxHeroLevel = System.Math.Max(maxHeroLevel, player.heroes[i].GetLevel());
				isAnyHeroEquiped = isAnyHeroEquiped || player.heroes[i].IsHeroFullyEquiped();
				highestRarityEquiped = System.Math.Max(player.heroes[i].GetMaxItemRarity(), highestRarityEquiped);
			}
			
			if(maxHeroLevel != 0)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HERO_LEVEL, maxHeroLevel);
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HERO_LEVEL_ADVANCED, maxHeroLevel);
			}
			
			if(isAnyHeroEquiped)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_HERO_FULLY_EQUIPED, 1);
			}
			
			if(highestRarityEquiped > 0)
			{
				this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ITEM_RARITY, highestRarityEquiped);
			}
		}

		/// <summary>
		/// Negative points are sent as 0.
		/// </summary>
		public void UpdateGuildWarAchievements(int points)
		{
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_WAR_POINTS, (points >= 0)? points : 0);
			this.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_WAR_POINTS_ADVANCED, (points >= 0)? points : 0);
		}

		/// <summary>
		/// Updates go through battle.Attacker, not through this instance, and replays and visits
		/// record nothing. Passing !battle.isMission as the third argument suppresses the progress
		/// event in mission battles. Gold looted is recorded whether or not the attacker wins, and
		/// the attacker is refreshed with its townhall level at the end.
		/// </summary>
		public void UpdateAttackerBattleAchievements(BattleContext battle)
		{
			if (battle.isReplay || battle.isVisit)
				return;
			
			if (battle.starTownhallEarned && !battle.isMission && !battle.isGuildQuestMap)
			{
				battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_DESTROY_X_PLAYER_TOWNHALL, 1);
			}
			
			if (battle.AttackerWins())
			{
				if (battle.isMission)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_WIN_ADVENTURE_MODE, 1);
				}
				else if (!battle.isGuildQuestMap)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_WIN_X_PVP_BATTLES, 1);
				}
				
				int releasedTrooperDead = 0;
				
				// Indexed by troop type, so every released troop's type must be below 41.
				int[] trooperCountByType = new int[41];
				for (int i = 0; i < 41; i++)
				{
					trooperCountByType[i] = 0;
				}
				
				for (int i = 0; i < battle.releasedTroops.Count; ++i)
				{
					if (!battle.releasedTroops[i].IsAlive())
						releasedTrooperDead++;
					trooperCountByType[battle.releasedTroops[i].GetType()]++;
				}
				
				// True when one to three released troops survive.
				if (battle.releasedTroops.Count - releasedTrooperDead < 4 && (battle.releasedTroops.Count - releasedTrooperDead) > 0)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_WIN_WITH_4_UNITS_LEFT, 1, !battle.isMission);
				}

				if (battle.releasedTroops.Count > 0 && battle.releasedTroops[0].IsAlive())
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_KEEP_FIRST_SPWANED_UNIT_ALIVE_UNTIL_THE_END, 1, !battle.isMission);
				}

				if (trooperCountByType[TroopStats.TROOP_TYPE_ARCHER] > 0 && trooperCountByType[TroopStats.TROOP_TYPE_BEAR] > 0)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMBINE_BEARS_AND_ARCHERS, 1, !battle.isMission);
				}

				if (trooperCountByType[TroopStats.TROOP_TYPE_WARRIOR] > 0 && trooperCountByType[TroopStats.TROOP_TYPE_WALL_BREAKER] > 0)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMBINE_WALLBREAKERS_AND_VIKINGS, 1, !battle.isMission);
				}

				if (trooperCountByType[TroopStats.TROOP_TYPE_FAIRIES] > 0 && trooperCountByType[TroopStats.TROOP_TYPE_ASSASSIN] > 0)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMBINE_FARRIES_AND_SPY, 1, !battle.isMission);
				}

				if (trooperCountByType[TroopStats.TROOP_TYPE_PIG_TANK] > 0 && trooperCountByType[TroopStats.TROOP_TYPE_FLYING_GOBLIN] > 0)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_COMBINE_PIGATOR_AND_HELICOPTER, 1, !battle.isMission);
				}

				if (!battle.isMission && !battle.isGuildQuestMap && battle.star100PercentEarned)
				{
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_3_STAR_VICTORIES, 1);
					battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_ADVANCED_3_STAR_VICTORIES, 1);
				}
			}
			
			battle.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_LOOT_GOLD, battle.GetGoldLooted(), !battle.isMission);

			//TH9 colour based achievement unlocking
			battle.Attacker.RefreshAchievementsWithTownHallLevel(battle.Attacker.GetTownhallLevel());
		}

		/// <summary>
		/// Updates go through battle.Defender. Replays and visits are skipped, and mission battles
		/// change no progress.
		/// </summary>
		public void UpdateDefenderBattleAchievements(BattleContext battle)
		{
			
			if (battle.isReplay || battle.isVisit)
				return;
			
			int releasedTrooperDead = 0;
			for (int i = 0; i < battle.releasedTroops.Count; ++i)
			{
				if (!battle.releasedTroops[i].IsAlive())
					releasedTrooperDead++;
			}
			
			if (!battle.isMission)
			{
				battle.Defender.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_KILL_X_UNITS_ATTACKING, releasedTrooperDead);
			}
		
			// The ratio must equal exactly 1.
			if (!battle.isMission && battle.defenderHPLeftRatio == 1f)
			{
				battle.Defender.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_NO_BUILDING_DESTROYED_DURING_DEFENCE, 1);
			}
			
			if (!battle.isMission)
			{
				battle.Defender.RefreshAchievementsWithTownHallLevel(battle.Defender.GetTownhallLevel());
			}
		}

		public void UpdateRevengeAchievement()
		{
			UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_REVENGE_X_TIMES, 1);
		}
		
		/// <summary>
		/// Null or empty data yields the default all-locked table. Entries are assigned in
		/// ID-then-level order by the current stats layout. The last element of Split is skipped
		/// because SerializeToString ends with a separator, and int.Parse throws on a non-numeric
		/// entry.
		/// </summary>
		public static Achievements FromString(string data)
		{
			char separator = '*';
			string[] values = null;
			List<List<AchievementStats>> availableAchievements = WorldStats.GetInstance().GetAchievementStats();
			Achievements achievements = new Achievements();
			
			if (data == null || data == string.Empty)
				return achievements;
				
			values = data.Split(separator);
			
			int i = 0;
			int j = 0;
			int k = 0;

			for (int n = 0; n < values.Length - 1; n++)
			{
#region NEW_ACHIEVEMENT_MODIFICATION
				int progress = int.Parse(values[i++]);
				// Values below ACHIEVEMENT_COLLECTED are reset to 0, the locked marker.
				achievements.progression[j][k] = (progress >= ACHIEVEMENT_COLLECTED) ? progress : 0;
#endregion		
				k++;

				//If is last achievement.
				if (availableAchievements[j].Count <= k)
				{
					j++;
					k = 0;
				}
			}

			return achievements;
		}
		
		/// <summary>
		/// Every entry is followed by '*', including the last, so [[1,-1],[0]] gives "1*-1*0*",
		/// which FromString reads back.
		/// </summary>
		public string SerializeToString()
		{
			string separator = "*";
			string data = "";
			for (int i = 0; i < progression.Count; i++)
			{
				for (int j = 0; j < progression[i].Count; j++)
				{
					data += progression[i][j] + separator;
				}
			}
			return data;
		}
	}
}
