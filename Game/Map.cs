/*
 * Builds a map backdrop under this object and animates drifting wave sprites over it. Start seeds
 * Unity's random generator from the defender's or the player's id, so the same id rebuilds the
 * same layout. It then builds either one downloadable terrain sprite, or water strips, a 9x9
 * diamond of tiles and scattered extras, and restores the previous seed afterwards.
 * OnPrefabDownloaded later swaps the downloaded terrain in and refits the parent's box collider.
 * Update spawns waves up to a cap and recycles each one when its lifetime passes 1, with every
 * sprite created through the SpriteManager on this object.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class Map : MonoBehaviour
{
    /// <summary>
    /// One live wave: its sprite, the travel direction that InitWave chose for it, and a lifeTime
    /// that climbs from 0 to just past 1 before the wave is recycled.
    /// </summary>
    private class WaveEntity
    {
        public SpriteRoot wave;
        public Vector3 direction;
        public float lifeTime;
        public Transform transform;
    }

    /// <summary>
    /// SetRandomFrame casts each member to int and uses it as the animation index on the tile's
    /// PackedSprite, so this order must match the tile prefab's animations.
    /// </summary>
    public enum TileType {
        Middle,
        SideBottom,
        SideTop,
        TopCorner,
        BottomCorner,
        SideCorner
    }

    public GameObject TilePrefab;
    public GameObject WaterPrefab;
    public GameObject ExtrasPrefab;
    public GameObject WavesPrefab;
    
    public float tileWidth;
    public float tileHeight;

	private GameObject m_simpleTerrain;
	
    /// <summary>
    /// Waves are reused rather than destroyed, so the waves list never holds more entries than
    /// this.
    /// </summary>
    private int maxNumberOfWaves = 40;
    
    private bool attackMode;
    
    private List<WaveEntity> waves = new List<WaveEntity>();
    private SpriteManager manager;
    /// <summary>
    /// Counts SideBottom tiles that were given frame 3; SetRandomFrame reads it to limit how many
    /// of them appear.
    /// </summary>
    private int numberOfSpecialTiles;

    private float timerForWaves;
    private int numbersOfWaves;
    
    public Color waveColor;
    public float timeBetweenWaves;
    public float angleOfWaves;
    public float lifeOfWavesFactor;
    public float waveSpeed;
    public int animationIndex;
    public float angleOffset;

    public void Start()
    {
        manager = GetComponent<SpriteManager>();
        
        // The transform is reset to identity while children are placed, so their local positions
        // are unscaled; the final scale and offset are applied once building is done.
        transform.localScale = new Vector3(1, 1, 1);
        transform.localPosition = Vector3.zero;

        attackMode = Application.loadedLevelName == "Fight";
        // Saved so it can be restored once the layout is built, which keeps later random calls
        // such as the wave spawns from following the id seed.
        int originalSeed = UnityEngine.Random.seed;
        if (attackMode)
		{
            // Math.Abs throws an OverflowException for int.MinValue.
            UnityEngine.Random.seed = Math.Abs(GameManager.GetBattleContext().Defender.id);
		}
        else
		{
            UnityEngine.Random.seed = Math.Abs(GameManager.GetPlayerData().id);
		}
	
		if (Device.ShouldUseSimpleTerrain())
        {
			PrepareTerrain();
			
			// Simple terrain is larger than the tiled one, so the
			// camera collider is fitted to it so that the player
			// can drag around the whole terrain.
			FixCameraColliderSize();
		}
		else
		{
			PrepareWater();
			PrepareTiles();
            PrepareExtras();
		}
        
        transform.localScale = new Vector3(1.05f, 1.05f, 1);
        transform.localPosition = new Vector3(-15, 40, 0.1f);
        
        UnityEngine.Random.seed = originalSeed;

        // In the fight scene the map returns before sorting the draw order.
        if (attackMode) {
            return;
		}
        
        manager.SortDrawingOrder();
    }
    
	/// <summary>
	/// Uses the undead terrain and its offset only in attack mode when the defender's map type is
	/// Undead. A placeholder is shown at first, and the real prefab arrives later through
	/// OnPrefabDownloaded. Because the map is still at identity, the world position set here
	/// carries over unchanged as the local position after reparenting.
	/// </summary>
	private void PrepareTerrain()
	{
		string terrainPath = "NormalTerrain";
		Vector3 terrainPosition = new Vector3(-44, -60, 0);
		if (attackMode && GameManager.GetBattleContext() != null && GameManager.GetBattleContext().Defender != null && GameManager.GetBattleContext().Defender.mapType == MapType.Undead)
		{
			terrainPath = "UndeadTerrain";
			terrainPosition = new Vector3(-64, -46, 0);
		}
		
		m_simpleTerrain = Instantiate(GameManager.Instance.resourceManager.GetSpritePlaceholder()) as GameObject;
		GameManager.Instance.resourceManager.RegisterSpriteToUpdate(m_simpleTerrain, terrainPath, OnPrefabDownloaded);
		m_simpleTerrain.transform.position = terrainPosition;

		if (m_simpleTerrain != null)
		{
			Vector3 localPosition = m_simpleTerrain.transform.localPosition;
			m_simpleTerrain.transform.parent = transform;
			m_simpleTerrain.transform.localPosition = localPosition;
		}
	}
	
	/// <summary>
	/// Changes only the collider's height, setting it to the terrain's height times the terrain's
	/// local y scale; width and depth are kept. It returns without change if the terrain, its
	/// Terrain component or the parent's collider is missing.
	/// </summary>
	private void FixCameraColliderSize()
	{
		if (m_simpleTerrain == null) {
			return;
		}
		Terrain terrain = m_simpleTerrain.GetComponent<Terrain>();
		if (terrain == null) {
			return;
		}
		BoxCollider boxCollider = transform.parent.GetComponent<BoxCollider>();
		if (boxCollider == null) {
			return;
		}
		
		Vector3 size = boxCollider.size;
		size.y = terrain.Size.y * m_simpleTerrain.transform.localScale.y;
		boxCollider.size = size;
	}
    
    public void PrepareWater()
    {
        int i;
        // Strips are spaced 400 units apart. In normal mode the 12 strips run from x -2048 up to
        // 2352 (i=3 gives 1200-2048=-848); attack mode places 21 strips starting from -5500. Odd
        // strips are turned 180 degrees about Y so neighbours mirror each other.
        for (i = 0; i < (attackMode ? 21 : 12); i++)
        {
            SpriteRoot water = manager.CreateSprite(WaterPrefab);
            if (i % 2 > 0)
            {
                water.transform.eulerAngles = new Vector3(0f, -180f, 0f);
            }
            water.transform.parent = transform;
            water.transform.localPosition = new Vector3(i*400-(attackMode ? 5500 : 2048), 0, 2);
        }
    }
    
    public void PrepareTiles()
    {
        int i;
        int j;

        for (i = 0; i < 9; i++)
        {
            for (j = 0; j < 9; j++)
            {
                SpriteRoot tile = manager.CreateSprite(TilePrefab);
                tile.transform.parent = transform;

                // Cartesian iteration
                tile.transform.localPosition = new Vector3(j*tileWidth*0.5f + i*tileWidth*0.5f-4*tileWidth,
                                                           j*tileHeight*0.5f - i*tileHeight*0.5f, i*-0.1f+j*0.1f);

                DetermineFrame(tile.GetComponent<PackedSprite>(), i, j);
                
            }
        }
    }

    /// <summary>
    /// Row i=0, row i=8, column j=0 and column j=8 are edges, and the corner cases are picked
    /// first. Some edges reuse a frame set by turning the sprite 180 degrees about Y; for example,
    /// (8,8) is a mirrored SideCorner.
    /// </summary>
    private void DetermineFrame(PackedSprite sprite, int i, int j)
    {
        TileType tileType = TileType.Middle;

        if (i == 0) {

            if (j == 0) {

                tileType = TileType.SideCorner;

            } else if (j == 8) {

                tileType = TileType.TopCorner;

            } else {

                tileType = TileType.SideTop;

            }
        } else if (i == 8) {

            if (j == 0) {

                tileType = TileType.BottomCorner;

            } else if (j == 8) {

                tileType = TileType.SideCorner;
                sprite.transform.localEulerAngles = new Vector3(0f, 180f, 0f);

            } else {

                tileType = TileType.SideBottom;
                sprite.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            }
        } else if (j == 0) {

            tileType = TileType.SideBottom;

        } else if (j == 8) {

            tileType = TileType.SideTop;
            sprite.transform.localEulerAngles = new Vector3(0f, 180f, 0f);

        } else {

            tileType = TileType.Middle;
        }

        SetRandomFrame(sprite, tileType);
    }

	private void SetRandomFrame(PackedSprite sprite, TileType tileType)
	{
		int type = (int) tileType;

		// Once two SideBottom tiles have received frame 3, the last frame is left out of the draw.
		// The clamp keeps the index in range when Random.value returns exactly 1.
		int animationLength = sprite.animations[type].GetFrameCount();

		// do not allow several special tiles because they cover too
		// much of background
		if (tileType == TileType.SideBottom && numberOfSpecialTiles > 1)
		{
			// do not add special tile when there are two
			animationLength -= 1;
		}
	    // choose sprite at random
		int frame = Mathf.Clamp((int)(UnityEngine.Random.value * animationLength), 0, animationLength - 1);
		sprite.SetFrame(type, frame);
		
		if (tileType == TileType.SideBottom && frame == 3)
		{
			numberOfSpecialTiles++;
		}
	}

    /// <summary>
    /// Extra kind j, which is also the frame it shows, gets 4 copies for kind 0 and 8 for each of
    /// kinds 1 to 3, 28 in all. Each x and y in [0,1] gets a small upward nudge and is pulled
    /// inward by the other, so x=y=1 gives 1.5w and 1.5h. i%4 then picks the quadrant: 0 flips x, 1
    /// flips y, 2 flips both and 3 keeps both. Kinds 0 and 1 are rotated at random, and kinds 2 and
    /// 3 stay upright.
    /// </summary>
    private void PrepareExtras()
    {
        for (int j = 0; j < 4; j++)
        {
	        int extrasCount = ((j <= 0) ? 4 : 8);
            for (int i = 0; i < extrasCount; i++)
            {
                Vector3 position = Vector3.zero;
                float x = UnityEngine.Random.value;
                float y = UnityEngine.Random.value;

                x = Mathf.Clamp(x + UnityEngine.Random.value * 0.2f, 0f, 1f);
                y = Mathf.Clamp(y + UnityEngine.Random.value * 0.2f, 0f, 1f);
                
                position.x = x * 3 * tileWidth - x * y * 3 * tileWidth * 0.5F;
                position.y = y * 3 * tileHeight - y * x * 3 * tileHeight * 0.5F;
                position.z = -0.1f;

                if (i % 4 == 0)
                {
                    position.x *= -1;
                }
                if (i % 4 == 1)
                {
                    position.y *= -1;
                }
                if (i % 4 == 2)
                {
                    position.x *= -1;
                    position.y *= -1;
                }
                
                SpriteRoot hill = manager.CreateSprite(ExtrasPrefab);
                hill.transform.parent = transform;
                hill.transform.localPosition = position;
                hill.transform.localEulerAngles = new Vector3(0f, 0f, 
                    (j >= 2) ? 0f : UnityEngine.Random.value * 360f);
                hill.GetComponent<PackedSprite>().SetFrame(0, j);
            }
        }
    }
    
    
    void Update()
    {
		if (!Device.IsFeatureEnabled(Device.GameFeature.Waves))
        {
            return;
        }

        // The timer is reset to zero on each spawn rather than reduced by the interval, so any
        // time beyond the interval is dropped.
        timerForWaves += Time.deltaTime;

        if (timerForWaves >= timeBetweenWaves && numbersOfWaves < maxNumberOfWaves)
        {
            numbersOfWaves++;
            timerForWaves = 0;
            WaveEntity newWave = new WaveEntity();
            newWave.wave = manager.CreateSprite(WavesPrefab);
            newWave.wave.transform.parent = transform;
            newWave.direction = InitWave(newWave.wave);
            manager.SortDrawingOrder();
            newWave.lifeTime = 0;
            waves.Add(newWave);
        }

        foreach (var wave in waves)
        {
            UpdateWave(wave);
        }
    }
    
    /// <summary>
    /// Because y=1-x, the start point lies on the line from (4.75w,0) to (0,4.75h), which is then
    /// mirrored at random into any quadrant. Each direction component falls in [1-angleOfWaves, 1].
    /// Near the ends, y is pushed by 2 to bend the wave's path. angleOffset is added before the y
    /// mirror so that it flips with it. The sprite's +x axis is turned to face the direction, which
    /// is returned for UpdateWave to move along.
    /// </summary>
    private Vector3 InitWave(SpriteRoot wave)
    {
        float x = UnityEngine.Random.value;
        float y = 1 - x;

        Vector3 position = Vector3.zero;
        position.x = x * 4.75f * tileWidth;
        position.y = y * 4.75f * tileHeight;
        position.z = 0f;
        
        Vector3 direction = Vector3.zero;
        direction = new Vector3(1 - angleOfWaves + UnityEngine.Random.value * angleOfWaves,
                                1 - angleOfWaves + UnityEngine.Random.value * angleOfWaves, 0f);

        if (y < 0.05f) {

            direction.y -= 2f;
        } else if (y > 0.95f) {

            direction.y += 2f;
        }
        
        if (UnityEngine.Random.value > 0.5f)
        {
            position.x = -position.x;
            direction.x = -direction.x;
        }

        direction.y = direction.y + angleOffset;
        if (UnityEngine.Random.value > 0.5f)
        {
            position.y = -position.y;
            direction.y = -direction.y;
        }

        wave.transform.localPosition = position;
        wave.transform.localRotation = Quaternion.FromToRotation(new Vector3(1f, 0f, 0f), direction);
        
        PackedSprite waveSprite = wave.GetComponent<PackedSprite>();
        waveSprite.PlayAnim(animationIndex);

        return direction;
    }
    
    /// <summary>
    /// lifeTime grows at a rate that is random each frame. Alpha rises from 0 to 1 over the first
    /// half and falls back to 0 over the second, so lifeTime 0.75 gives alpha 0.5. Scale equals
    /// lifeTime, so the wave grows as it fades. Past 1, the same sprite is placed again by InitWave
    /// and starts over.
    /// </summary>
    private void UpdateWave(WaveEntity node)
    {
        if (node.lifeTime <= 1)
        {
            node.lifeTime += Time.deltaTime * UnityEngine.Random.value * lifeOfWavesFactor;
            Color tint = waveColor;

            if (node.lifeTime < 0.5f)
            {
                tint = new Color(waveColor.r, waveColor.g, waveColor.b, node.lifeTime * 2);
            }
            else
            {
                tint = new Color(waveColor.r, waveColor.g, waveColor.b, 1f - (node.lifeTime - 0.5f) * 2);
            }

            node.wave.GetComponent<PackedSprite>().Color = tint;
            node.wave.transform.localPosition += node.direction.normalized * (Time.deltaTime * waveSpeed);
            node.wave.transform.localScale = new Vector3(node.lifeTime, node.lifeTime, 1);
        }
        else
        {
            node.direction = InitWave(node.wave);
            node.lifeTime = 0;
            node.transform = node.wave.transform;
        }
    }
	
	/// <summary>
	/// The new terrain takes the current terrain's parent and local position with unit scale. The
	/// collider is refitted afterwards because the new object may carry the Terrain component that
	/// FixCameraColliderSize looks for.
	/// </summary>
	public void OnPrefabDownloaded(GameObject oldObj, GameObject newObj)
	{
		GameObject newTerrainObj = Instantiate(newObj) as GameObject;
		newTerrainObj.transform.parent = m_simpleTerrain.transform.parent;
		newTerrainObj.transform.localPosition = m_simpleTerrain.transform.localPosition;
		newTerrainObj.transform.localScale = Vector3.one;
		
		// finally update the pointer
		m_simpleTerrain = newTerrainObj;
		
		Destroy(oldObj);
		
		// Fix camera collider bound
		FixCameraColliderSize();
	}
}
