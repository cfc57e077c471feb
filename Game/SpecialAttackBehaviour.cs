/*
 * Base for hero special attacks, plus a variant that stands in for a randomly picked attack. The
 * base loads its stats by id in Start and answers CanActivate with a failure reason. Activate
 * tells the hero about fatigue and animation, then runs the subclass's Execute as a coroutine.
 * Helpers read stat values into arrays and collect live, active, attackable buildings within a
 * radius on the map grid. AlchemistReactionBehaviour builds a static pool of attack ids before
 * battle, instantiates one behaviour per id on Awake, and forwards its getters to the currently
 * rolled one, rerolling after each use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public abstract class SpecialAttackBehaviour : MonoBehaviour
{
	protected delegate void ExecuteOnBuildingsInRangeDelegate(Building building);

	protected SpecialAttackStats stats;
	protected string failureReason;
	protected int specialAttackId;

	public abstract IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero);

	public SpecialAttackBehaviour(int specialAttackId, bool itemAttack = false)
	{
		this.specialAttackId = specialAttackId;
		ItemAttack = itemAttack;
	}

	public bool ItemAttack { get; set; }

	protected int SpecialAttackWeaponSpriteId
	{
		get
		{
			return ImportantGameObjectHolder.attackMapManager.GetSpecialAttackWeaponId();
		}
	}

    public void Start()
    {
        // Stats are null until this runs; GetId allows for that, but the other getters read stats
        // directly.
        stats = WorldStats.GetInstance().GetSpecialAttackStats(this.specialAttackId);
    }

	public virtual bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
        if (hero.IsFalling())
        {
			failureReason = "{special_fail_notdeployed}";
			return false;
        }
 		
		return true;
	}

	protected bool CheckForTarget(TroopAttackBehaviour hero)
	{
		if (hero.GetHeroTarget() == null)
		{
			failureReason = "{special_fail_notarget}";
			return false;
		}

		return true;
	}

	public void Activate(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
		// Fatigue and animation are read before Execute starts, so an overriding subclass answers
		// for the attack about to run.
		hero.OnSpecialAttackActivated(GetFatigueTime(), ShouldPlayHeroAnim());
		this.StartSecureCoroutine(Execute(mapManager, hero));
	}

    public virtual string GetFailureReason()
    {
        return failureReason;
    }

    public virtual string GetName()
    {
		return stats.GetName();
	}

	public virtual float GetFatigueTime()
	{
		return stats.GetFatigueTime();
	}

	public virtual int GetCooldownTime()
	{
		return stats.GetCooldownTime();
	}

	public bool ShouldPlayHeroAnim()
	{
		return stats.ShouldPlayHeroAnim();
	}

    public virtual SpecialAttackStats.Id GetId()
    {
        if (stats != null)
        {
            return stats.AttackId;
        }
        // Before Start has loaded stats, the id falls back to the value given to the constructor.
        return (SpecialAttackStats.Id)specialAttackId;
    }

	protected double[] GetTrailingPolynomial(int firstArgumentId)
	{
		// Copies stat values from firstArgumentId through the last one; with 5 values and a first
		// index of 2, the result holds values 2, 3 and 4.
		double[] roots = new double[stats.GetValuesCount() - firstArgumentId];
		for (int i = 0; i < roots.Length; ++i)
		{
			roots[i] = stats.GetValue(firstArgumentId + i);
		}
		return roots;
	}

	protected double[] GetPolynomial(int firstArgumentId, int lastArgumentId)
	{
		// Both ends are inclusive, so first 1 and last 3 read three values.
		double[] roots = new double[lastArgumentId - firstArgumentId + 1];
		for (int i = 0; i < roots.Length; ++i)
		{
			roots[i] = stats.GetValue(firstArgumentId + i);
		}
		return roots;
	}

	protected List<Building> ExecuteOnBuidlingsInRange(Building[,] fullMapCache, Vector2 mapPos, float range, ExecuteOnBuildingsInRangeDelegate del)
	{
		List<Building> targetBuildings = new List<Building>();

		float sqrRange = range * range;
		// Scans the bounding square of the circle, clamped to grid cells 0 to 40 with the upper
		// ends exclusive; mapPos (10.5, 5.2) with range 2 scans x 8 to 12 and y 3 to 7.
		int mapLastX = Mathf.Min(Mathf.CeilToInt(mapPos.x + range), 41);
		int mapLastY = Mathf.Min(Mathf.CeilToInt(mapPos.y + range), 41);
		for (int i = Mathf.Max(Mathf.FloorToInt(mapPos.x - range), 0); i < mapLastX; ++i)
		{
			for (int j = Mathf.Max(Mathf.FloorToInt(mapPos.y - range), 0); j < mapLastY; ++j)
			{
				Building target = fullMapCache[i, j];

				// A building that covers several cells is added and passed to del only once, at
				// the first qualifying cell in scan order; the tested point is the cell, not the
				// building's centre.
				if (target != null && !targetBuildings.Contains(target) && target.IsAlive() && target.isActive &&
					target.IsAttackable() && WorldStats.IsInMapCircle(mapPos, sqrRange, i, j))
				{
					targetBuildings.Add(target);

					if (del != null)
					{
						del(target);
					}
				}
			}
		}
		return targetBuildings;
	}

	protected List<Building> GetListOfTargetBuildings(Building[,] fullMapCache, Vector2 mapPos, float range)
	{
		return ExecuteOnBuidlingsInRange(fullMapCache, mapPos, range, null);
	}

	protected int GetLevel(Hero hero)
	{
		// Item attacks scale with the average equipped item level rather than the hero's own
		// level.
		return ItemAttack ? hero.GetEquippedItemsAverageLevel() : hero.GetLevel();
	}

	internal bool ForceClassicTargeting()
	{
		return SpecialAttackStats.IsIdWithClassicTargeting((int)GetId());
	}
}

public class AlchemistReactionBehaviour : SpecialAttackBehaviour
{
    public AlchemistReactionBehaviour() : base((int)SpecialAttackStats.Id.ALCHEMIST_REACTION, false)
    {}

	/// <summary>
	/// Static pool of attack ids, filled by PrepareForBattle and read by every instance's Awake;
	/// m_inheritHero holds the matching hero at each index.
	/// </summary>
	private static List<int> m_randomAttacks = null;
	public static List<int> RandomAttacks
	{
		get { return m_randomAttacks; }
	}

	private static List<Hero> m_inheritHero = null;

	public static void PrepareForBattle(double roll)
	{
		m_randomAttacks = new List<int>();
		m_inheritHero = new List<Hero>();

		Player player = GameManager.GetPlayerData();
		List<int> inactiveHenchmanAttacks = new List<int>();
		List<Hero> inactiveAttackHero = new List<Hero>();
		for (int i = 0; i < player.heroes.Count; ++i)
		{
			Hero hero = player.heroes[i];
			bool isTraining = player.IsHeroTraining(i);
			// Active heroes not in training offer their current special attack. The rest feed a
			// pool of default attacks. ALCHEMIST_REACTION is excluded from both.
			if (hero.IsActive() && !isTraining)
			{
				if (hero.GetSpecialAttackId() == (int)SpecialAttackStats.Id.ALCHEMIST_REACTION) { continue; }
				m_randomAttacks.Add(hero.GetSpecialAttackId());
				m_inheritHero.Add(hero);
			}
			else
			{
				int inactiveHenchmanAttack = hero.GetDefaultSpecialAttackId();
				if (inactiveHenchmanAttack == (int)SpecialAttackStats.Id.ALCHEMIST_REACTION) { continue; }
				inactiveHenchmanAttacks.Add(inactiveHenchmanAttack);
				inactiveAttackHero.Add(hero);
			}
		}
		if (inactiveHenchmanAttacks.Count > 0)
		{
			// Picks one pooled attack by roll; a roll of 0.6 over three entries gives index 1.
			int attackIndex = Mathf.FloorToInt((float)roll * inactiveHenchmanAttacks.Count);
			m_randomAttacks.Add(inactiveHenchmanAttacks[attackIndex]);
			m_inheritHero.Add(inactiveAttackHero[attackIndex]);
		}
		// Guarantees at least two choices by padding with GRENDEL_SMASH, whose hero entry is null.
		if (m_randomAttacks.Count <= 1)
		{
			m_randomAttacks.Add((int)SpecialAttackStats.Id.GRENDEL_SMASH);
			m_inheritHero.Add(null);
		}
    }

	private List<SpecialAttackBehaviour> m_randomAttackBehaviours;
	private int m_iterId;
	private int m_prevId;
	private void Awake()
	{
		m_randomAttackBehaviours = new List<SpecialAttackBehaviour>();
		// PrepareForBattle must run before Awake, because the pool is null until then.
		foreach(int m_randomAttack in m_randomAttacks)
		{
			GameObject attackPrefab = ImportantGameObjectHolder.attackMapManager.GetSpecialAttackPrefab(m_randomAttack);
			SpecialAttackBehaviour attackBehaviour = ((GameObject)GameObject.Instantiate(attackPrefab)).GetComponent<SpecialAttackBehaviour>();
			attackBehaviour.transform.parent = ImportantGameObjectHolder.attackMapManager.transform;
			attackBehaviour.transform.position = Vector3.zero;
			attackBehaviour.transform.localScale = Vector3.one;
			attackBehaviour.ItemAttack = false;
			m_randomAttackBehaviours.Add(attackBehaviour);
			// Start is called directly so that each copy's stats are loaded before this object
			// forwards queries to it.
			attackBehaviour.Start();
		}
		RollForNextAttack();
	}

	private void RollForNextAttack()
	{
		float rollResult = (float)(GameManager.GetBattleContext().GetNextRandom());
		// A roll of 0.4 with three behaviours selects index 1.
		m_iterId = Mathf.FloorToInt((float)rollResult * m_randomAttackBehaviours.Count);
	}

    public override IEnumerator Execute(AttackMapManager mapManager, TroopAttackBehaviour hero)
    {
		// The chosen attack runs as its own coroutine, then the index is rerolled at once, so the
		// getters and the UI refresh below already describe the next attack.
		this.StartSecureCoroutine(m_randomAttackBehaviours[m_iterId].Execute(mapManager, hero));
		m_prevId = m_iterId;
		RollForNextAttack();
		// Auras change only when the roll lands on a different attack.
		if (m_prevId != m_iterId)
		{
			ToggleAura(m_prevId, false);
			ToggleAura(m_iterId, true);
		}

		ImportantGameObjectHolder.attackUIManager.AdaptSpecialAttackButton();

		yield break;
    }

	public override bool CanActivate(AttackMapManager mapManager, TroopAttackBehaviour hero)
	{
		return m_randomAttackBehaviours[m_iterId].CanActivate(mapManager, hero);
	}

    public override string GetFailureReason()
    {
		return m_randomAttackBehaviours[m_iterId].GetFailureReason();
    }

    public override float GetFatigueTime()
    {
		return m_randomAttackBehaviours[m_iterId].GetFatigueTime();
    }

    public override int GetCooldownTime()
    {
		return m_randomAttackBehaviours[m_iterId].GetCooldownTime();
    }

    public override SpecialAttackStats.Id GetId()
    {
		return m_randomAttackBehaviours[m_iterId].GetId();
    }

    public override string GetName()
    {
		return m_randomAttackBehaviours[m_iterId].GetName();
    }

	public SpecialAttackBehaviour GetBehaviour()
	{
		return m_randomAttackBehaviours[m_iterId];
	}

	public Hero GetInheritedHero()
	{
		// Returns null for the GRENDEL_SMASH padding entry.
		return m_inheritHero[m_iterId];
	}

	private void ToggleAura(int index, bool show)
	{
		SpecialAttackStats.Id id = m_randomAttackBehaviours[index].GetId();
		// Only CHRONO_TRIGGER has a range display, which is shown around the released hero.
		if (id == SpecialAttackStats.Id.CHRONO_TRIGGER)
		{
			((ChronoTriggerBehaviour)m_randomAttackBehaviours[index]).ShowRange(
				show, ImportantGameObjectHolder.attackMapManager.releasedHeroBehaviour);
		}
	}
}
