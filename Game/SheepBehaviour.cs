/*
 * Drives sheep troops that wander between free map cells. Each sheep reserves its destination in
 * the static sheepsTargets grid, which all sheep share, and releases it when choosing again or
 * when destroyed. FixedUpdate walks the sheep along the path set by DeterminePathToTarget. On
 * arrival, Idle pauses the sheep for 4 to 8 seconds and then picks and paths to a new cell. Sheep
 * with a positive horde id search a box around the town hall first, and per-horde targets with
 * countdown timers are kept in static dictionaries.
 */
using System.Collections.Generic;
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class SheepBehaviour : TroopBehaviour
{
    /// <summary>
    /// While true, FixedUpdate returns early so the Idle coroutine controls the sheep.
    /// </summary>
    bool idle = false;
    /// <summary>
    /// Cell this sheep has reserved in sheepsTargets; it is cleared there before being replaced.
    /// </summary>
    private Point destinationGrass = null;

    private int hordeId = -1;
    private int hordeCount = -1;

    /// <summary>
    /// For each horde id, the shared target cell and the number of GetHordeTarget calls left before
    /// a new target is chosen.
    /// </summary>
    private static Dictionary<int, Point> hordesTargets = new Dictionary<int, Point>();
    private static Dictionary<int, int> hordesTimers = new Dictionary<int, int>();

    /// <summary>
    /// 1 marks a cell reserved by some sheep and 0 a free one; static, so every instance shares it.
    /// </summary>
    private static int[,] sheepsTargets = new int[WorldStats.MAP_WIDTH, WorldStats.MAP_HEIGHT];
    
    public void Init(Troop troop, bool isPlaceholder, int horde, int hordeCount)
    {
        Init();
        this.troop = troop;
        this.isPlaceholder = isPlaceholder;
        hordeId = horde;
        this.hordeCount = hordeCount;

        targetBuilding = null;

        // The first free cell becomes the spawn point; picking the destination right after
        // releases that cell's reservation, because destinationGrass already points at it.
        Point p = FindRandomPieceOfGrass();
        if (p != null)
        {
            destinationGrass = p;
            this.troop.SetScreenPosition(WorldStats.MapToScreen(p.X, p.Y, 1));

            transform.localPosition = this.troop.GetScreenPosition();

            destinationGrass = FindRandomPieceOfGrass();

            if (destinationGrass != null)
            {
                DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache(), false);
            }

            // Snaps the smoother to the spawn point so the sheep does not glide in from its old
            // position.
            m_positionSmoother.SetData(cachedTransform.localPosition, cachedTransform.localPosition);
        }
        else
        {
            // No free cell was found, so the sheep stays hidden.
            packedSprite.Hide(true);
        }
    }

    /// <summary>
    /// Counts occupied cells in the clamped box from point minus spread up to, but not including,
    /// point plus spread; e.g. point (10,10) with spread 3 checks x and y from 7 to 12, which is 36
    /// cells. Returns true when the count is at most threshold.
    /// </summary>
    static bool CheckAdjacentCells(Point point, int spread, int threshold, Building[,] map)
    {
        Point min = new Point(0, 0);
        Point max = new Point(0, 0);
        min.X = Mathf.Clamp(point.X - spread, 0, WorldStats.MAP_WIDTH - 1);
        min.Y = Mathf.Clamp(point.Y - spread, 0, WorldStats.MAP_HEIGHT - 1);
        max.X = Mathf.Clamp(point.X + spread, 0, WorldStats.MAP_WIDTH - 1);
        max.Y = Mathf.Clamp(point.Y + spread, 0, WorldStats.MAP_HEIGHT - 1);
        int count = 0;
        for (int x = min.X; x < max.X; ++x)
        {
            for (int y = min.Y; y < max.Y; ++y)
            {
                if (map[x,y] != null)
                    ++count;
            }
        }
        if (count <= threshold)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the horde's cached target and rescans only when its timer is 0; a newly found target
    /// then lives for 20 to 29 further calls. The scan starts at a random offset, wraps around and
    /// returns the first cell whose surroundings pass CheckAdjacentCells. If no cell passes, null
    /// is returned and the timer stays 0, so the next call rescans.
    /// </summary>
    static Point GetHordeTarget(int hordeId, int spread, int threshold)
    {
        if (!hordesTargets.ContainsKey(hordeId))
            hordesTargets.Add(hordeId, new Point(0, 0));
        if (!hordesTimers.ContainsKey(hordeId))
            hordesTimers.Add(hordeId, 0);
        if (hordesTimers[hordeId] == 0)
        {
            Point test = new Point(0, 0);
            Building[,] map = GameManager.GetPlayerData().GetFullMapCache();
            int startX = (int)(UnityEngine.Random.value * WorldStats.MAP_HEIGHT);
            int startY = (int)(UnityEngine.Random.value * WorldStats.MAP_HEIGHT);
            for (int x = 0; x < WorldStats.MAP_HEIGHT; ++x)
            {
                for (int y = 0; y < WorldStats.MAP_HEIGHT; ++y)
                {
                    test = new Point((x + startX) % WorldStats.MAP_WIDTH, (y + startY) % WorldStats.MAP_HEIGHT);
                    if (CheckAdjacentCells(test, spread, threshold, map))
                    {
                        hordesTargets[hordeId] = test;
                        hordesTimers[hordeId] = 20 + (int)(UnityEngine.Random.value * 10);
                        return hordesTargets[hordeId];
                    }
                }
            }
            return null;
        }
        hordesTimers[hordeId]--;
        return hordesTargets[hordeId];
    }

    Point FindRandomPieceOfGrassWithHorde()
    {
        // Spread grows with the square root of the horde size; e.g. 9 sheep give 4, which serves
        // as both the box radius and the allowed building count.
        int spread = (int)(UnityEngine.Mathf.Sqrt(hordeCount) + 1);
        Point point = GetHordeTarget(hordeId, spread, spread);
        if (point != null)
            return FindRandomPieceOfGrassNearTarget(point, spread, 0);
        return null;
    }
    
    Point FindRandomPieceOfGrassNearTownhall()
    {
        if (GameManager.GetPlayerData() != null)
        {
            Point townhallPoint = GameManager.GetPlayerData().townHall.GetMapPosition();
            // The box grows with town hall level; e.g. level 2 gives spread 10, and with offset 4
            // the box runs from 10 cells before to 14 cells after the hall, clamped to the map.
            int spread = 8 + GameManager.GetPlayerData().townHall.GetLevel();
            return FindRandomPieceOfGrassNearTarget(townhallPoint, spread, 4);
        }
        return null;
    }
    
    /// <summary>
    /// Returns the first cell in the box that has no building and no reservation, but does not
    /// reserve it; the caller does that.
    /// </summary>
    Point FindRandomPieceOfGrassNearTarget(Point point, int spread, int offset)
    {
        Point min = new Point(0, 0);
        Point max = new Point(0, 0);
        min.X = Mathf.Clamp(point.X - spread, 0, WorldStats.MAP_WIDTH - 1);
        min.Y = Mathf.Clamp(point.Y - spread, 0, WorldStats.MAP_HEIGHT - 1);
        max.X = Mathf.Clamp(point.X + spread + offset, 0, WorldStats.MAP_WIDTH - 1);
        max.Y = Mathf.Clamp(point.Y + spread + offset, 0, WorldStats.MAP_HEIGHT - 1);
        Building[,] map = GameManager.GetPlayerData().GetFullMapCache();

        // Random start offsets scatter the pick inside the box.
        int startX = (int)(UnityEngine.Random.value * (spread + spread + offset));
        int startY = (int)(UnityEngine.Random.value * (spread + spread + offset));
        for (int x = min.X; x < max.X; ++x)
        {
            for (int y = min.Y; y < max.Y; ++y)
            {
                // Wrapped values are taken modulo max and raised to at least min; e.g. min 5, max
                // 25, x 20 and start 10 give 30 % 25 = 5. Every value that wraps below min lands
                // on min.
                int moduloX = Mathf.Clamp((x + startX) % max.X, min.X, WorldStats.MAP_WIDTH - 1);
                int moduloY = Mathf.Clamp((y + startY) % max.Y, min.Y, WorldStats.MAP_HEIGHT - 1);
                if (map[moduloX, moduloY] == null && sheepsTargets[moduloX, moduloY] == 0)
                {
                    return new Point(moduloX, moduloY);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Releases the old reservation first, so a sheep may pick its previous cell again.
    /// </summary>
    Point FindRandomPieceOfGrass()
    {
        if (destinationGrass != null)
        {
            sheepsTargets[destinationGrass.X, destinationGrass.Y] = 0;
        }

        Point res = null;
        
        // Horde sheep try near the town hall first. Other sheep, and horde sheep that find nothing
        // there, fall through to the whole-map scan.
        if (hordeId > 0)
        {
            res = FindRandomPieceOfGrassNearTownhall();
        }

        if (res != null)
        {
            sheepsTargets[res.X, res.Y] = 1;
            return res;
        }

        // Full-map scan from a random start with wrap-around; it ignores reservations and takes
        // the first cell without a building.
        if (GameManager.GetPlayerData() != null)
        {
            Building[,] map = GameManager.GetPlayerData().GetFullMapCache();
            int startX = (int)(UnityEngine.Random.value * WorldStats.MAP_WIDTH);
            int startY = (int)(UnityEngine.Random.value * WorldStats.MAP_HEIGHT);
            for (int x = 0; x < WorldStats.MAP_WIDTH; ++x)
            {
                for (int y = 0; y < WorldStats.MAP_HEIGHT; ++y)
                {
                    if (map[(x + startX) % WorldStats.MAP_WIDTH, (y + startY) % WorldStats.MAP_HEIGHT] == null)
                    {
                        sheepsTargets[(x + startX) % WorldStats.MAP_WIDTH, (y + startY) % WorldStats.MAP_HEIGHT] = 1;
                        return new Point((x + startX) % WorldStats.MAP_WIDTH, (y + startY) % WorldStats.MAP_HEIGHT);
                    }
                }
            }
        }

        return null;
    }

    void FixedUpdate()
    {
        if (troop != null)
        {
            if (targetBuilding != null)
            {
                if (idle)
                {
                    return;
                }
                // A zero next step means the previous step is finished. When
                // PrepareNextStepToTarget gives no aligned step and the move list is empty, the
                // sheep has arrived and starts idling.
                if (nextStepToTarget == Vector3.zero)
                {
                    bool aligned = PrepareNextStepToTarget(GameManager.GetPlayerData());

                    if (aligned)
                    {
                        WalkTroopTowardsTarget(troop);
                    }
                    else if (null != movesToTarget && movesToTarget.Count == 0 && !idle)
                    {
                        this.StartSecureCoroutine(Idle());
                    }
                }
                else
                {
                    WalkTroopTowardsTarget(troop);
                }
            }
            else
            {
                if (idle)
                {
                    return;
                }
                // On each fixed step in which no target is held and the sheep is not idling, a new
                // cell is picked, reserved and pathed to.
                destinationGrass = FindRandomPieceOfGrass();

                if (destinationGrass != null)
                {
                    DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache(), false);
                }
                else if (null != movesToTarget && movesToTarget.Count == 0)
                {
                    this.StartSecureCoroutine(Idle());
                }
            }
        }
    }

    IEnumerator Idle()
    {
        idle = true;
        // Placeholders skip animation changes; other sheep freeze on frame 0, or play the idle
        // animation if the troop has one.
        if (!isPlaceholder)
            packedSprite.SetFrame(packedSprite.CurAnimIndex, 0);
        if (!isPlaceholder)
        {
            if (!troop.HasIdleAnimation())
            {
                packedSprite.PauseAnim();
            }
            else
            {
                PlayIdleAnimation(packedSprite.CurAnimIndex);
            }
        }
        // Waits 4 to 8 seconds, since Random.value lies between 0 and 1.
        yield return new WaitForSeconds((UnityEngine.Random.value * 4.0f) + 4.0f);

        destinationGrass = FindRandomPieceOfGrass();
        idle = false;
        if (destinationGrass != null)
        {
            DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache(), false);
        }
    }

    void OnDestroy()
    {
        // Frees the reserved cell so other sheep can choose it.
        if (destinationGrass != null)
        {
            sheepsTargets[destinationGrass.X, destinationGrass.Y] = 0;
            destinationGrass = null;
        }
        troop = null;
        packedSprite = null;
        movesToTarget = null;
    }
}
