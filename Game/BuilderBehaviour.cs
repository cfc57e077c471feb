/*
 * Moves a builder unit on the 42×42 map with a set of state flags: wandering between random empty
 * tiles, walking to a job, then hammering either around a building or at a fixed spot on its
 * scaffold. Callers assign work with SetBuildingToWorkAt and release it with SetFree. FixedUpdate
 * walks the current path and, when it runs out, turns the flags into the next action. The
 * Hammering and Idle coroutines pick a new path and set the flags that send FixedUpdate round the
 * loop again, while ResumeAfterDeactivation repairs flags left behind when coroutines stopped.
 */
using System;
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

/**
Our builder is a bit limited in functionality for the moment. He can only do the following
when he is idle:
- Walk to a random spot on the grass
- Idle for a random amount of time

When he is working:
- walk to a spot around the building he is working on
- Wait for a moment
- Plays a hammering animation at that spot for a little while
- Repeat, until the building is ready
- Go back to idleing (because as said, for now, no other skills)
*/
public class BuilderBehaviour : TroopBehaviour {
    /// <summary>
    /// True while the Idle coroutine waits; FixedUpdate does no walking while this or hammering is
    /// set.
    /// </summary>
    private bool idle = false;
    private bool hammering = false;
    /// <summary>
    /// Also used as the hammering frame for scaffold work, giving animation index 8 + direction.
    /// </summary>
    private int direction = 4; // 4 = top right, 5 = bottom right
    private MapManager mapManager;
    private Point destinationGrass;
    private bool isGoingToWork = false;
    private bool isWorkingInside = false;
    private bool isWorkingOutside = false;
    /// <summary>
    /// Set on the first arrival at a job so that originalPosition is captured once per job.
    /// </summary>
    private bool isAtWork = false;
    private Vector3 originalPosition = new Vector3(0, 0, 0);
    private BuildingBehaviour building;
	
    public void Init(MapManager mapManager, Troop troop, bool isPlaceholder) {
        Init();
		
        this.mapManager = mapManager;
        this.troop = troop;
		this.isPlaceholder = isPlaceholder;
        destinationGrass = null;
        Point point = FindRandomPieceOfGrass();
        // With no empty tile on the map the builder is hidden and gets no path.
        if (point != null) {
            troop.SetScreenPosition(WorldStats.MapToScreen(point.X, point.Y, 1));
            transform.localPosition = troop.GetScreenPosition();
		
            destinationGrass = FindRandomPieceOfGrass();
            DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache());
            m_positionSmoother.SetData(cachedTransform.localPosition, cachedTransform.localPosition);
        } else {
            packedSprite.Hide(true);
        }
    }

    public bool IsFree() {
        // A wandering builder counts as free; any job flag makes it busy.
        return !isGoingToWork && !isWorkingInside && !isWorkingOutside;
    }

    public void SetBuildingToWorkAt(BuildingBehaviour targetedBuilding) {
        Player player = GameManager.GetPlayerData();
        SOLNOZO.Pathfinder.PathfindGrid grid = player.GetPathfindGrid(targetedBuilding.GetBuildingData(), false, true);
        // A building showing its scaffold is walked to directly; otherwise the builder heads for a
        // random empty tile in the ring around it.
        if (targetedBuilding.isShowingScaffold) {
            destinationGrass = null;
            DeterminePathToTarget(grid, 0, player.GetFullMapCache());
        } else {
            // Must be set before the search, which reads targetBuilding and returns null without
            // it; if no tile is found, no new path is computed.
            targetBuilding = targetedBuilding.GetBuildingData();
            destinationGrass = FindRandomPieceOfGrassAroundBuilding();
			
            if (destinationGrass != null) {
                DeterminePathToTarget(player.GetPathfindGrid(destinationGrass), 0, player.GetFullMapCache());
            }
            targetBuilding = targetedBuilding.GetBuildingData();
        }
        building = targetedBuilding;
        isGoingToWork = true;
        idle = false;
    }

    public Building GetTarget() {
        return targetBuilding;
    }

    public void SetFree() {
        StopWorking();
        building = null;
        targetBuilding = null;
        destinationGrass = FindRandomPieceOfGrass();
        DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache());
    }

    public void ResumeAfterDeactivation() {
        // Deactivation stops Unity coroutines and leaves hammering set; clearing it and setting
        // isGoingToWork makes FixedUpdate start work again on the next path end.
        if (isAtWork && hammering) {
            hammering = false;
            isGoingToWork = true;
        } else if (!isAtWork && isGoingToWork) {
            // Copied first because SetFree clears the field; freeing and reassigning plans the
            // path to the job again.
            BuildingBehaviour building = this.building;
            SetFree();
            SetBuildingToWorkAt(building);
        }
    }

    private Point FindRandomPieceOfGrass() {
        if (GameManager.GetPlayerData() != null) {
            Building[,] fullMap = GameManager.GetPlayerData().GetFullMapCache();
            // The scan starts at a random cell and wraps modulo 42: with drifts 40 and 5 it checks
            // (40,5) … (40,41), (40,0) … (40,4), then column 41, then column 0. It returns null
            // only when all 1764 cells are occupied.
            int driftX = (int)(UnityEngine.Random.value*WorldStats.MAP_WIDTH);
            int driftY = (int)(UnityEngine.Random.value*WorldStats.MAP_HEIGHT);

            for(int x = 0; x < WorldStats.MAP_WIDTH; x++) {
                for (int y = 0; y < WorldStats.MAP_HEIGHT; y++) {
                    if (fullMap[(x + driftX) % WorldStats.MAP_WIDTH, (y + driftY) % WorldStats.MAP_HEIGHT] == null) {
                        return new Point((x + driftX)%WorldStats.MAP_WIDTH, (y + driftY)%WorldStats.MAP_HEIGHT);
                    }
                }
            }
        }
        return null;
    }
	
    private Point FindRandomPieceOfGrassAroundBuilding() {
        if (targetBuilding == null || GameManager.GetPlayerData() == null) {
            return null;
        }
		
        Building[,] fullMap = GameManager.GetPlayerData().GetFullMapCache();
        // The searched rectangle is the building plus one tile on every side: a 3×2 building at
        // (10,10) gives x 9–13 and y 9–12. Cells are visited in a randomly offset wrapped order,
        // and cells off the map are skipped.
        Point start = new Point(targetBuilding.GetMapPosition().X - 1, targetBuilding.GetMapPosition().Y - 1);
        int driftX = (int)(UnityEngine.Random.value*(targetBuilding.GetWidth() + 2));
        int driftY = (int)(UnityEngine.Random.value*(targetBuilding.GetHeight() + 2));
		
        //Try the sides
        for(int x = start.X; x < start.X + targetBuilding.GetWidth()+2; x++) {
            for(int y = start.Y; y < start.Y + targetBuilding.GetHeight()+2; y++) {
                Point point = new Point(x, y);
                point.X = (point.X-start.X+driftX)%(targetBuilding.GetWidth()+2)+start.X;
                point.Y = (point.Y-start.Y+driftY)%(targetBuilding.GetHeight()+2)+start.Y;
                if(!IsPointOnMap(point))
                    continue;
                if (fullMap[point.X, point.Y] == null) {
                    return point;
                }
            }
        }
		
        //Try the corner tiles
        Point corner = new Point(start.X+targetBuilding.GetWidth()+1, start.Y+targetBuilding.GetHeight()+1);
        if (IsPointOnMap(corner))
            return corner;
        corner = new Point(start.X+targetBuilding.GetWidth()+1, start.Y);
        if (IsPointOnMap(corner))
            return corner;
        corner = new Point(start.X, start.Y+targetBuilding.GetHeight()+1);
        if (IsPointOnMap(corner))
            return corner;
        corner = new Point(start.X, start.Y);
        if (IsPointOnMap(corner))
            return corner;
        return null;
    }
	
    private void FindRandomPlaceAtBuilding() {
        // Random.value can equal 1, which gives 2 and falls into the right-hand branch. The left
        // side faces direction 5 and the right side direction 4, and heights other than 2, 3 and 4
        // get no pixel offset.
        int side = (int)(UnityEngine.Random.value*2);
        Vector3 offset;
        if (side == 0) {
            //Screenposition is the top of the building, so we get the pixel to left of it
            offset = targetBuilding.GetScreenPosition();
            if (targetBuilding.GetHeight() == 2) {
                offset += new Vector3(-40, 20, -.4f);
            } else if (targetBuilding.GetHeight() == 3) {
                offset += new Vector3(-22, 15, -.4f);
            } else if (targetBuilding.GetHeight() == 4) {
                offset += new Vector3(-22, 0, -.4f);
            }
            direction = 5;
        } else {
            //Screenposition is the top of the building, so we get the pixel to right of it
            offset = targetBuilding.GetScreenPosition();
            if (targetBuilding.GetHeight() == 2) {
                offset += new Vector3(40, 10, -.4f);
            } else if (targetBuilding.GetHeight() == 3) {
                offset += new Vector3(60, -5, -.4f);
            } else if (targetBuilding.GetHeight() == 4) {
                offset += new Vector3(60, -20, -.4f);
            }
            direction = 4;
        }
        m_positionSmoother.SetData(offset, offset);
    }

    private bool IsPointOnMap(Point pos) {
        if(pos.X < 0 || pos.X >= WorldStats.MAP_WIDTH || pos.Y < 0 || pos.Y >= WorldStats.MAP_HEIGHT)
            return false;
        return true;
    }

    void FixedUpdate() {
        if (troop != null && targetBuilding != null) {
            if (idle || hammering) {
                return;
            }

            // A zero vector marks that no step is in progress, so the next one is taken from the
            // path.
            if (nextStepToTarget == Vector3.zero) {
                if (PrepareNextStepToTarget(GameManager.GetPlayerData())) {
                    // When walking to outside work, the step is pushed toward the building's
                    // screen position along its direction, scaled 24 horizontally and 16.5
                    // vertically; a building straight to the right at the same depth adds 24 to x.
                    if (isGoingToWork && !targetBuilding.IsUsingScaffold()) {
                        Vector3 diff = targetBuilding.GetScreenPosition()-nextStepToTarget;
                        diff.Normalize();
                        diff.x *= 24;
                        diff.y *= 16.5f;
                        nextStepToTarget += diff;
                    }
                    WalkTroopTowardsTarget(troop);
                } else {
                    if (isGoingToWork ) {
                        StartWorking();
                        isGoingToWork = false;
                    } else if (isWorkingInside) {
                        FindRandomPlaceAtBuilding();
                        this.StartSecureCoroutine(Hammering(), null);
                    } else if (isWorkingOutside) {
                        this.StartSecureCoroutine(Hammering(), null);
                    } else if (movesToTarget != null && movesToTarget.Count == 0 && !idle) {
                        this.StartSecureCoroutine(Idle(), null);
                    }
                }
            } else {
                WalkTroopTowardsTarget(troop);
            }
        }
    }

    private void StartWorking() {
        if (targetBuilding != null && targetBuilding.IsUsingScaffold()) {
            isWorkingInside = true;
        } else {
            isWorkingOutside = true;
        }
        if (!isAtWork) {
            isAtWork = true;
            originalPosition = troop.GetScreenPosition();
            transform.GetChild(0).transform.localPosition = new Vector3(0,0,0);
        }
    }

    private void StopWorking() {
        // After scaffold work the builder is put back at the position saved on arrival.
        if (targetBuilding != null && targetBuilding.IsUsingScaffold()) {
            if (isAtWork) {
                troop.SetScreenPosition(originalPosition);
            }
            isWorkingInside = false;
            transform.GetChild(0).transform.localPosition = Vector3.zero;
        } else {
            isWorkingOutside = false;
        }
        // Clearing every work flag makes IsFree true again and stops a running Hammering from
        // picking another spot.
        isAtWork = false;
        hammering = false;
        isGoingToWork = false;
    }

    private IEnumerator Idle() {
        idle = true;
		if(!isPlaceholder)
        	packedSprite.SetFrame(packedSprite.CurAnimIndex, 0);
		if(!isPlaceholder)
	        if (!troop.HasIdleAnimation()) {
	            packedSprite.PauseAnim();
	        } else {
	            PlayIdleAnimation(packedSprite.CurAnimIndex);
	        }
        // Rests up to 15 seconds; if SetBuildingToWorkAt clears idle in the meantime, no wander
        // path is chosen.
        yield return new WaitForSeconds(UnityEngine.Random.value * 15);
        if (idle) {
            destinationGrass = FindRandomPieceOfGrass();
            if (destinationGrass != null) {
                idle = false;
                DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache());
            }
        }
    }
	
    private IEnumerator Hammering() {
        hammering = true;
        // At a shown scaffold the builder is hidden for half a second; otherwise it hammers
        // visibly for 1 to 3 seconds.
        if (building.isShowingScaffold) {
			if(!isPlaceholder)
            	packedSprite.Hide(true);
            yield return new WaitForSeconds(.5f);
        } else {
			if(!isPlaceholder)
            	packedSprite.Hide(false);
            PlayHammeringAnimation();
            yield return new WaitForSeconds(UnityEngine.Random.value * 2 + 1);
        }
		
        // False if StopWorking ran during the wait, so a cancelled job picks no new spot.
        if (hammering) {
            if (!targetBuilding.IsUsingScaffold()) {
                destinationGrass = FindRandomPieceOfGrassAroundBuilding();
                if (destinationGrass != null) {
                    DeterminePathToTarget(GameManager.GetPlayerData().GetPathfindGrid(destinationGrass), 0, GameManager.GetPlayerData().GetFullMapCache());
                    targetBuilding = building.GetBuildingData();
                }
            }
            hammering = false;
            // isGoingToWork makes FixedUpdate call StartWorking again on arrival, which repeats
            // the cycle until the builder is freed.
            isGoingToWork = true;
        }
    }
	
    private void PlayHammeringAnimation() {
        int frame;
        if (isWorkingOutside) {
            // Atan2 gives the angle from builder to building in −π..π; adding π and scaling by
            // 8/2π rounds it to an octant from 0 to 8. A building straight to the right gives 4
            // and frame (8−4+2)%8 = 6, one with larger y gives 6 and frame 4, and a result of 8
            // wraps to frame 2, the same as 0.
            int direction = Mathf.RoundToInt((Mathf.PI+Mathf.Atan2(targetBuilding.GetScreenPosition().y-troop.GetScreenPosition().y, targetBuilding.GetScreenPosition().x-troop.GetScreenPosition().x))*8/(2*Mathf.PI));
            frame = (8-direction+2)%8;
        } else {
            frame = direction;
        }

        // The hammer animation is restarted only when a different direction is needed.
        if(!isPlaceholder) if (packedSprite.CurAnimIndex != 8+frame) {
            packedSprite.PlayAnim(8+frame);
            packedSprite.GetCurAnim().loopCycles = -1;
        }
    }

    void OnDestroy() {
        mapManager = null;
        troop = null;
        packedSprite = null;
        movesToTarget = null;
    }
}
