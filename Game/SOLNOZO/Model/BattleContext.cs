/*
 * Runs one raid from the scouting phase to the end of the battle. The Defender must be set before
 * the Attacker, because the Attacker setter prepares the defender's base and takes snapshots of
 * troop counts and crowns. StartBattle moves the state from Scooting to Attacking and takes the
 * attacker's potential crown loss up front; it runs when the first troop or hero is released or
 * when the 30-second countdown expires. Building-destroyed callbacks award the three stars, and
 * FinishBattle settles crowns, loot bonuses, hero XP and guild war results, then saves. Released
 * troops are indexed in 21x21 grids of 2x2 map cells for range queries, and attacker moves stamped
 * with frame numbers are serialized with the outcome into an '='-separated replay string.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Helpers;
using System.Text;
using System.Linq;

/// <summary>
/// Parameterless notifications raised by BattleContext; the events declared in the class describe
/// when each one fires.
/// </summary>
public delegate void OnReleaseTroopHandler();

public delegate void OnBattleStartHandler();

public delegate void OnBattleFinishHandler();

public delegate void OnReceiveLootHandler();

public delegate void OnBattleFinishStopSaveHandler();

namespace SOLNOZO.Model
{
	public class BattleContext
	{
		/// <summary>
		/// Half-width of the sideways spread tried at each step of the wall breaker spawn search,
		/// so offsets -2 to 2 are tried across the search direction.
		/// </summary>
		private const int WALL_BREAKER_SPECIAL_FIND_RAY = 2;

		/// <summary>
		/// Indexed by defender townhall level minus attacker townhall level plus 4, clamped to
		/// 0..8. Equal levels give index 4 and modifier 1; a defender two levels higher gives index
		/// 6 and modifier 1.3.
		/// </summary>
		private static readonly float[] TH_LVL_XP_MODIFIERS = new float[] { 0.5f, 0.6f, 0.7f, 0.8f, 1, 1.2f, 1.3f, 1.4f, 1.5f, 1.8f };

		/// <summary>
		/// Base XP for the first, second and third star in missions, indexed by star number minus
		/// one, before the townhall modifier is applied.
		/// </summary>
		private static readonly float[] SOLO_XP_FOR_STARS = new float[] { 18, 20, 25 };

		/// <summary>
		/// Base XP for each star in player-versus-player battles, indexed the same way as the
		/// mission table.
		/// </summary>
		private static readonly float[] PVP_XP_FOR_STARS = new float[] { 5, 8, 14 };

		private const int MIN_LVL_DIFFERENCE_FOR_EVEN_FIGHT = 1;

		/// <summary>
		/// XP per whole second the hero spent on the field in non-mission battles; 60 seconds at
		/// modifier 1 adds 12 XP.
		/// </summary>
		private const float XP_PER_SECOND = 0.2f;

		/// <summary>
		/// State holds the first member, Scooting, until StartBattle sets Attacking. FinishBattle
		/// only acts from Attacking, and CancelBattle sets Canceled from any state. The numeric
		/// value is written into saved battle strings, so member order must stay fixed.
		/// </summary>
		public enum BattleState
		{
			Scooting,
			Attacking,
			Finished,
			Canceled
		}

		/// <summary>
		/// Receives the non-empty grid cells of one ring around the origin: troopsStack[i] is a
		/// cell's troop array and troppStackLengths[i] is its count of valid entries. Only the
		/// first troopStackCount slots are meaningful, and returning true ends the search.
		/// </summary>
		public delegate bool DetermineTargetPredDelegate(Troop[][] troopsStack, int[] troppStackLengths, int troopStackCount);

		/// <summary>
		/// Each grid cell array is allocated once with this many slots and never grows when troops
		/// are inserted.
		/// </summary>
		private const int m_maxTroopsPerGrid = 300;
		private const int m_releasedTroopsGridFactor = 2;

		/// <summary>
		/// Static scratch point reused by IsCloseToOtherTroopsAtTarget to avoid allocating on each
		/// call; it is shared by every instance.
		/// </summary>
		private static Point m_internalTmpPos = new Point(0, 0);

		/// <summary>
		/// Raised after each successful troop or hero release, before StartBattle is tried.
		/// </summary>
		public event OnReleaseTroopHandler AttackerReleasedTroopEvent;

		/// <summary>
		/// Raised once, at the end of StartBattle, after crowns are taken and the client start time
		/// is reset.
		/// </summary>
		public event OnBattleStartHandler BattleStartedEvent;

		/// <summary>
		/// Raised in FinishBattle after loot is stored, and before hero XP and guild war results
		/// are handled.
		/// </summary>
		public event OnBattleFinishHandler BattleFinishedEvent;

		/// <summary>
		/// Raised from the defender's loot-stolen callback while the battle is not finished.
		/// </summary>
		public event OnReceiveLootHandler AttackerReceivedLootEvent;

		/// <summary>
		/// Raised in FinishBattle after crowns are settled, before achievements and loot bonuses
		/// are processed.
		/// </summary>
		public event OnBattleFinishStopSaveHandler BattleStopSaveOnFinishEvent;

		public BattleContext.BattleState State;

		/// <summary>
		/// AddTroop pre-increments these counters, so the first attacker troop gets ID 0 and the
		/// first defender troop gets 10000, which keeps the two sides' IDs in separate ranges.
		/// </summary>
		public int lastAttackerTroopID = -1;
		public int lastDefenderTroopID = 9999;
		/// <summary>
		/// Advanced only by increaseFrameNumber, and only once a troop has been released. Every
		/// Move is stamped with it, and hero XP timing and replay end checks read it.
		/// </summary>
		public int frameNumber;
		/// <summary>
		/// Set from the first '=' group in FromString and passed to Move.FromString so moves are
		/// parsed in the matching format.
		/// </summary>
		public string version;

		private Player attacker;

		/// <summary>
		/// When set, building destructions and troop removals are not recorded as moves, and
		/// isBattleFinished compares frame numbers instead of State.
		/// </summary>
		public bool isReplay;

		public bool isMission;

		public bool isQuestMap;

		/// <summary>
		/// Restricts drops to open edge bands chosen by availableDirections, charges a guild quest
		/// attack at battle start, and makes GetCrownsWon return zero.
		/// </summary>
		public bool isGuildQuestMap;

		public bool isRevenge;

		public bool isVisit;

		public bool isFakeBattle;

		/// <summary>
		/// When set, FinishBattle skips transferring crowns between players and storing loot, but
		/// still computes the totals.
		/// </summary>
		public bool isTestBattle;

		public DalviVan.SecureTypes.SecureFloat guildQuestBuildingDamageMultipiler = 1.0f;
		public DalviVan.SecureTypes.SecureFloat guildQuestBuildingHPMultipiler = 1.0f;

		public int warId;
		public int guildBattleDifficulty = 0;
		public bool isGuildWarBattle = false;

		private Player defender;

		/// <summary>
		/// Gates hero XP in FinishBattle; stars and loot are unaffected.
		/// </summary>
		public bool canGetXp = true;

		public int defenderRank = -1;

		/// <summary>
		/// Recomputed by CalculateWarPointsForAttacker whenever a star is earned;
		/// GetWarPointsForAttacker picks between this and the lose value by AttackerWins.
		/// </summary>
		private int warPointsForAttackerWin;

		private int warPointsForAttackerLose;

		/// <summary>
		/// .NET ticks (100 ns each); GetServerBattleStartTimeInMillisecond divides by
		/// TimeSpan.TicksPerMillisecond.
		/// </summary>
		public long serverStartTimeInTicks;

		/// <summary>
		/// While this is zero, both timers report their full 30 and 180 seconds. StartBattle
		/// overwrites it for non-mission battles, so the 180-second limit counts from the first
		/// drop.
		/// </summary>
		public long clientStartTimeInTicks;

		/// <summary>
		/// The frame at which FinishBattle ran; in replays, playback is finished once frameNumber
		/// passes it.
		/// </summary>
		public long clientEndBattleFrame;

		public long replayStartTimeInMilliseconds;

		private bool battleStarted;
		private bool m_attackerOnCompassCap;

		/// <summary>
		/// Only one hero is tracked. The last one passed to ReleaseHero receives the XP at finish
		/// and is reset by Destroy.
		/// </summary>
		private Hero releasedHero;

		private long heroReleaseFrame;
		/// <summary>
		/// Zero means the hero has not died, which FinishBattle uses to choose how long the hero
		/// fought.
		/// </summary>
		private long heroDeathFrame;
		public float defenderHPLeftRatio = 1;

		/// <summary>
		/// Moves appended in the order they happened: releases, removals and destroyed buildings,
		/// each stamped with frameNumber. Serialized for replay and read by
		/// GetRerecruitableTroopsList.
		/// </summary>
		public List<Move> attackerMoves = new List<Move>();
		public List<Troop> releasedDefenderTroops = new List<Troop>();
		/// <summary>
		/// Each of the 21x21 cells covers 2x2 tiles of the 42x42 map, with cell = map position / 2.
		/// The matching lengths array gives how many leading slots of each cell array are valid.
		/// </summary>
		private Troop[,][] m_releasedDefenderTroopsGrid = new Troop[21, 21][];
		private int[,] m_releasedDefenderTroopsGridLengths = new int[21, 21];
		public List<Troop> releasedTroops = new List<Troop>();
		private Troop[,][] m_releasedTroopsGrid = new Troop[21, 21][];
		private int[,] m_releasedTroopsGridLengths = new int[21, 21];
		/// <summary>
		/// Raw defender loot copied at finish, before guild, event and artifact bonuses.
		/// </summary>
		private SOLNOZO.Helpers.IntProtected goldLooted;
		private SOLNOZO.Helpers.IntProtected beerLooted;
		private SOLNOZO.Helpers.IntProtected nectarLooted;
		private GuildWar war;

		/// <summary>
		/// Gold and beer bonuses start at 0 and are added on top of a base of 1, so they hold
		/// multiplier minus one. Crown and nectar start at 1 and hold the full multiplier;
		/// FinishBattle combines them accordingly.
		/// </summary>
		private DalviVan.SecureTypes.SecureFloat goldEventBonus = 0.0f;
		private DalviVan.SecureTypes.SecureFloat beerEventBonus = 0.0f;
		private DalviVan.SecureTypes.SecureFloat crownEventBonus = 1.0f;
		private DalviVan.SecureTypes.SecureFloat nectarEventBonus = 1.0f;

		public bool star50PercentEarned;
		public bool starTownhallEarned;
		public bool star100PercentEarned;

		/// <summary>
		/// StartBattle stores the crowns taken from the attacker as a negative number, for example
		/// -10. If the attacker wins, FinishBattle overwrites it with the positive crowns won.
		/// </summary>
		private SOLNOZO.Helpers.IntProtected attackerCrownsRemoved;
		public SOLNOZO.Helpers.IntProtected attackerCrownsDiffFromStartOfBattle;
		public SOLNOZO.Helpers.IntProtected defenderCrownsDiff;
		public SOLNOZO.Helpers.IntProtected attackerCrownsAtStartOfBattle;
		public SOLNOZO.Helpers.IntProtected defenderCrownsAtStartOfBattle;

		/// <summary>
		/// Pre-incremented before each troop, hero or defender troop is seeded with |defender id| +
		/// shift, so the first gets |id| + 1. Randomness therefore depends only on release order.
		/// </summary>
		public int troopSeedShift;
		public int buildingSeedShift;

		private System.Random randGen;

		/// <summary>
		/// Cleared by ApplyDamageOnDefender when existing building damage is loaded.
		/// </summary>
		public bool healDamagedBuildingsOnStart = true;

		public EventData eventData;

		/// <summary>
		/// Troop type to count already given back to the attacker; GetRegainedTroopsList subtracts
		/// these counts.
		/// </summary>
		public Dictionary<int, int> regainedTroops;

		public int randomChance;

		public int randomUnitsType;

		/// <summary>
		/// Null means nothing is blocked.
		/// </summary>
		public BattleRestrictions battleRestrictions;
		public int questId;
		public int mapId;
		public int questMapId;

        /// <summary>
        /// As used by IsMapPositionAvaliable: index 0 is the +X edge, 1 is +Y, 2 is -X and 3 is -Y
        /// of a guild quest map.
        /// </summary>
        public bool[] availableDirections = new bool[] { true, true, true, true };

		/// <summary>
		/// Built lazily by GetAttackZoneMap. CanDropOnMapPosition and ReleaseHero index it
		/// directly, so GetAttackZoneMap must run before any release.
		/// </summary>
		private bool[,] cachedAttackZoneMap;

		/// <summary>
		/// Allocates two grids of 441 cells, each with a 300-slot array, up front, so grid inserts
		/// never allocate during battle.
		/// </summary>
		public BattleContext(long battleStartTimeInTicks)
		{
			this.goldLooted = new SOLNOZO.Helpers.IntProtected(0);
			this.beerLooted = new SOLNOZO.Helpers.IntProtected(0);
			this.nectarLooted = new SOLNOZO.Helpers.IntProtected(0);

			this.attackerCrownsRemoved = new SOLNOZO.Helpers.IntProtected(0);
			this.attackerCrownsDiffFromStartOfBattle = new SOLNOZO.Helpers.IntProtected(0);
			this.defenderCrownsDiff = new SOLNOZO.Helpers.IntProtected(0);
			this.attackerCrownsAtStartOfBattle = new SOLNOZO.Helpers.IntProtected(0);
			this.defenderCrownsAtStartOfBattle = new SOLNOZO.Helpers.IntProtected(0);

			this.serverStartTimeInTicks = battleStartTimeInTicks;
			this.randomChance = 0;
			this.randomUnitsType = 0;

			for (int i = 0; i < m_releasedTroopsGrid.GetLength(1); i++)
			{
				for (int j = 0; j < m_releasedTroopsGrid.GetLength(0); j++)
				{
					m_releasedTroopsGrid[j, i] = new Troop[m_maxTroopsPerGrid];
				}
			}

			for (int k = 0; k < m_releasedDefenderTroopsGrid.GetLength(1); k++)
			{
				for (int j = 0; j < m_releasedDefenderTroopsGrid.GetLength(0); j++)
				{
					m_releasedDefenderTroopsGrid[j, k] = new Troop[m_maxTroopsPerGrid];
				}
			}
		}

		/// <summary>
		/// Assigning a non-null attacker prepares the whole battle, so Defender must already be
		/// set; isMission must also be set beforehand because it picks how the defender is
		/// prepared.
		/// </summary>
		public Player Attacker
		{
			get
			{
				return this.attacker;
			}
			set
			{
				this.attacker = value;
				if (value != null)
				{
					// Runs before the snapshot so the start counts come from the cleaned per-type
					// totals.
					this.attacker.CleanTroopCountPerTypeAndHeroes();
					// On the first assignment troopsAvailable is null, so the player's own counts
					// are used. A copy then becomes troopsAvailable, so releases decrement it
					// without changing the start snapshot.
					this.troopsAvailableOnStart = this.GetAttackerTroopsCountLeftPerType();
					this.troopsAvailable = new Dictionary<int, int>(this.troopsAvailableOnStart);
					if (this.isMission)
					{
						// OnDefenderBuildingDamaged is handed over as the loot callback in both
						// branches.
						this.defender.PrepareDefenderForMission(this.defender.CurrentLevelInfo, new OnLootStolenHandler(this.OnDefenderBuildingDamaged));
					}
					else
					{
						this.defender.PrepareDefenderForBattle(this.GetServerBattleStartTimeInMillisecond(), this.attacker.GetTownhallLevel(), new OnLootStolenHandler(this.OnDefenderBuildingDamaged));
					}
					// The crown snapshots are later compared by GetAttackerTotalCrownsWon.
					this.attackerCrownsAtStartOfBattle.Set(this.attacker.GetCrowns());
					this.defenderCrownsAtStartOfBattle.Set(this.defender.GetCrowns());
					// On a fresh context no troop has been released, so this leaves frameNumber
					// unchanged.
					this.increaseFrameNumber();

					if (this.attacker.War != null)
					{
						this.AttackerOnCompassCap = this.attacker.War.IsOnCompassCap();
					}
				}
			}
		}

		public Player Defender
		{
			get
			{
				return this.defender;
			}
			set
			{
				this.defender = value;
				if (value != null)
				{
					// Seeds the generator from the defender id; GetNextRandom and GetRandomList
					// reseed it on every call anyway.
					this.randGen = new System.Random(Math.Abs(this.defender.id));
				}
			}
		}

		public bool BattleStarted
		{
			get
			{
				return this.battleStarted;
			}
			set
			{
				this.battleStarted = value;
			}
		}

		public bool AttackerOnCompassCap
		{
			get
			{
				return this.m_attackerOnCompassCap;
			}
			set
			{
				this.m_attackerOnCompassCap = value;
			}
		}

		public int AttackerCrownsRemoved
		{
			get { return this.attackerCrownsRemoved.Get(); }
			set { this.attackerCrownsRemoved.Set(value); }
		}

		public Dictionary<int, int> TroopsAvailableOnStart
		{
			get
			{
				return this.troopsAvailableOnStart;
			}
		}

		public Dictionary<int, int> TroopsAvailable
		{
			get { return this.troopsAvailable; }
		}

		public int TotalLootedGold { get; private set; }

		public int TotalLootedBeer { get; private set; }

		public int TotalLootedNectar { get; private set; }

		public int TotalCrownsAwarded { get; private set; }

		/// <summary>
		/// Compares the defender's townhall level plus the allowed gap against the attacker's
		/// level. A gold-worthy attacker is instead compared against one below the gold-worthy
		/// level. For example, with a gap of 2, a defender at 5 is even for an attacker at 7 (7
		/// &gt;= 7) but not for one at 8.
		/// </summary>
		public bool IsAnEvenFight
		{
			get
			{
				if (this.Defender == null || this.Attacker == null)
				{
					return false;
				}

				if (this.IsAttackerGoldWorthy)
				{
					return this.Defender.Townhall.level.Get() + GameParams.MaxLevelDifferenceForEvenFight() >= GameParams.MinGoldWorthyLevel() - 1;
				}

				return this.Defender.Townhall.level.Get() + GameParams.MaxLevelDifferenceForEvenFight() >= this.Attacker.Townhall.level.Get();
			}
		}

		/// <summary>
		/// True when the attacker's townhall level is at least GameParams.MinGoldWorthyLevel().
		/// </summary>
		public bool IsAttackerGoldWorthy
		{
			get
			{
				return this.Attacker != null && !(GameParams.MinGoldWorthyLevel() > this.Attacker.Townhall.level.Get());
			}
		}

		private Dictionary<int, int> troopsAvailableOnStart;

		private Dictionary<int, int> troopsAvailable;


		/// <summary>
		/// Loads damage from a serialized string and stops buildings from being healed at start.
		/// </summary>
		public void ApplyDamageOnDefender(string data)
		{
			this.defender.DeserializeDamagedBuildingsString(data);
			this.healDamagedBuildingsOnStart = false;
		}

		public void SetClientStartTime(long time)
		{
			this.clientStartTimeInTicks = time;
		}

		/// <summary>
		/// Returns -1 for missions and guild war battles, which have no countdown. The countdown
		/// only runs after SetClientStartTime has been called; reaching zero calls StartBattle as a
		/// side effect, so polling this drives the transition.
		/// </summary>
		public int GetTimeLeftBeforeBattleStarts()
		{
			if (this.State == SOLNOZO.Model.BattleContext.BattleState.Scooting)
			{
				if (this.isMission || this.isGuildWarBattle)
				{
					return -1;
				}

				if (this.clientStartTimeInTicks == 0)
				{
					return 30;
				}

				// Example: 12,500 ms since the client start is 12 whole seconds, leaving 18.
				int timeleft = Mathf.Max(0, 30 - (int)((GameManager.GetTimeNowInMiliseconds() - this.GetClientBattleStartTimeInMillisecond()) / 1000));
				if (timeleft == 0)
				{
					this.StartBattle();
				}
				return timeleft;
			}
			else
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns -1 for missions. Reaching zero calls FinishBattle, which does nothing unless the
		/// state is Attacking, so repeated polling at zero is harmless.
		/// </summary>
		public int GetTimeLeftBeforeBattleEnds()
		{
			if (this.isMission)
			{
				return -1;
			}

			if (this.clientStartTimeInTicks == 0)
			{
				return 180;
			}

			int timeleft = Mathf.Max(0, 180 - (int)((GameManager.GetTimeNowInMiliseconds() - this.GetClientBattleStartTimeInMillisecond()) / 1000));
			if (timeleft == 0)
			{
				this.FinishBattle();
			}
			return timeleft;
		}

		/// <summary>
		/// Ticks divided by 10,000 give milliseconds, truncated.
		/// </summary>
		public long GetClientBattleStartTimeInMillisecond()
		{
			return this.clientStartTimeInTicks / TimeSpan.TicksPerMillisecond;
		}

		public long GetServerBattleStartTimeInMillisecond()
		{
			return this.serverStartTimeInTicks / TimeSpan.TicksPerMillisecond;
		}

		public int GetAttackerTotalTroopsCountLeft()
		{
			return this.Attacker.GetTotalTroopsCount();
		}

		/// <summary>
		/// Once troopsAvailable exists this returns that live dictionary, not a copy, so callers
		/// see later decrements.
		/// </summary>
		public Dictionary<int, int> GetAttackerTroopsCountLeftPerType()
		{
			if (this.Attacker != null)
			{
				if (troopsAvailable != null)
					return this.troopsAvailable;
				else
					return this.Attacker.GetTroopsCountPerType();
			}

			return null;
		}

		/// <summary>
		/// Both the per-battle remaining count and the player's own count must be positive.
		/// </summary>
		public bool IsTroopAvailable(int type)
		{
			Dictionary<int, int> allTroops = this.Attacker.GetTroopsCountPerType();
			if (allTroops.ContainsKey(type))
			{
				return this.troopsAvailable[type] > 0 && allTroops[type] > 0;
			}
			return false;
		}

		/// <summary>
		/// Negative types are always treated as blocked.
		/// </summary>
		public bool IsTroopBlocked(int type)
		{
			return type < 0 || (this.battleRestrictions != null && this.battleRestrictions.IsTroopBlocked(type));
		}

		public bool IsHeroBlocked(HeroStats.Type type)
		{
			return this.battleRestrictions != null && this.battleRestrictions.IsHeroBlocked((int)type);
		}

		public bool IsSpecialAttackBlocked(int type)
		{
			return type < 0 || (this.battleRestrictions != null && this.battleRestrictions.IsSpecialAttackBlocked(type));
		}

		public List<Troop> GetReleasedTroops()
		{
			return this.releasedTroops;
		}

		public Troop ReleaseTroop(int type, Vector3 position)
		{
			return this.ReleaseTroop(type, position, Vector3.zero, false);
		}

		/// <summary>
		/// A zero checkPosition means the spawn point is also the check point. Otherwise the check
		/// point is validated instead and stored in the Move, as the wall breaker special spawn
		/// does.
		/// </summary>
		public Troop ReleaseTroop(int type, Vector3 spawnPosition, Vector3 checkPosition, bool wallBreakerSpecialTarget)
		{
			bool movedCheckPos = false;
			if (checkPosition == Vector3.zero)
				checkPosition = spawnPosition;
			else
				movedCheckPos = true;

			Point checkPos = WorldStats.ScreenToMap(checkPosition);
			// Rejects when the check tile is off the 42x42 map. Special-targeting types need an
			// alive attackable building; other types need a droppable tile (not attack zone, tree
			// or invisible tower). A wall breaker special target needs a live wall in the attack
			// zone. Other non-special types must also pass the guild quest edge check.
			if (checkPos.X < 0 || checkPos.Y < 0 || checkPos.X >= WorldStats.MAP_WIDTH || checkPos.Y >= WorldStats.MAP_HEIGHT || ((TroopStats.IsTypeWithSpecialTargeting(type) ? !this.IsAttackableBuildingOnMapPosition(checkPos) : !this.CanDropOnMapPosition(checkPos)) && !wallBreakerSpecialTarget) || (wallBreakerSpecialTarget && !this.BuildingIsWall(checkPos)) || (!wallBreakerSpecialTarget && !TroopStats.IsTypeWithSpecialTargeting(type) && !this.IsMapPositionAvaliable(checkPos)))
				return null;

			if (this.battleRestrictions != null && this.battleRestrictions.IsTroopBlocked(type))
			{
				return null;
			}

			// Attacker.ReleaseTroop supplies the troop; a null result means nothing is released or
			// recorded.
			Troop result = Attacker.ReleaseTroop(type);
			if (result != null)
			{
				this.troopsAvailable[type]--;
				// Seeding before positioning gives the troop a deterministic generator based on
				// release order.
				result.InitRandomGenerator(Math.Abs(this.Defender.id) + (this.troopSeedShift += 1));
				result.SetScreenPosition(spawnPosition);

				// Assigns the troop's ID, subscribes to its moves and places it in the grid before
				// the Move is recorded.
				AddTroop(result);

				if (movedCheckPos)
					this.attackerMoves.Add(new Move(result, this.frameNumber, checkPosition));
				else
					this.attackerMoves.Add(new Move(result, this.frameNumber));

				if (this.AttackerReleasedTroopEvent != null)
				{
					this.AttackerReleasedTroopEvent();
				}

				// The first successful drop ends scouting.
				if (this.State == SOLNOZO.Model.BattleContext.BattleState.Scooting)
				{
					this.StartBattle();
				}
				return result;
			}
			return null;
		}

		/// <summary>
		/// Reads cachedAttackZoneMap directly. A tile is droppable when it is outside the attack
		/// zone and is empty or holds something that is neither a tree nor an invisible tower.
		/// </summary>
		private bool CanDropOnMapPosition(Point mapPosition)
		{
			return !this.cachedAttackZoneMap[mapPosition.X, mapPosition.Y] && (this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y] == null || (!this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsTree() && !this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsInvisibleTower()));
		}

		/// <summary>
		/// Only guild quest maps restrict drops; elsewhere every tile passes. On those maps only a
		/// 2-tile band along the edges is open, and each edge follows its availableDirections flag.
		/// </summary>
		private bool IsMapPositionAvaliable(SOLNOZO.Model.Point mapPosition)
		{
			if (this.isGuildQuestMap)
			{
				// diff is the tile centre relative to the map centre, and 21 - |diff| is the
				// distance to that edge. Tile (0, 10) gives diff (-20.5, -10.5).
				Vector2 diff = new Vector2(mapPosition.X - 21.0f + 0.5f, mapPosition.Y - 21.0f + 0.5f);
				// Both edges are more than 2 away, so the tile is in the interior and closed.
				if (21.0f - Mathf.Abs(diff.x) > 2.0f &&
					21.0f - Mathf.Abs(diff.y) > 2.0f)
				{
					return false;
				}

				// A corner tile is open if either adjacent edge is open. Tile (41, 0) gives diff
				// (20.5, -20.5) and checks flags 0 and 3.
				if (21.0f - Mathf.Abs(diff.x) <= 2.0f &&
					21.0f - Mathf.Abs(diff.y) <= 2.0f)
				{
					bool doorIsOpen = false;
					if (diff.x > 0)
						doorIsOpen = this.availableDirections[0];
					else
						doorIsOpen = this.availableDirections[2];

					if (diff.y > 0)
						doorIsOpen |= this.availableDirections[1];
					else
						doorIsOpen |= this.availableDirections[3];

					return doorIsOpen;
				}

				// The edge the tile is closer to decides. For tile (0, 10), |-20.5| > |-10.5| and
				// x is negative, so flag 2 applies.
				if (Mathf.Abs(diff.x) > Mathf.Abs(diff.y))
				{
					if (diff.x > 0)
						return this.availableDirections[0];
					if (diff.x < 0)
						return this.availableDirections[2];
				}
				else
				{
					if (diff.y > 0)
						return this.availableDirections[1];
					if (diff.y < 0)
						return this.availableDirections[3];
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads the defender's attack zone map directly rather than the cache; the tile must be in
		/// the zone and hold a live wall.
		/// </summary>
		private bool BuildingIsWall(Point mapPosition)
		{
			return this.Defender.GetAttackZoneMap()[mapPosition.X, mapPosition.Y] && (this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y] != null && this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsWall() && this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsAlive());
		}

		private bool IsAttackableBuildingOnMapPosition(Point mapPosition)
		{
			return this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y] != null && this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsAttackable() && this.Defender.GetFullMapCache()[mapPosition.X, mapPosition.Y].IsAlive();
		}

		private bool IsInMapBorder(Point p)
		{
			return p.X >= 0 && p.X < WorldStats.MAP_WIDTH && p.Y >= 0 && p.Y < WorldStats.MAP_HEIGHT;
		}

		/// <summary>
		/// Tests candidates at distance step from mapPosition along direction, spreading sideways
		/// by i and pulling back by |i|. With direction (0, -1) and step 1, it tries (X+1, Y), (X,
		/// Y-1), (X-1, Y) in that order; offsets of ±2 are skipped until step reaches 2. The first
		/// in-map droppable point is written to newPos.
		/// </summary>
		private bool CheckSpecialSpawnWallBreakerStep(Point mapPosition, int step, Point direction, ref Point newPos)
		{
			for (int i = -WALL_BREAKER_SPECIAL_FIND_RAY; i <= WALL_BREAKER_SPECIAL_FIND_RAY; i++)
			{
				int validity = Math.Abs(i);
				if (step - validity >= 0)
				{
					Point p = new Point(mapPosition.X + direction.X * (step - validity) + direction.Y * i, mapPosition.Y + direction.Y * (step - validity) + direction.X * i);
					if (IsInMapBorder(p) && CanDropOnMapPosition(p))
					{
						newPos = new Point(p.X, p.Y);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Grows the step from 1 to 41 and tries the four directions -Y, +Y, -X, +X at each step,
		/// so nearer tiles win and ties go by that order. If nothing is droppable, the original map
		/// position is converted back to screen space.
		/// </summary>
		public Vector3 FindSpecialSpawnWallBreaker(Point mapPosition)
		{
			Point newMapPos = mapPosition;
			Point[] directions = new Point[] { new Point(0, -1), new Point(0, 1), new Point(-1, 0), new Point(1, 0) };
			for (int i = 1; i < 42; i++)
			{
				for (int j = 0; j < directions.Length; j++)
				{
					if (CheckSpecialSpawnWallBreakerStep(mapPosition, i, directions[j], ref newMapPos))
					{
						return WorldStats.MapToScreen(newMapPos.X, newMapPos.Y, 1);
					}
				}
			}

			return WorldStats.MapToScreen(newMapPos.X, newMapPos.Y, 1);
		}

		/// <summary>
		/// Applies the same drop rules as an ordinary troop, with the attack zone cache, tree,
		/// invisible tower and guild quest edge checks inlined. Unlike ReleaseTroop, it does not
		/// touch troopsAvailable.
		/// </summary>
		public bool ReleaseHero(Hero troop, Vector3 position)
		{
			Point checkPos = WorldStats.ScreenToMap(position);
			if (checkPos.X < 0 || checkPos.Y < 0 || checkPos.X >= WorldStats.MAP_WIDTH || checkPos.Y >= WorldStats.MAP_HEIGHT || this.cachedAttackZoneMap[checkPos.X, checkPos.Y] || (this.Defender.GetFullMapCache()[checkPos.X, checkPos.Y] != null && (this.Defender.GetFullMapCache()[checkPos.X, checkPos.Y].IsTree() || this.Defender.GetFullMapCache()[checkPos.X, checkPos.Y].IsInvisibleTower()) || !IsMapPositionAvaliable(checkPos)))
				return false;

			if (this.battleRestrictions != null && this.battleRestrictions.IsHeroBlocked((int)troop.GetHeroType()))
			{
				return false;
			}

			// Shares the troop seed counter, so releasing a hero shifts the seeds of every later
			// troop.
			troop.InitRandomGenerator(Math.Abs(this.Defender.id) + (this.troopSeedShift += 1));
			troop.SetScreenPosition(position);

			this.AddTroop(troop);

			this.attackerMoves.Add(new Move(troop, this.frameNumber));

			this.releasedHero = troop;

			if (this.AttackerReleasedTroopEvent != null)
			{
				this.AttackerReleasedTroopEvent();
			}

			if (this.State == SOLNOZO.Model.BattleContext.BattleState.Scooting)
			{
				this.StartBattle();
			}

			// Set after StartBattle runs, so the hero's fight time counts from this drop frame.
			heroReleaseFrame = frameNumber;
			return true;
		}

		public void OnHeroDied()
		{
			heroDeathFrame = frameNumber;
		}

		/// <summary>
		/// Pacifist troops do not count. The hero counts because ReleaseHero adds it through
		/// AddTroop, and troops removed from the grid stay in the list until their HP reaches zero.
		/// </summary>
		public bool IsOneTroopStillAlive()
		{
			foreach (Troop troop in this.releasedTroops)
			{
				if (!troop.IsPacifist() && troop.GetHP() > 0f)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// isDefender must be set before AddTroop so the troop gets a defender ID and goes into the
		/// defender list and grid. Unlike attacker releases, the grid cell is taken before the
		/// position is set, and no Move is recorded.
		/// </summary>
		public void ReleaseDefenderTroop(Troop troop, Vector3 position)
		{
			troop.isDefender = true;
			this.AddTroop(troop);
			troop.InitRandomGenerator(Math.Abs(this.Defender.id) + (this.troopSeedShift += 1));
			troop.SetScreenPosition(position);
		}

		public void CancelBattle()
		{
			this.State = SOLNOZO.Model.BattleContext.BattleState.Canceled;
			EventsManager.Instance.LogBattleCancelled();
		}

		/// <summary>
		/// Does nothing outside Scooting, so the several callers can trigger it without
		/// double-charging crowns or guild war tickets.
		/// </summary>
		private void StartBattle()
		{
			if (this.State == SOLNOZO.Model.BattleContext.BattleState.Scooting)
			{
				if (isGuildQuestMap)
				{
					GameManager.GetPlayerData().AttackInGuildQuest();
				}

				this.battleStarted = true;
				this.State = SOLNOZO.Model.BattleContext.BattleState.Attacking;
				if (isGuildWarBattle)
				{
					GameManager.Instance.PlayerData.War.PayTicket();
					GameManager.Instance.PlayerData.RemoveProtection();
				}
				// Built as the attack begins, after the defender was prepared in the Attacker
				// setter.
				this.defender.CreateAliveBuildingsCache();
				if(!isMission) // do not remove player cups if solo raiding player
				{
					this.ComputeAndRemoveAttackerCrownsAtBattleStart();
				}
				if (!isMission)
				{
					// Resets the client start to now, so GetTimeLeftBeforeBattleEnds counts 180
					// seconds from this moment.
					this.SetClientStartTime(GameManager.GetTimeNowInMiliseconds() * TimeSpan.TicksPerMillisecond);
				}
				if (this.BattleStartedEvent != null)
				{
					this.BattleStartedEvent();
				}
			}
		}

		public void FinishBattle()
		{
			this.FinishBattle(this.frameNumber);
		}

		/// <summary>
		/// Replays are finished once frameNumber passes clientEndBattleFrame. IsReplayFinished uses
		/// &gt;= instead, so it reports finished one frame earlier.
		/// </summary>
		public bool isBattleFinished()
		{
			if(!isReplay)
			{
				return State == BattleState.Finished;
			}
			else
			{
				if(frameNumber > 0 && frameNumber > clientEndBattleFrame)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Only acts from Attacking, so repeated calls do nothing. Steps run in order: copy raw
		/// loot, apply event bonuses, settle crowns, raise the stop-save event, update
		/// achievements, apply loot bonuses and store currency, raise the finished event, give hero
		/// XP, report guild war results, then save.
		/// </summary>
		public void FinishBattle(long endFrameNumber)
		{
			if (this.State == SOLNOZO.Model.BattleContext.BattleState.Attacking)
			{
				this.State = SOLNOZO.Model.BattleContext.BattleState.Finished;
				this.goldLooted.Set(this.Defender.GetLootedGold());
				this.beerLooted.Set(this.Defender.GetLootedBeer());
				this.nectarLooted.Set(this.Defender.GetLootedNectar());
				this.clientEndBattleFrame = endFrameNumber;

				if (!isMission)
				{
					// Event bonuses apply only when the event's end time is still in the future at
					// finish. With lootMultiplier 2, the gold and beer bonuses become 1 (added to
					// a base of 1) and the nectar bonus becomes 2 (used as the base).
					if (eventData != null)
					{
						long eventEndSecs = eventData.GetEndTimeInMiliseconds();
						int eventDiffSec = (int)((eventEndSecs - GameManager.GetTimeNowInMiliseconds()) / 1000);
						if (eventDiffSec > 0) //battle finished before event ended
						{
							if (eventData.IsDoubleGold())
							{
								this.goldEventBonus = eventData.lootMultiplier - 1.0f;
							}
							if (eventData.IsDoubleBeer())
							{
								this.beerEventBonus = eventData.lootMultiplier - 1.0f;
							}
							if (eventData.IsDoubleNectar())
							{
								this.nectarEventBonus = eventData.lootMultiplier;
							}

							if (AttackerWins())
							{
								if (eventData.IsDoubleCrowns())
								{
									this.crownEventBonus = eventData.lootMultiplier;
								}
								// Only wins count toward the event battle total; the tier whose
								// battleNum equals the new total adds its gems.
								Attacker.numOfBattlesInSpecialEvent.Set(Attacker.numOfBattlesInSpecialEvent.Get() + 1);
								for (int i = 0; i < eventData.tiers.Count; i++)
								{
									if (eventData.tiers[i].battleNum.Get() == Attacker.numOfBattlesInSpecialEvent.Get())
									{
										Attacker.gemsToAnimateOnStart += eventData.tiers[i].gemsNum.Get();
										Attacker.gemsTotalWithEventGift = Attacker.GetHardCurrency() + Attacker.gemsToAnimateOnStart;
									}
								}
							}
						}
					}
				}

				if (!isMission)
				{
					// Example: StartBattle stored -10. On a win, 10 is refunded first, so win
					// crowns are computed from the attacker's pre-battle count; 2 stars out of a
					// max of 30 gives 20, which goes to the attacker (times crownEventBonus) and
					// is taken from the defender. On a loss, TotalCrownsAwarded stays -10 and the
					// defender gains the recomputed loss amount.
					if (this.AttackerWins())
					{
						this.Attacker.AddCrowns(-this.attackerCrownsRemoved.Get());
						this.attackerCrownsDiffFromStartOfBattle.Set(this.attackerCrownsDiffFromStartOfBattle.Get() - this.attackerCrownsRemoved.Get());
						int winCrowns = this.GetAttackerTotalCrownsWon();
						this.attackerCrownsRemoved.Set(winCrowns);
						this.defenderCrownsDiff.Set(this.defenderCrownsDiff.Get() - winCrowns);
						if (!isTestBattle)
						{
							this.Attacker.AddCrowns(Mathf.RoundToInt(winCrowns * crownEventBonus));
							this.Defender.RemoveCrowns(winCrowns);
						}
						TotalCrownsAwarded = Mathf.RoundToInt(winCrowns * crownEventBonus);
					}
					else
					{
						this.attackerCrownsDiffFromStartOfBattle.Set(this.attackerCrownsDiffFromStartOfBattle.Get() + this.attackerCrownsRemoved.Get());
						this.defenderCrownsDiff.Set(this.GetCrownsIfDefenderWins());
						if (!isTestBattle)
						{
							this.Defender.AddCrowns(this.defenderCrownsDiff.Get());
						}
						TotalCrownsAwarded = attackerCrownsRemoved.Get();
					}
				}

				if (BattleStopSaveOnFinishEvent != null)
				{
					BattleStopSaveOnFinishEvent();
				}

				this.Attacker.UpdateAttackerAchievementsAndQuests(this);
				this.Defender.UpdateDefenderAchievements(this);

				// Gold and beer multipliers start at 1 and artifact bonuses at 0, so the terms add
				// up. For example, 1,000 raw gold with an honor bonus of 0.1, a double gold event
				// (bonus 1) and an artifact bonus of 0.2 gives 1,000 × 2.3 = 2,300.
				float guildBonusGold = 1.0f;
				float guildBonusBeer = 1.0f;
				float artifactBonusGold = 0.0f;
				float artifactBonusBeer = 0.0f;
				float artifactBonusNectar = 0.0f;

				LootArtifact activeLootArtifact = this.Attacker.Artifacts.GetActive(Artifact.Type.Loot, GetServerBattleStartTimeInMillisecond()) as LootArtifact;
				if (activeLootArtifact != null)
				{
					artifactBonusGold += activeLootArtifact.GetResourceBonus(BuildingStats.BuildingProductionType.Gold);
					artifactBonusBeer += activeLootArtifact.GetResourceBonus(BuildingStats.BuildingProductionType.Beer);
					artifactBonusNectar += activeLootArtifact.GetResourceBonus(BuildingStats.BuildingProductionType.Nectar);
				}

				// The honor bonus applies only outside missions, when the attacker is in a guild
				// with a role. Honor stats are indexed by honor level minus one.
				if (!isMission && this.Attacker.gid != 0 && this.Attacker.guildRole != -1)
				{
					List<HonorStats> honors = WorldStats.GetInstance().GetHonorStats();
					guildBonusGold += honors[this.Attacker.GetHonorLevel() - 1].GetBonus(HonorStats.GOLD_BONUS);
					guildBonusBeer += honors[this.Attacker.GetHonorLevel() - 1].GetBonus(HonorStats.BEER_BONUS);
				}

				this.TotalLootedGold = Mathf.RoundToInt(goldLooted.Get() * (guildBonusGold + goldEventBonus + artifactBonusGold));
				this.TotalLootedBeer = Mathf.RoundToInt(beerLooted.Get() * (guildBonusBeer + beerEventBonus + artifactBonusBeer));
				this.TotalLootedNectar = Mathf.RoundToInt(nectarLooted.Get() * (nectarEventBonus + artifactBonusNectar));

				if (!this.isTestBattle)
				{
					this.Attacker.StoreCurrency(BuildingStats.BuildingProductionType.Gold, TotalLootedGold);
					this.Attacker.StoreCurrency(BuildingStats.BuildingProductionType.Beer, TotalLootedBeer);
					this.Attacker.StoreCurrency(BuildingStats.BuildingProductionType.Nectar, TotalLootedNectar);
				}

				if (this.BattleFinishedEvent != null)
				{
					this.BattleFinishedEvent();
				}

				// XP goes only to a hero released in a won battle. Example: a defender one level
				// higher gives modifier 1.2; two stars give 6 + 10, and 95 seconds alive gives 0.2
				// × 1.2 × 95 = 22.8, rounded to 23, for 39 XP in total.
				if (this.canGetXp && this.AttackerWins() && this.releasedHero != null)
				{
					float accelerationMultiplier = 1;
					AccelerationArtifact activeAccelerationArtifact = (this.Attacker.Artifacts.GetActive(Artifact.Type.Acceleration, GetServerBattleStartTimeInMillisecond()) as AccelerationArtifact);
					if (activeAccelerationArtifact != null)
					{
						accelerationMultiplier += activeAccelerationArtifact.GetExperienceBonus();
					}

					int addedXp = 0;

					// Clamped to index 0..8, so the tenth table entry is never read here.
					float thLvlModifier = TH_LVL_XP_MODIFIERS[Mathf.Min(8, Mathf.Max(0, defender.GetTownhallLevel() - attacker.GetTownhallLevel() + 4))];

					int stars = GetNumberOfStarsEarned();
					for (int i = 0; i < stars; i++)
					{
						addedXp += GetXpForStar((i + 1), thLvlModifier * accelerationMultiplier);
					}

					if(!isMission)
					{
						// The hero's end frame is its death frame. If it survived, it is the
						// current frame, or exactly 180 seconds of frames when all three stars
						// were won.
						long heroFightTime = (heroDeathFrame == 0) ? (stars != 3 ? frameNumber : (180 * WorldStats.FRAME_NUMBER_FOR_1000MS)) : heroDeathFrame;
						// Frames are divided by frames per second in integer arithmetic, so only
						// whole seconds count.
						addedXp +=  Mathf.RoundToInt(XP_PER_SECOND * thLvlModifier * accelerationMultiplier * ((heroFightTime - heroReleaseFrame) / WorldStats.FRAME_NUMBER_FOR_1000MS));
					}

					this.releasedHero.AddXp(addedXp);
				}

				// Non-guild-war PvP wins by a guild member report stars toward the war ticket,
				// along with whether the fight was even.
				if (this.ShouldAwardInTicket() && this.AttackerWins())
				{
					GameManager.GetPlayerData().War.AcknowledgeStars(this.GetNumberOfStarsEarned(), this.IsAnEvenFight);
				}

				if (this.isGuildWarBattle)
				{
					// Reported whether the attack won or lost, with the defender id negated.
					GameManager.GetPlayerData().War.AcknowledgeGuildFight(-this.Defender.id, this.guildBattleDifficulty, this.GetNumberOfStarsEarned());
				}

				if (this.isGuildQuestMap && this.GetNumberOfStarsEarned() == 3)
				{
					Attacker.m_destroyedQuestMap = mapId;
				}

				// Saved only when the battle actually moved from Attacking to Finished.
				GameManager.Instance.SavePlayerData();
			}
		}

		public void CancelGuildQuestMapLock()
		{
			if (isGuildQuestMap)
			{
				GameManager.Instance.GetNetworkManager().CancelGuildQuestMapLock(questId, mapId, null);
			}
		}

		/// <summary>
		/// Outside guild war, an attacker above 25,000 crowns beating a lower-crowned defender wins
		/// only as many crowns as stars, 1 to 3.
		/// </summary>
		public int GetAttackerTotalCrownsWon()
		{
			if (this.attackerCrownsAtStartOfBattle.Get() > 25000 && this.defenderCrownsAtStartOfBattle.Get() < this.attackerCrownsAtStartOfBattle.Get() && !this.isGuildWarBattle)
			{
				return this.GetNumberOfStarsEarned();
			}
			return this.GetCrownsIfAttackerWins();
		}

		public bool IsReplayFinished()
		{
			return this.isReplay && this.frameNumber >= this.clientEndBattleFrame;
		}

		/// <summary>
		/// True for guild members in PvP battles that are not guild war battles.
		/// </summary>
		public bool ShouldAwardInTicket()
		{
			return !this.isGuildWarBattle && this.Attacker.guildRole > -1 && !this.isMission;
		}

		public int GetNumberOfStarsEarned()
		{
			int stars = 0;
			if (this.star50PercentEarned)
			{
				stars++;
			}
			if (this.star100PercentEarned)
			{
				stars++;
			}
			if (this.starTownhallEarned)
			{
				stars++;
			}

			return stars;
		}

		/// <summary>
		/// star must be 1 to 3; any other value indexes outside the XP tables and throws.
		/// </summary>
		public int GetXpForStar(int star)
		{
			float thLvlModifier = TH_LVL_XP_MODIFIERS[Mathf.Min(8, Mathf.Max(0, defender.GetTownhallLevel() - attacker.GetTownhallLevel() + 4))];
			return  GetXpForStar(star, thLvlModifier);
		}


		private int GetXpForStar(int star, float thLvlXpModifier)
		{
			if (isMission)
				return Mathf.RoundToInt(SOLO_XP_FOR_STARS[star - 1] * thLvlXpModifier);
			else
				return Mathf.RoundToInt(PVP_XP_FOR_STARS[star - 1] * thLvlXpModifier);
		}

		/// <summary>
		/// Caps the amount at the attacker's current crowns and stores it as a negative value. An
		/// attacker with 6 crowns facing a loss of 10 gets -6, and RemoveCrowns is then passed 6.
		/// </summary>
		public void ComputeAndRemoveAttackerCrownsAtBattleStart()
		{
			int crownsToRemove = this.GetCrownsIfDefenderWins();
			if (this.Attacker.GetCrowns() < crownsToRemove)
			{
				this.attackerCrownsRemoved.Set(this.attackerCrownsRemoved.Get() - this.Attacker.GetCrowns());
			}
			else
			{
				this.attackerCrownsRemoved.Set(this.attackerCrownsRemoved.Get() - crownsToRemove);
			}

			this.Attacker.RemoveCrowns(-this.attackerCrownsRemoved.Get());
		}

		public int GetCrownsIfDefenderWins()
		{
			return this.GetCrownsWon(false);
		}

		/// <summary>
		/// Scales the maximum by the fraction of stars earned: 2 stars with a maximum of 30 gives
		/// round(20.0) = 20.
		/// </summary>
		public int GetCrownsIfAttackerWins()
		{
			float percentageOfStarsEarned = this.GetNumberOfStarsEarned() / 3f;
			return Mathf.RoundToInt(this.GetMaxCrownsIfAttackerWins() * percentageOfStarsEarned);
		}

		public int GetMaxCrownsIfAttackerWins()
		{
			return this.GetCrownsWon(true);
		}

		/// <summary>
		/// Zero for guild war and guild quest battles. Otherwise it reads the attacker's crowns at
		/// call time, so the result depends on when it is called relative to the crown removal and
		/// refund.
		/// </summary>
		public int GetCrownsWon(bool attackerWon)
		{
			if (this.isGuildWarBattle || this.isGuildQuestMap)
			{
				return 0;
			}
			int attackerCrownCount = this.Attacker.GetCrowns();
			int attackerTownhallLevel = this.Attacker.GetTownhallLevel();
			int defenderDefensiveScore = this.Defender.DefensiveScore.Get();

			if (attackerWon)
			{
				return WorldStats.GetInstance().GetCrownsToWin(attackerCrownCount, attackerTownhallLevel, defenderDefensiveScore);
			}
			else
			{
				return WorldStats.GetInstance().GetCrownsToLose(attackerCrownCount, attackerTownhallLevel, defenderDefensiveScore);
			}
		}

		/// <summary>
		/// Any single star counts as a win.
		/// </summary>
		public bool AttackerWins()
		{
			return this.GetNumberOfStarsEarned() > 0;
		}

		public void CalculateWarPointsForAttacker()
		{
			// Does nothing until a war has been stored by the GuildWar overload.
			if (war != null)
			{
				warPointsForAttackerWin = GuildWar.GetPointsToWin(this, GetNumberOfStarsEarned(), attacker.War);
				warPointsForAttackerLose = GuildWar.GetPointsToLose(defender.gid, attacker.townHall.level.Get());
			}
		}

		public void CalculateWarPointsForAttacker(GuildWar war)
		{
			// Keeps the first war passed in; later calls only recompute the points.
			if (this.war == null)
			{
				this.war = war;
			}
			warPointsForAttackerWin = GuildWar.GetPointsToWin(this, GetNumberOfStarsEarned(), attacker.War);
			warPointsForAttackerLose = GuildWar.GetPointsToLose(defender.gid, attacker.townHall.level.Get());
		}

		/// <summary>
		/// Computes the points from the given war data without storing it.
		/// </summary>
		public void CalculateWarPointsForAttacker(WarData war)
		{
			warPointsForAttackerWin = GuildWar.GetPointsToWin(this, GetNumberOfStarsEarned(), war);
			warPointsForAttackerLose = GuildWar.GetPointsToLose(defender.gid, attacker.townHall.level.Get());
		}

		public int GetWarPointsForAttacker()
		{
			return (AttackerWins() ? warPointsForAttackerWin : warPointsForAttackerLose);
		}

		public int GetWarPointsForDefender(GuildWar defenderwar)
		{
			return 0;
		}

		/// <summary>
		/// Only forwards the notification; the damage, quantity and resource type are not read
		/// here.
		/// </summary>
		private void OnDefenderBuildingDamaged(int damages, int quantityLooted, BuildingStats.BuildingProductionType type)
		{
			if (this.State != SOLNOZO.Model.BattleContext.BattleState.Finished && this.AttackerReceivedLootEvent != null)
			{
				this.AttackerReceivedLootEvent();
			}
		}

		/// <summary>
		/// Runs while the battle is not finished, and always during replays, so replayed
		/// destructions rebuild the stars. Each newly earned star recomputes war points.
		/// </summary>
		public void OnDefenderBuildingDestroyedEvent(Building building)
		{
			if (this.State != SOLNOZO.Model.BattleContext.BattleState.Finished || this.isReplay)
			{
				if (!this.isReplay)
				{
					if (building.IsTargetable() || building.IsWall())
					{
						this.attackerMoves.Add(new Move(building, this.frameNumber));
					}
				}

				this.defenderHPLeftRatio = defender.GetOverallHPLeftRatio();

				// The first star comes when at most half of the defender's overall HP is left.
				if (this.defenderHPLeftRatio <= 0.5f && !this.star50PercentEarned)
				{
					this.star50PercentEarned = true;
					CalculateWarPointsForAttacker();
				}
				if (building.IsTownhall() && !this.starTownhallEarned)
				{
					this.starTownhallEarned = true;
					CalculateWarPointsForAttacker();
					if (!this.isReplay && !this.isVisit)
					{
						this.Attacker.AddExperienceForDestroyingTownhall(building);
					}
					// Achievement 25 needs the townhall destroyed with more than 120 seconds left,
					// that is within the first minute. The timer call can itself finish the battle
					// when no time is left.
					if (!this.isReplay && !this.isVisit && this.GetTimeLeftBeforeBattleEnds() > 120)
					{
						this.Attacker.UpdateSpecificAchievement(AchievementStats.ACHIEVEMENT_DESTROY_ENEMY_TOWNHALL_IN_LESS_THAN_MINUTE, 1, true);
					}
				}
				// The third star is earned only when no defender HP is left.
				if (this.defenderHPLeftRatio <= 0 && !this.star100PercentEarned)
				{
					this.star100PercentEarned = true;
					CalculateWarPointsForAttacker();
				}
			}
		}

		public int GetBeerLooted()
		{
			return this.beerLooted.Get();
		}

		public int GetGoldLooted()
		{
			return this.goldLooted.Get();
		}

		public int GetNectarLooted()
		{
			return this.nectarLooted.Get();
		}

		/// <summary>
		/// Returns 0 when there is no defender or nothing lootable, so there is no division by
		/// zero; otherwise the ratio is clamped to 0..1.
		/// </summary>
		public float GetBeerLootedRatio()
		{
			if (this.defender == null || this.Defender.GetLootableBeer() == 0)
			{
				return 0;
			}

			return Mathf.Clamp01(this.Defender.GetLootedBeer() / (float)this.Defender.GetLootableBeer());
		}

		public float GetGoldLootedRatio()
		{
			if (this.defender == null || this.Defender.GetLootableGold() == 0)
			{
				return 0;
			}

			return Mathf.Clamp01(this.Defender.GetLootedGold() / (float)this.Defender.GetLootableGold());
		}

		public float GetNectarLootedRatio()
		{
			if (this.defender == null || this.Defender.GetLootableNectar() == 0)
			{
				return 0;
			}

			return Mathf.Clamp01(this.Defender.GetLootedNectar() / (float)this.Defender.GetLootableNectar());
		}

		/// <summary>
		/// Sums all three resources before dividing, so the ratio is weighted by amount, not
		/// averaged per resource.
		/// </summary>
		public float GetTotalLootedRatio()
		{
			if (this.defender == null || (this.Defender.GetLootableBeer() + this.Defender.GetLootableGold() + this.Defender.GetLootableNectar()) == 0)
			{
				return 0;
			}

			return Mathf.Clamp01((this.Defender.GetLootedBeer() + (float)this.Defender.GetLootedGold() + this.Defender.GetLootedNectar()) / (this.Defender.GetLootableBeer() + (float)this.Defender.GetLootableGold() + this.Defender.GetLootableNectar()));
		}

		public string GetDamagedBuildingsString()
		{
			return this.defender.SerializeDamagedBuildingsString();
		}

		/// <summary>
		/// Before the first release, frames do not advance, so every early Move and the hero timing
		/// start from frame 0.
		/// </summary>
		public void increaseFrameNumber()
		{
			if (this.releasedTroops.Count > 0)
			{
				this.frameNumber++;
			}
		}

		/// <summary>
		/// setting all stuff to null so the even handlers are removed
		/// </summary>
		public void Destroy()
		{
			// Events are cleared first so no handler runs while the troops and players are being
			// reset.
			this.AttackerReleasedTroopEvent = null;
			this.BattleStartedEvent = null;
			this.BattleFinishedEvent = null;
			this.AttackerReceivedLootEvent = null;
			this.BattleStopSaveOnFinishEvent = null;

			if (this.releasedHero != null)
			{
				releasedHero.Reset();
			}

			this.releasedHero = null;

			if (this.defender != null)
			{
				// The local player's own data is left intact and only detached; the attacker is
				// never destroyed here.
				if(this.defender != GameManager.GetPlayerData())
					this.defender.Destroy();
				this.defender = null;
			}

			this.attacker = null;

			if(this.releasedDefenderTroops != null)
			{
				for(int i = 0; i < this.releasedDefenderTroops.Count; i ++)
				{
					if(this.releasedDefenderTroops[i] != null)
					{
						this.releasedDefenderTroops[i].Reset();
					}
				}
				this.releasedDefenderTroops.Clear();
				this.releasedDefenderTroops = null;
			}

			this.m_releasedDefenderTroopsGridLengths = null;

			if(this.releasedTroops != null)
			{
				for(int i = 0; i < this.releasedTroops.Count; i ++)
				{
					if(this.releasedTroops[i] != null)
					{
						this.releasedTroops[i].Reset();
					}
				}
				this.releasedTroops.Clear();
				this.releasedTroops = null;
			}

			// Grid entries are reset as well, including troops already reset through the lists
			// above.
			if(this.m_releasedTroopsGrid != null)
			{
				for(int i = 0; i < this.m_releasedTroopsGrid.GetLength(0); i ++)
				{
					for(int j = 0; j < this.m_releasedTroopsGrid.GetLength(1); j ++)
					{
						for(int k = 0; k < this.m_releasedTroopsGrid[i,j].Length; k ++)
						{
							if(this.m_releasedTroopsGrid[i,j][k] != null)
							{
								this.m_releasedTroopsGrid[i,j][k].Reset();
							}
						}
					}
				}
				this.m_releasedTroopsGrid = null;
			}

			this.m_releasedTroopsGridLengths = null;

			if(this.m_releasedDefenderTroopsGrid != null)
			{
				for(int i = 0; i < this.m_releasedDefenderTroopsGrid.GetLength(0); i ++)
				{
					for(int j = 0; j < this.m_releasedDefenderTroopsGrid.GetLength(1); j ++)
					{
						for(int k = 0; k < this.m_releasedDefenderTroopsGrid[i,j].Length; k ++)
						{
							if(this.m_releasedDefenderTroopsGrid[i,j][k] != null)
							{
								this.m_releasedDefenderTroopsGrid[i,j][k].Reset();
							}
						}
					}
				}
				this.m_releasedDefenderTroopsGrid = null;
			}

			this.m_releasedDefenderTroopsGridLengths = null;
		}

		/// <summary>
		/// Writes fields in the exact order FromString reads them, each followed by '=', so no
		/// component may contain '='. Counts precede the move list and the start troop pairs so the
		/// reader knows how many groups to consume.
		/// </summary>
		public string SerializeToStringV02()
		{
			string groupingSeparator = "=";
			System.Text.StringBuilder result = new System.Text.StringBuilder(60000);
			result.Append("V0.2");
			result.Append(groupingSeparator);
			result.Append(this.serverStartTimeInTicks.ToString());
			result.Append(groupingSeparator);
			result.Append(this.clientEndBattleFrame.ToString());
			result.Append(groupingSeparator);
			result.Append(this.Defender.SerializeToStringV01());
			result.Append(groupingSeparator);
			result.Append(this.Attacker.SerializeToStringV01());
			result.Append(groupingSeparator);
			result.Append(((int)this.State).ToString());
			result.Append(groupingSeparator);
			if (this.attackerMoves != null)
			{
				result.Append(attackerMoves.Count.ToString());
				result.Append(groupingSeparator);
				foreach (Move move in this.attackerMoves)
				{
					move.SerializeToStringV02(result);
					result.Append(groupingSeparator);
				}
			}
			else
			{
				result.Append("0");
				result.Append(groupingSeparator);
			}
			result.Append(this.goldLooted.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.beerLooted.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.nectarLooted.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.star50PercentEarned ? "1" : "0");
			result.Append(groupingSeparator);
			result.Append(this.star100PercentEarned ? "1" : "0");
			result.Append(groupingSeparator);
			result.Append(this.starTownhallEarned ? "1" : "0");
			result.Append(groupingSeparator);
			result.Append(this.attackerCrownsRemoved.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.defenderCrownsDiff.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.attackerCrownsDiffFromStartOfBattle.Get().ToString());
			result.Append(groupingSeparator);
			result.Append(this.isFakeBattle ? "1" : "0");
			result.Append(groupingSeparator);
			result.Append(this.warPointsForAttackerWin.ToString());
			result.Append(groupingSeparator);
			result.Append(this.warPointsForAttackerLose.ToString());
			result.Append(groupingSeparator);
			result.Append(RegainedTroopsToString());
			result.Append(groupingSeparator);
			result.Append(this.guildBattleDifficulty.ToString());
			result.Append(groupingSeparator);
			result.Append(this.isGuildWarBattle ? "1" : "0");
			result.Append(groupingSeparator);
			result.Append(this.defenderRank);
			result.Append(groupingSeparator);

			// Written last as a count followed by key and value groups; FromString reads it only
			// when enough groups remain.
			result.Append(this.troopsAvailableOnStart.Keys.Count);
			result.Append(groupingSeparator);
			foreach(KeyValuePair<int, int> kvp in this.troopsAvailableOnStart)
			{
				result.Append(kvp.Key);
				result.Append(groupingSeparator);
				result.Append(kvp.Value);
				result.Append(groupingSeparator);
			}

			return result.ToString();
		}

		/// <summary>
		/// Parses in serialization order. Defender is assigned before Attacker because the Attacker
		/// setter prepares the defender and takes the troop and crown snapshots, which the parsed
		/// fields then overwrite.
		/// </summary>
		public static BattleContext FromString(string data)
		{
			char separator = '=';
			string[] groups = data.Split(separator);
			int nextIndex = 0;
			string version = groups[nextIndex++];
			long battleStartTimeInTicks = long.Parse(groups[nextIndex++]);
			BattleContext result = new BattleContext(battleStartTimeInTicks);
			result.version = version;
			result.clientEndBattleFrame = long.Parse(groups[nextIndex++]);
			result.Defender = Player.FromStringV01(groups[nextIndex++], false);
			result.Attacker = Player.FromStringV01(groups[nextIndex++], false);
			result.State = (BattleContext.BattleState)int.Parse(groups[nextIndex++]);
			int moveCount = int.Parse(groups[nextIndex++]);
			for (int c = 0; c < moveCount; c++)
			{
				result.attackerMoves.Add(Move.FromString(groups[nextIndex++], version));
			}
			result.goldLooted.Set(int.Parse(groups[nextIndex++]));
			result.beerLooted.Set(int.Parse(groups[nextIndex++]));
			result.nectarLooted.Set(int.Parse(groups[nextIndex++]));
			result.star50PercentEarned = int.Parse(groups[nextIndex++]) == 1;
			result.star100PercentEarned = int.Parse(groups[nextIndex++]) == 1;
			result.starTownhallEarned = int.Parse(groups[nextIndex++]) == 1;

			// Because the serializer ends with '=', Split leaves an empty final group, so each
			// optional field needs nextIndex + 1 < Length. Shorter strings simply stop here and
			// the remaining fields keep their defaults.
			if (nextIndex + 1 < groups.Length)
			{
				result.attackerCrownsRemoved.Set(int.Parse(groups[nextIndex++]));
				result.defenderCrownsDiff.Set(int.Parse(groups[nextIndex++]));
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.attackerCrownsDiffFromStartOfBattle.Set(int.Parse(groups[nextIndex++]));
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.isFakeBattle = int.Parse(groups[nextIndex++]) == 1;
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.warPointsForAttackerWin = int.Parse(groups[nextIndex++]);
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.warPointsForAttackerLose = int.Parse(groups[nextIndex++]);
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.regainedTroops = RegainedTroopsFromString(groups[nextIndex++]);
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.guildBattleDifficulty = int.Parse(groups[nextIndex++]);
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.isGuildWarBattle = int.Parse(groups[nextIndex++]) == 1;
			}
			if (nextIndex + 1 < groups.Length)
			{
				result.defenderRank = int.Parse(groups[nextIndex++]);
			}

			if (nextIndex + 1 < groups.Length)
			{
				int availableTroopsCount = int.Parse(groups[nextIndex++]);
				// Replaces the snapshot built by the Attacker setter (the attacker as the battle
				// ended); the attacker gets back the troops it released and troopsAvailable is
				// rebuilt from the start counts, so that a replay releases them again.
				result.troopsAvailableOnStart = new Dictionary<int, int>();
				for (int c = 0; c < availableTroopsCount; c++)
				{
					result.troopsAvailableOnStart.Add(int.Parse(groups[nextIndex++]), int.Parse(groups[nextIndex++]));
				}
				Dictionary<int, int> left = result.Attacker.GetTroopsCountPerType();
				foreach (KeyValuePair<int, int> start in result.troopsAvailableOnStart)
				{
					for (int n = left.ContainsKey(start.Key) ? left[start.Key] : 0; n < start.Value; n++)
					{
						result.Attacker.StoreTroop(new Troop(start.Key), false);
					}
				}
				result.troopsAvailable = new Dictionary<int, int>(result.troopsAvailableOnStart);
			}

			return result;
		}

		/// <summary>
		/// Reseeds with |defender id| + frameNumber on every call, so every call in the same frame
		/// returns the same value and replays reproduce it.
		/// </summary>
		public double GetNextRandom()
		{
			randGen = new System.Random(Math.Abs(defender.id) + this.frameNumber);
			return randGen == null ? 0.5 : randGen.NextDouble();
		}

		/// <summary>
		/// Draws count values from one generator seeded per frame, so the same frame always yields
		/// the same list.
		/// </summary>
		public List<double> GetRandomList(int count)
		{
			randGen = new System.Random(Math.Abs(defender.id) + this.frameNumber);
			List<double> randomList = new List<double>();
			if (randGen != null)
			{
				for (int i = 0; i < count; i++)
				{
					randomList.Add(randGen.NextDouble());
				}

				return randomList;
			}
			return null;
		}

		/// <summary>
		/// Always assigns a new ID and subscribes to position changes. The troop is added to its
		/// list and grid only when its recorded cell differs from the cell of its current position.
		/// </summary>
		public void AddTroop(Troop troop)
		{
			if (troop.isDefender)
			{
				troop.ID = ++this.lastDefenderTroopID;
			}
			else
			{
				troop.ID = ++this.lastAttackerTroopID;
			}
			troop.OnMapPositionChanged += TroopMapPositionChanged;
			Point troopMapPosition = troop.GetMapPosition();
			// Map tile (13, 40) falls in grid cell (6, 20).
			int x = troopMapPosition.X / 2;
			int y = troopMapPosition.Y / 2;
			if (x != troop.m_battleContextGridCell.X || y != troop.m_battleContextGridCell.Y)
			{
				if (troop.isDefender)
				{
					this.releasedDefenderTroops.Add(troop);
					this.m_releasedDefenderTroopsGrid[x, y][this.m_releasedDefenderTroopsGridLengths[x, y]] = troop;
					this.m_releasedDefenderTroopsGridLengths[x, y]++;
				}
				else
				{
					this.releasedTroops.Add(troop);
					this.m_releasedTroopsGrid[x, y][this.m_releasedTroopsGridLengths[x, y]] = troop;
					this.m_releasedTroopsGridLengths[x, y]++;
				}

				troop.m_battleContextGridCell.X = x;
				troop.m_battleContextGridCell.Y = y;
			}
		}

		/// <summary>
		/// Removes the troop from the grid only; it stays in releasedTroops. Outside replays the
		/// removal is recorded as a Move.
		/// </summary>
		public void RemoveTroop(Troop troop)
		{
			if (!this.isReplay)
			{
				this.attackerMoves.Add(new Move(troop, this.frameNumber));
			}
			if (troop.isDefender)
			{
				RemoveTroopFromGrid(this.m_releasedDefenderTroopsGrid, this.m_releasedDefenderTroopsGridLengths, troop);
			}
			else
			{
				RemoveTroopFromGrid(this.m_releasedTroopsGrid, this.m_releasedTroopsGridLengths, troop);
			}
			troop.OnMapPositionChanged -= TroopMapPositionChanged;
		}

		/// <summary>
		/// Removes by overwriting the troop's slot with the cell's last entry and shrinking the
		/// count, so order inside a cell is not kept. The cell is then set to -1, and calling again
		/// does nothing.
		/// </summary>
		private void RemoveTroopFromGrid(Troop[,][] grid, int[,] gridLengths, Troop troop)
		{
			if (troop.m_battleContextGridCell.X < 0 || troop.m_battleContextGridCell.Y < 0)
			{
				return;
			}

			int length = gridLengths[troop.m_battleContextGridCell.X, troop.m_battleContextGridCell.Y];
			Troop[] array = grid[troop.m_battleContextGridCell.X, troop.m_battleContextGridCell.Y];

			for (int i = 0; i < length; i++)
			{
				if (array[i] == troop)
				{
					array[i] = array[length - 1];
					gridLengths[troop.m_battleContextGridCell.X, troop.m_battleContextGridCell.Y]--;
					break;
				}
			}
			troop.m_battleContextGridCell.X = -1;
			troop.m_battleContextGridCell.Y = -1;
		}

		/// <summary>
		/// Moves the troop between cells only when its 2x2 cell changes; moves within a cell cost
		/// nothing.
		/// </summary>
		public void UpdateTroop(Troop troop, int oldX, int oldY)
		{
			Point troopMapPosition = troop.GetMapPosition();
			int x = troopMapPosition.X / 2;
			int y = troopMapPosition.Y / 2;
			if (x != troop.m_battleContextGridCell.X || y != troop.m_battleContextGridCell.Y)
			{
				if (troop.isDefender)
				{
					this.RemoveTroopFromGrid(this.m_releasedDefenderTroopsGrid, this.m_releasedDefenderTroopsGridLengths, troop);
					this.m_releasedDefenderTroopsGrid[x, y][this.m_releasedDefenderTroopsGridLengths[x, y]] = troop;
					this.m_releasedDefenderTroopsGridLengths[x, y]++;
				}
				else
				{
					this.RemoveTroopFromGrid(this.m_releasedTroopsGrid, this.m_releasedTroopsGridLengths, troop);
					this.m_releasedTroopsGrid[x, y][this.m_releasedTroopsGridLengths[x, y]] = troop;
					this.m_releasedTroopsGridLengths[x, y]++;
				}
				troop.m_battleContextGridCell.X = x;
				troop.m_battleContextGridCell.Y = y;
			}
		}

		private void TroopMapPositionChanged(Troop troop, int oldX, int oldY)
		{
			this.UpdateTroop(troop, oldX, oldY);
		}

		/// <summary>
		/// Only troops of the same side in the same grid cell are checked. 225 is 15 squared, so it
		/// reports whether another living troop's chosen spot lies within 15 screen units.
		/// </summary>
		public bool IsCloseToOtherTroopsAtTarget(Troop troop, Vector3 checkedPos)
		{
			WorldStats.ScreenToMapSafe(checkedPos, ref m_internalTmpPos);
			int x = m_internalTmpPos.X / 2;
			int y = m_internalTmpPos.Y / 2;
			int length = !troop.isDefender ? this.m_releasedTroopsGridLengths[x, y] : this.m_releasedDefenderTroopsGridLengths[x, y];
			Troop[] array = !troop.isDefender ? this.m_releasedTroopsGrid[x, y] : this.m_releasedDefenderTroopsGrid[x, y];
			for (int i = 0; i < length; i++)
			{
				Troop otherTroop = array[i];
				if (otherTroop != troop && otherTroop.IsAlive())
				{
					if ((otherTroop.positionUsedNextToTarget - checkedPos).sqrMagnitude < 225f)
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// forDefender selects the defender grid; a null predicate returns false without searching.
		/// </summary>
		public bool DetermineTarget(int shootingRange, Point origin, bool forDefender, DetermineTargetPredDelegate pred)
		{
			if (pred == null)
			{
				return false;
			}
			return this.DetermineTargetInternal(shootingRange, origin, (!forDefender) ? this.m_releasedTroopsGrid : this.m_releasedDefenderTroopsGrid, (!forDefender) ? this.m_releasedTroopsGridLengths : this.m_releasedDefenderTroopsGridLengths, pred);
		}

		private bool DetermineTargetInternal(int shootingRange, Point origin, Troop[,][] troopsGrid, int[,] troopGridLengths, DetermineTargetPredDelegate pred)
		{
			// Converts a tile range into rings of grid cells: range 10 gives (10 × 0.5) / 2 + 0.5
			// = 3, plus 1 makes 4 rings (0 to 3). Range 6 gives 3 rings.
			shootingRange = (int)((shootingRange * 0.5f) / 2f + 0.5f);
			shootingRange++;
			int x = origin.X / 2;
			int y = origin.Y / 2;
			int dist = shootingRange;
			int w = troopsGrid.GetLength(0);
			int h = troopsGrid.GetLength(1);

			// The stack is static and sized for every cell, so all instances share it and it is
			// refilled from zero on each search.
			if (m_troopStack == null)
			{
				m_troopStack = new Troop[w * h][];
				m_troopStackLengths = new int[w * h];
				m_troopStackCount = 0;
			}
			else
			{
				m_troopStackCount = 0;
			}
			// Rings are searched outward and the predicate sees one ring at a time, so nearer
			// troops are always offered first.
			for (int i = 0; i < dist; i++)
			{
				this.FillTroopsGridStack(troopsGrid, troopGridLengths, x, y, w, h, i);
				if (m_troopStackCount > 0)
				{
					if (pred(m_troopStack, m_troopStackLengths, m_troopStackCount))
					{
						return true;
					}
					m_troopStackCount = 0;
				}
			}
			return false;
		}

		private static Troop[][] m_troopStack = null;
		private static int[] m_troopStackLengths = null;
		private static int m_troopStackCount = 0;

		/// <summary>
		/// Collects the non-empty cells on the square ring at distance dist around (x, y); ring 0
		/// is the centre cell alone. Sides outside the grid are dropped, not clamped inward. For
		/// x=0, y=5, dist=2, it takes rows 3 and 7 over columns 0 to 2 and column 2 over rows 4 to
		/// 6, with no left column.
		/// </summary>
		private void FillTroopsGridStack(Troop[,][] grid, int[,] m_troopGridLengths, int x, int y, int w, int h, int dist)
		{
			int right = x + dist;
			int left = x - dist;
			int top = y + dist;
			int bottom = y - dist;
			// The whole ring lies outside the grid, so nothing is added.
			if (right < 0 || left >= w || top < 0 || bottom >= h)
			{
				return;
			}
			int clampedRight = (right < 0) ? 0 : ((right >= w) ? (w - 1) : right);
			int clampedLeft = (left < 0) ? 0 : ((left >= clampedRight) ? clampedRight : left);
			int clampedTop = (top < 0) ? 0 : ((top >= h) ? (h - 1) : top);
			int clampedBottom = (bottom < 0) ? 0 : ((bottom >= clampedTop) ? clampedTop : bottom);
			if (clampedBottom == bottom)
			{
				for (int i = clampedLeft; i <= clampedRight; i++)
				{
					if (m_troopGridLengths[i, clampedBottom] > 0)
					{
						m_troopStack[m_troopStackCount] = grid[i, clampedBottom];
						m_troopStackLengths[m_troopStackCount] = m_troopGridLengths[i, clampedBottom];
						m_troopStackCount++;
					}
				}
			}
			if (clampedTop == top && clampedBottom < clampedTop)
			{
				for (int j = clampedLeft; j <= clampedRight; j++)
				{
					if (m_troopGridLengths[j, clampedTop] > 0)
					{
						m_troopStack[m_troopStackCount] = grid[j, clampedTop];
						m_troopStackLengths[m_troopStackCount] = m_troopGridLengths[j, clampedTop];
						m_troopStackCount++;
					}
				}
			}
			// Side columns skip the corner rows already added by the top and bottom rows, so no
			// cell is added twice.
			if (clampedBottom != clampedTop && clampedLeft < clampedRight)
			{
				int bottomSkip = (clampedBottom == bottom) ? 1 : 0;
				int topSkip = (clampedTop == top) ? 1 : 0;
				if (clampedLeft == left)
				{
					for (int k = clampedBottom + bottomSkip; k <= clampedTop - topSkip; k++)
					{
						if (m_troopGridLengths[clampedLeft, k] > 0)
						{
							m_troopStack[m_troopStackCount] = grid[clampedLeft, k];
							m_troopStackLengths[m_troopStackCount] = m_troopGridLengths[clampedLeft, k];
							m_troopStackCount++;
						}
					}
				}
				if (clampedRight == right)
				{
					for (int l = clampedBottom + bottomSkip; l <= clampedTop - topSkip; l++)
					{
						if (m_troopGridLengths[clampedRight, l] > 0)
						{
							m_troopStack[m_troopStackCount] = grid[clampedRight, l];
							m_troopStackLengths[m_troopStackCount] = m_troopGridLengths[clampedRight, l];
							m_troopStackCount++;
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts release moves of trainable troop types; types whose stats report them as not
		/// trainable are left out.
		/// </summary>
		public Dictionary<int, int> GetRerecruitableTroopsList()
		{
			Dictionary<int, int> troopsCount = new Dictionary<int, int>();

			foreach(Move move in this.attackerMoves)
			{
				if(move.moveType == Move.MoveType.SpawnTroop)
				{
					TroopStats ts = WorldStats.GetInstance().GetTroopStats(move.troopType);
					if (ts.IsTrainable())
					{
						if (!troopsCount.ContainsKey(move.troopType))
						{
							troopsCount.Add(move.troopType, 1);
						}
						else
						{
							troopsCount[move.troopType]++;
						}
					}
				}
			}

			return troopsCount;
		}

		/// <summary>
		/// Writes "type-count|" for each entry, so {3:5, 7:2} becomes "3-5|7-2|". Null or empty
		/// gives an empty string, which still occupies one '=' group in the battle string.
		/// </summary>
		public string RegainedTroopsToString()
		{
			if(this.regainedTroops != null && regainedTroops.Count > 0)
			{
				StringBuilder result = new StringBuilder(60000);

				foreach(int type in this.regainedTroops.Keys)
				{
					result.Append(type);
					result.Append(valueSeparatorRT);
					result.Append(this.regainedTroops[type]);
					result.Append(separatorRT);
				}

				return result.ToString();
			}

			return string.Empty;
		}

		/// <summary>
		/// The trailing '|' leaves an empty last element, which Length - 1 skips; each remaining
		/// part is split on '-' into type and count.
		/// </summary>
		public static Dictionary<int, int> RegainedTroopsFromString(string troopsString)
		{
			Dictionary<int, int> troopsResult = new Dictionary<int, int>();

			if(!string.IsNullOrEmpty(troopsString))
			{
				string[] groods = troopsString.Split(separatorRT);
				for (int c = 0; c < groods.Length - 1; c++)
				{
					string[] troopValues = groods[c].Split(valueSeparatorRT);

					troopsResult.Add(int.Parse(troopValues[0]), int.Parse(troopValues[1]));
				}
			}

			return troopsResult;
		}

		/// <summary>
		/// Released minus regained per type, leaving out types with nothing left. Released {3:5}
		/// with regained {3:2} gives {3:3}; regained {3:5} drops type 3. With no regained data, the
		/// released counts are returned unchanged.
		/// </summary>
		public Dictionary<int, int> GetRegainedTroopsList()
		{
			Dictionary<int, int> releasedTroops = GetRerecruitableTroopsList();

			if(this.regainedTroops != null && regainedTroops.Count > 0)
			{
				Dictionary<int, int> result = new Dictionary<int, int>();
				foreach(int type in releasedTroops.Keys)
				{
					if(this.regainedTroops.ContainsKey(type))
					{
						int c = releasedTroops[type] - this.regainedTroops[type];
						if(c > 0)
							result.Add(type, c);
					}
					else
					{
						result.Add(type, releasedTroops[type]);
					}
				}

				return result;
			}

			return releasedTroops;
		}

		/// <summary>
		/// '|' separates entries and '-' separates type from count; neither may be '=', the battle
		/// string separator.
		/// </summary>
		private const char separatorRT = '|';
		private const char valueSeparatorRT = '-';

		/// <summary>
		/// Caches the defender's attack zone map on first call. On guild quest maps every tile
		/// outside the open edge bands is then marked as attack zone, so CanDropOnMapPosition and
		/// ReleaseHero reject it.
		/// </summary>
		public bool[,] GetAttackZoneMap()
		{
			if (cachedAttackZoneMap == null)
			{
				cachedAttackZoneMap = defender.GetAttackZoneMap();

				if (isGuildQuestMap)
				{
					for (int i = 0; i < WorldStats.MAP_WIDTH; i++)
					{
						for (int j = 0; j < WorldStats.MAP_HEIGHT; j++)
						{
							if (!IsMapPositionAvaliable(new Point(i, j)))
							{
								cachedAttackZoneMap[i, j] = true;
							}
						}
					}
				}
			}

			return cachedAttackZoneMap;
		}
	}
}
