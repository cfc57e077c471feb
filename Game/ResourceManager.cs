using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

/// <summary>
/// Base object for ResourceManager
/// 
/// <remarks>
/// Original Resource manager
/// </remarks>
/// </summary>
public class ResourceManager : MonoBehaviour
{
	public const string BUNDLE_ROOT_URL = "http://bundles.example/~builder/";
	/// <summary>
	/// Chooses which Check...ToUpdate routine UpdateAssetFromExistingBundle runs once a prefab for
	/// an asset name has been loaded from its bundle.
	/// </summary>
	public enum AssetType
	{
		Troop
		,Building
		,Sprite
		,Item
	}

	/// <summary>
	/// Cache of loaded prefabs keyed by asset name, shared by troop, building, sprite and item
	/// lookups; once a name is present, the Get...Prefab methods return it without touching any
	/// bundle.
	/// </summary>
	protected Dictionary<string, GameObject> SpritesPrefab = new Dictionary<string, GameObject>();
	/// <summary>
	/// Placeholder prefabs loaded from Resources in Start and handed out while the real asset is
	/// still downloading; they stay null until Start has run.
	/// </summary>
	protected GameObject TroopShadowPrefab = null;
	protected GameObject BuildingShadowPrefab = null;
	protected GameObject SpriteShadowPrefab = null;
	protected GameObject ItemShadowPrefab = null;

	/// <summary>
	/// Scene objects waiting for an asset, keyed by asset name; the Register...ToUpdate methods add
	/// to it and the matching Check...ToUpdate method swaps their visuals and then clears the list
	/// for that name.
	/// </summary>
	protected Dictionary<string, List<GameObject>> ObjectToUpdate = new Dictionary<string, List<GameObject>>();

	/// <summary>
	/// Number of WWW requests in flight; DownloadAssetPrefab waits frame by frame while it equals
	/// downloadingLimit, so at most 5 bundles download at once.
	/// </summary>
	private int downloadingCount = 0;
	private int objectsInPool = 0;
	private int downloadingLimit = 5;
	/// <summary>
	/// Started bundles minus failed ones, against successfully loaded ones; IsReady and
	/// GetProgressOfOverallDownloading compare these two counts.
	/// </summary>
	private int numberOfAssetBundlesDownloading = 0;
	private int numberOfAssetBundlesDownloaded = 0;
	/// <summary>
	/// True while a bundle is in flight and false once it is loaded; the mere presence of a key
	/// makes later requests for the same bundle wait rather than download it a second time.
	/// </summary>
	protected Dictionary<string, bool> AssetBundleDownloading = new Dictionary<string, bool>();
	/// <summary>
	/// Per-object callbacks and Building data for buildings; each entry is invoked once in
	/// CheckBuildingsToUpdate and then removed.
	/// </summary>
	protected Dictionary<GameObject, OnAssetDownloaded> AssetsToUpdateDelegates = new Dictionary<GameObject, OnAssetDownloaded>();
	protected Dictionary<GameObject, Building> AssetsToUpdateBuilding = new Dictionary<GameObject, Building>();
	protected Dictionary<GameObject, OnSpriteDownloaded> SpritesToUpdateDelegates = new Dictionary<GameObject, OnSpriteDownloaded>();
	/// <summary>
	/// Loaded bundles keyed by the full string from ConcatBundleName, which is also the download
	/// URL.
	/// </summary>
	protected Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();
	/// <summary>
	/// Hold time per loaded bundle, reset by AssetBundleUpdateTime whenever a prefab is loaded from
	/// it; CleanUp uses its keys to find the bundles to unload.
	/// </summary>
	protected Dictionary<string, float> assetBundlesTimeToUnload = new Dictionary<string, float>();
	float TIME_TO_HOLD_ASSETS_IN_MEMORY = 15.0f;
	/// <summary>
	/// Requests currently being awaited, so their partial progress can be summed.
	/// </summary>
	List<WWW> actualWWWDownloading = new List<WWW>();

	/// <summary>
	/// Logs each pool key with the number of inactive objects waiting in it.
	/// </summary>
	public void DebugInfo()
	{
		foreach (KeyValuePair<string, List<GameObject>> pair in pooledObjects)
		{
			Debug.Log(pair.Key+" x"+pair.Value.Count);
		}
	}

	//##################################
	//		POOLING

	public Dictionary<string, List<GameObject>> pooledObjects = new Dictionary<string, List<GameObject>>();
	
	/// <summary>
	/// Same as the three-argument overload with a null parent, which puts the object at the scene
	/// root.
	/// </summary>
	public void AddToObjectPool(string index, GameObject newObject)
	{
		AddToObjectPool(index, newObject, null);
	}
	/// <summary>
	/// Returns an object to the pool under the given key: it is deactivated, cached in the runtime
	/// atlas and reparented. The list does not check for duplicates, so each call adds one entry
	/// and raises objectsInPool by one.
	/// </summary>
	public void AddToObjectPool(string index, GameObject newObject, Transform parent)
	{
		if (!pooledObjects.ContainsKey(index))
		{
			pooledObjects.Add(index, new List<GameObject>());
		}
		
		pooledObjects[index].Add(newObject);
		
		newObject.SetActive(false);
		RuntimeAtlas.Instance.CacheGameObjectInAtlas(newObject);
		
		if (newObject.transform.parent != parent)
		{
			newObject.transform.parent = parent;
		}
		// GetComponent<MonoBehaviour>() returns a single behaviour, so only coroutines started on
		// that component are stopped.
		newObject.GetComponent<MonoBehaviour>().StopAllCoroutines();
		
		objectsInPool++;
	}

	public void CreateObjectInPool(int number, GameObject prefab, bool forceAnyNumber)	
	{
		CreateObjectInPool(number, prefab, forceAnyNumber, null);
	}

	/// <summary>
	/// Prewarms the pool keyed by prefab.name, capped at 50 per key unless forceAnyNumber is set.
	/// Example: with 30 already pooled and number 40, the clamp gives 20; forced, all 40 are made.
	/// A negative number clamps to 0, and a forced negative one makes the loop run zero times.
	/// </summary>
	public void CreateObjectInPool(int number, GameObject prefab, bool forceAnyNumber, Transform parent)	
	{
		string index = prefab.name;

		number = (forceAnyNumber) ? number : Mathf.Clamp(number, 0, (!pooledObjects.ContainsKey(index)) ? 50 : (50 - pooledObjects[index].Count));

		for (int i = 0; i < number; i++)
		{
			GameObject newObject = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

			if (newObject.GetComponent<Poolable>())
			{
				newObject.GetComponent<Poolable>().SetPoolable(true);
			}

			// Instantiate appends "(Clone)" to the name, so the name is reset to the pool key,
			// keeping it usable as the key when the object is returned.
			newObject.name = index;
			AddToObjectPool(index, newObject, parent);
		}
	}

	public void CreateObjectInPoolWithPrefix(int number, GameObject prefab, string prefix, bool forceAnyNumber)	
	{
		CreateObjectInPoolWithPrefix(number, prefab, prefix, forceAnyNumber, null);
	}

	/// <summary>
	/// Like CreateObjectInPool, but the key is prefix plus prefab name, so one prefab can fill
	/// several separate pools, each with its own cap of 50.
	/// </summary>
	public void CreateObjectInPoolWithPrefix(int number, GameObject prefab, string prefix, bool forceAnyNumber, Transform parent)	
	{
		string index = prefix+prefab.name;

		number = (forceAnyNumber) ? number : Mathf.Clamp(number, 0, (!pooledObjects.ContainsKey(index)) ? 50 : (50 - pooledObjects[index].Count));
		
		for (int i = 0; i < number; i++)
		{
			GameObject newObject = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			
			if (newObject.GetComponent<Poolable>())
			{
				newObject.GetComponent<Poolable>().SetPoolable(true);
			}
			
			newObject.name = index;
			AddToObjectPool(index, newObject, parent);
		}
	}	

	/// <summary>
	/// Same as the four-argument overload with changeParent set to true.
	/// </summary>
	public GameObject GetObjectFromPool(string index, GameObject prefab, Transform parent)	
	{
		return GetObjectFromPool(index, prefab, parent, true);
	}

	/// <summary>
	/// Takes the object at the front of the list for this key and reactivates it. If the key is
	/// missing or the list is empty, a fresh instance is made instead; that instance is not counted
	/// in objectsInPool until it comes back through AddToObjectPool.
	/// </summary>
	public GameObject GetObjectFromPool(string index, GameObject prefab, Transform parent, bool changeParent)	
	{		
		if (pooledObjects.ContainsKey(index))
		{
			List<GameObject> arrayOfObjects = pooledObjects[index];			
			
			if (arrayOfObjects != null && arrayOfObjects.Count > 0)
			{
				GameObject go = arrayOfObjects[0];
				
				arrayOfObjects.RemoveAt(0);
				objectsInPool--;

				// Unity reports a destroyed object as null, so an entry destroyed while pooled has
				// already been removed from the list and is replaced by a new instance.
				if (go==null)
				{
					return InstanciateNewObjectInPool(index, prefab, parent);
				}

				// With changeParent false, the object keeps whatever parent it had while pooled.
				if (changeParent)
				{
					if (go.transform.parent != parent)
					{
						go.transform.parent = parent;
					}
				}
				
				go.SetActive(true);
				PackedSprite target = go.GetComponent<PackedSprite>();
				if (target)
				{
					target.Hide(false);
					
					// Resumes the current animation only when its index is still within the
					// animations array.
					if (target.animations.Length > target.CurAnimIndex)
					{
						target.PlayAnim(target.CurAnimIndex);
					}
				}
				// Each effect or projectile component found is restarted and given the same
				// component from the prefab, so a reused object is reset from the prefab's copy.
				if (go.GetComponent<ParticleGenerator>())
				{
					go.GetComponent<ParticleGenerator>().Restart(prefab.GetComponent<ParticleGenerator>());
				}
				if (go.GetComponent<ExplosionGenerator>())
				{
					go.GetComponent<ExplosionGenerator>().Restart(prefab.GetComponent<ExplosionGenerator>());
				}
				if (go.GetComponent<SmokeParticle>())
				{
					go.GetComponent<SmokeParticle>().Restart(prefab.GetComponent<SmokeParticle>());
				}
				if (go.GetComponent<ExplosionParticleBehaviour>())
				{
					go.GetComponent<ExplosionParticleBehaviour>().Restart(prefab.GetComponent<ExplosionParticleBehaviour>());
				}
				if (go.GetComponent<BulletBehaviour>())
				{
					go.GetComponent<BulletBehaviour>().Restart(prefab.GetComponent<BulletBehaviour>());
				}
				if (go.GetComponent<ThorImpact>())
				{
					go.GetComponent<ThorImpact>().Restart();
				}
				
				return go;
			}
		}
		// An empty key is only logged; the object is still made, and its name becomes that empty
		// key.
		if (string.IsNullOrEmpty(index))
		{
			Debug.LogError("ResourceManager index null: ");
		}
		return InstanciateNewObjectInPool(index, prefab, parent);
	}

	/// <summary>
	/// Creates an object marked as poolable but not stored in the pool, and always sets its parent,
	/// unlike GetObjectFromPool's changeParent option.
	/// </summary>
	private GameObject InstanciateNewObjectInPool(string index, GameObject prefab, Transform parent)	
	{
		GameObject instObj = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		
		instObj.name = index;
		if (instObj.GetComponent<Poolable>())
		{
			instObj.GetComponent<Poolable>().SetPoolable(true);
		}

		instObj.transform.parent = parent;
		return instObj;
	}

	//##################################
	//		END POOLING

	public void Start()
	{
        // Each placeholder is loaded only if no value is assigned yet, so values set before Start
        // are kept.
        if(TroopShadowPrefab == null)
		    TroopShadowPrefab = Resources.Load("Prefab/Placeholders/Unit") as GameObject;
        if (BuildingShadowPrefab == null)
		    BuildingShadowPrefab = Resources.Load("Prefab/Placeholders/Building") as GameObject;
        if (SpriteShadowPrefab == null)
		    SpriteShadowPrefab = Resources.Load("Prefab/Placeholders/Sprite") as GameObject;
        if (ItemShadowPrefab == null)
		    ItemShadowPrefab = Resources.Load("Prefab/Placeholders/Item") as GameObject;
	}

	//##################################
	//		RESOURCE MANAGER

	public bool IsReady()
	{
		// True when nothing is pending, including before any download has started, because both
		// counts are then 0. Failed downloads lower the started count, so they do not keep this
		// false.
		if (numberOfAssetBundlesDownloaded >= numberOfAssetBundlesDownloading)
			return true;
		return false;
	}

	public float GetProgressOfOverallDownloading()
	{
		float actualWWWProgress = 0;

		foreach (WWW www in actualWWWDownloading)
			actualWWWProgress += www.progress;

		// Equals loaded bundles plus the summed progress of active requests, divided by the
		// started count. Example: 4 started, 1 done, two active at 0.5 and 0.7 gives a sum of 1.2
		// and (1+1)/4 + 0.2/4 = 0.55.
		return ((float)numberOfAssetBundlesDownloaded + (int)actualWWWProgress) / numberOfAssetBundlesDownloading + (actualWWWProgress - (int)actualWWWProgress) / numberOfAssetBundlesDownloading;
	}

	// download core of the tutorial assets for buildings and troops before tutorial begin
	public void PreloadBundlesForTutorial()
	{
		// Each call downloads a whole bundle by id without naming an asset; the id is resolved to
		// a URL and a version through WorldStats.
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (0), ResourceManager.AssetType.Sprite, 0), null);	// base
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (1), ResourceManager.AssetType.Sprite, 1), null);	// LB
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (2), ResourceManager.AssetType.Sprite, 2), null);	// MB_Arrows_01
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (3), ResourceManager.AssetType.Sprite, 3), null);	// LB_Cannon_01

		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (5), ResourceManager.AssetType.Sprite, 5), null);	// LB_Mortar_01
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (7), ResourceManager.AssetType.Sprite, 7), null);	// HB_Explosive_01
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (18), ResourceManager.AssetType.Sprite, 18), null);	// HB_Arrows_03
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (23), ResourceManager.AssetType.Sprite, 23), null);	// MB_Cannon_02
		this.StartSecureCoroutine(DownloadAssetPrefab(string.Empty, ConcatBundleName (100), ResourceManager.AssetType.Sprite, 100), null);
	}

	public void PreloadItemsBundle()
	{
	}

	/// <summary>
	/// Makes sure a bundle is loaded, then applies the named asset to waiting objects. There are
	/// three paths: the bundle is already loaded, so the asset is applied at once; the same bundle
	/// is in flight, so this call waits for it to end; otherwise this call downloads it. A bundle
	/// id of -1 is logged and ignored.
	/// </summary>
	protected IEnumerator DownloadAssetPrefab(string name, string bundleName, ResourceManager.AssetType assetType, int bundleId)
	{
		if (bundleId == -1)
		{
			Debug.Log("****** BunldeId == -1 with " + name);
			yield break;
		}	
		
		if (assetBundles.ContainsKey(bundleName))
		{
			UpdateAssetFromExistingBundle(name, bundleName, assetType);
			yield break;
		}
		if (AssetBundleDownloading.ContainsKey(bundleName)) // if it is downloading put a lock
		{
			// The loop also ends if the key is removed, which happens when the other download
			// fails; UpdateAssetFromExistingBundle then returns quietly because the bundle is
			// absent.
			while (AssetBundleDownloading.ContainsKey(bundleName) && AssetBundleDownloading[bundleName])
				yield return null;
			
			UpdateAssetFromExistingBundle(name, bundleName, assetType);			
			yield break;
		}

		// The bundle is claimed before waiting on the throttle, so requests made during the wait
		// take the waiting path instead of starting a second download.
		AssetBundleDownloading.Add(bundleName, true);
		numberOfAssetBundlesDownloading++;

		while (downloadingCount == downloadingLimit)		
			yield return null;
		
		downloadingCount++;

		// The version comes from WorldStats; LoadFromCacheOrDownload reuses a cached copy when the
		// URL and version match and downloads otherwise.
		BundleInfo bundle = WorldStats.GetInstance ().GetBundleInfo (bundleId.ToString ());

		WWW www = WWW.LoadFromCacheOrDownload(bundleName, bundle.Version);
		actualWWWDownloading.Add(www);
		yield return www;
		actualWWWDownloading.Remove(www);

		downloadingCount--;
		
		// On failure the claim and the started count are undone, so IsReady is not held false and
		// a later request can retry the bundle.
		if (www.error != null || www.assetBundle == null)
		{
			numberOfAssetBundlesDownloading --;
			AssetBundleDownloading.Remove(bundleName);
			www.Dispose();
			www = null;
			yield break;
		}
		
		assetBundles.Add(bundleName, www.assetBundle);
		assetBundlesTimeToUnload.Add (bundleName, TIME_TO_HOLD_ASSETS_IN_MEMORY);
		// Setting the flag to false releases any coroutines waiting for this bundle; it happens
		// after the bundle is stored, so those coroutines find it.
		AssetBundleDownloading[bundleName] = false;

		UpdateAssetFromExistingBundle (name, bundleName, assetType);
		numberOfAssetBundlesDownloaded++;

		www.Dispose();
		www = null;
	}

	/// <summary>
	/// Loads the named prefab into SpritesPrefab on first use only, then runs the routine for the
	/// asset type so registered objects get the real visual. If the bundle or asset is missing,
	/// nothing happens and registered objects stay queued.
	/// </summary>
	protected void UpdateAssetFromExistingBundle(string name, string bundleName, ResourceManager.AssetType assetType)
	{		
		if (!assetBundles.ContainsKey(bundleName))
			return;
		
		if (!assetBundles[bundleName].Contains(name))
			return;
		
		if (!SpritesPrefab.ContainsKey(name))
		{
			SpritesPrefab.Add (name, assetBundles[bundleName].Load(name, typeof(GameObject)) as GameObject);
			AssetBundleUpdateTime(bundleName);
		}
		
		switch (assetType)
		{
			case ResourceManager.AssetType.Troop:
				CheckTroopsToUpdate(name);
				break;

			case ResourceManager.AssetType.Building:
				CheckBuildingsToUpdate(name);
				break;

			case ResourceManager.AssetType.Sprite:
				CheckSpritesToUpdate(name);
				break;

			case ResourceManager.AssetType.Item:
				CheckItemsToUpdate(name);
				break;
		}
	}

	/// <summary>
	/// Unlike UpdateAssetFromExistingBundle, this reloads and overwrites the cache entry on every
	/// call and notifies no waiting objects.
	/// </summary>
	protected GameObject GetAssetFromExistingBundle(string name, string bundleName)
	{
		if (!assetBundles.ContainsKey(bundleName))
			return null;
		
		if (!assetBundles[bundleName].Contains(name))
			return null;
		
		SpritesPrefab[name] = assetBundles[bundleName].Load(name, typeof(GameObject)) as GameObject;
		AssetBundleUpdateTime(bundleName);

		return SpritesPrefab[name];
	}

	/// <summary>
	/// This string serves as both the download URL and the key in assetBundles,
	/// AssetBundleDownloading and assetBundlesTimeToUnload.
	/// </summary>
	public string ConcatBundleName(int bundleId)
	{
        return GameManager.GetCDNUrl() + "versions/" + WorldStats.GetInstance ().GetBundleInfoURL (bundleId.ToString ());
	}
	
	//##################################
	//		UNITS

	public void GetUnitPrefab(int index, ref GameObject obj, ref bool isPlaceholder)
	{
		// Lookup order is the prefab cache, then an already loaded bundle, then a new download. In
		// the last case the placeholder is returned with isPlaceholder set, and the caller can use
		// RegisterTroopToUpdate to get the real visual later.
		string name = WorldStats.GetInstance ().GetTroopStats (index).GetName ();

		if (SpritesPrefab.ContainsKey(name))
		{
			isPlaceholder = false;
			obj = SpritesPrefab[name];
			return;
		}
	
		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
		string bundleName = ConcatBundleName (bundleId);

		if (assetBundles.ContainsKey(bundleName))
		{
			isPlaceholder = false;
			obj = GetAssetFromExistingBundle(name, bundleName);
			if (obj == null)
			{
				isPlaceholder = true;
				obj = GetUnitPlaceHolder();				
			}
			return;
		}

		// The download runs as a coroutine; its result reaches registered troops later through
		// CheckTroopsToUpdate.
		this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Troop, bundleId), null);
		isPlaceholder = true;
		obj = GetUnitPlaceHolder();
		return;
	}

	/// <summary>
	/// Starts the download for a troop's bundle without returning a prefab; if the bundle is
	/// already loaded, the asset is applied at once to registered troops.
	/// </summary>
	public void PreloadUnitPrefab(int index)
	{
		string name = WorldStats.GetInstance ().GetTroopStats (index).GetName ();
		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
		string bundleName = ConcatBundleName (bundleId);

		this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Troop, bundleId), null);
	}

	public void PreloadSpritePrefab(string name)
	{
		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
		string bundleName = ConcatBundleName (bundleId);
		
		this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Sprite, bundleId), null);
	}
	
	public GameObject GetUnitPlaceHolder()
	{
		return TroopShadowPrefab;
	}

	/// <summary>
	/// Queues a troop under its troop-stats name, the same name the download path uses to find
	/// waiting troops; registering the same object twice queues it twice.
	/// </summary>
	public void RegisterTroopToUpdate(GameObject troop, int index)
	{
		string name = WorldStats.GetInstance().GetTroopStats(index).GetName();

		if (!ObjectToUpdate.ContainsKey(name))
		{
			ObjectToUpdate[name] = new List<GameObject>();
		}

		ObjectToUpdate[name].Add(troop);
	}

	/// <summary>
	/// For each queued troop, its first child is replaced by a fresh instance of the prefab at
	/// local origin, and the troop's visuals are reinitialised. Null entries, and every entry when
	/// the cached prefab is null, are skipped, but the list is cleared anyway.
	/// </summary>
	protected void CheckTroopsToUpdate(string prefabName)
	{
		if (!ObjectToUpdate.ContainsKey(prefabName))
		{
			return;
		}
		
		for (int i = 0; i < ObjectToUpdate[prefabName].Count; i++)
		{
			if (ObjectToUpdate[prefabName][i] != null && SpritesPrefab[prefabName] != null)
			{
				GameObject unitObj = ObjectToUpdate[prefabName][i];
				
				if (unitObj.transform.GetChild(0) != null)
				{
					GameObject childToDestroy = unitObj.transform.GetChild(0).gameObject;
					
					// Destroy takes effect only at the end of the frame, so detaching first means
					// ReinitVisuals, called in the same frame, sees only the new visual among the
					// children.
					childToDestroy.transform.parent = null;
					Destroy( childToDestroy );
				}
				GameObject newVisual = Instantiate(SpritesPrefab[prefabName]) as GameObject;
				newVisual.transform.parent = unitObj.transform;
				newVisual.transform.localPosition = Vector3.zero;
				unitObj.GetComponent<TroopBehaviour>().ReinitVisuals();				
			}
		}
		ObjectToUpdate[prefabName].Clear();
	}
	
	//##################################
	//		BUILDINGS

	public void GetSynchronouslyBuildingPrefab(string name, ref GameObject obj, ref bool isPlaceholder)
	{
		// Passes straight to GetBuildingPrefab, so it can still start a download and return the
		// placeholder.
		GetBuildingPrefab(name, ref obj, ref isPlaceholder);
	}
	
	public void GetBuildingPrefab(string name, ref GameObject obj, ref bool isPlaceholder)
	{
		if (SpritesPrefab.ContainsKey(name))
		{
			isPlaceholder = false;
			obj = SpritesPrefab[name];
			return;
		}
		
		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
		string bundleName = ConcatBundleName (bundleId);

		if (assetBundles.ContainsKey(bundleName))
		{
			isPlaceholder = false;
			obj = GetAssetFromExistingBundle(name, bundleName);
			if (obj == null)
			{
				isPlaceholder = true;
				obj = GetBuildingPlaceHolder();				
			}
			return;
		}

		this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Building, bundleId), null);
		isPlaceholder = true;
		obj = GetBuildingPlaceHolder();
	}
	
	/// <summary>
	/// Cache-only lookup: it returns null instead of starting a download.
	/// </summary>
	public GameObject GetBuildingPrefab(string name, bool attackMode)
	{	
		if (SpritesPrefab.ContainsKey(name))
		{
			return SpritesPrefab[name];
		}
		
		return null;
	}
		
	public GameObject GetBuildingPlaceHolder()
	{
		return BuildingShadowPrefab;
	}

	/// <summary>
	/// Queues a building object; only the first handler registered for a given object is kept,
	/// together with its optional Building, which is later passed to that handler.
	/// </summary>
	public void RegisterBuildingToUpdate(GameObject buildingObj, string name, OnAssetDownloaded handler, Building building = null)
	{
		if (!ObjectToUpdate.ContainsKey(name))
		{
			ObjectToUpdate[name] = new List<GameObject>();
		}

		ObjectToUpdate[name].Add(buildingObj);
		if (handler != null && !AssetsToUpdateDelegates.ContainsKey(buildingObj))
		{
			AssetsToUpdateDelegates.Add(buildingObj, handler);
			AssetsToUpdateBuilding.Add(buildingObj, building);
		}
	}
	
	/// <summary>
	/// For each queued building, the child named after the asset is replaced by a new prefab
	/// instance that copies its scale, position, rotation and layer. The new visual gets the same
	/// name, so a later swap can find it with FindChild. Objects without that child are skipped and
	/// still dropped by the final Clear.
	/// </summary>
	protected void CheckBuildingsToUpdate(string buildingName)
	{
		if (!ObjectToUpdate.ContainsKey(buildingName))
		{
			return;
		}

		for (int i = 0; i < ObjectToUpdate[buildingName].Count; i++)
		{
			GameObject buildingObj = ObjectToUpdate[buildingName][i];
			if (buildingObj == null || buildingObj.transform.FindChild(buildingName) == null)
			{
				continue;
			}

			GameObject childToDestroy = buildingObj.transform.FindChild(buildingName).gameObject;
			GameObject newVisual      = Instantiate(SpritesPrefab[buildingName]) as GameObject;

			newVisual.transform.parent           = buildingObj.transform;
			newVisual.transform.localScale       = childToDestroy.transform.localScale;
			newVisual.transform.localPosition    = childToDestroy.transform.localPosition;
			newVisual.transform.localRotation    = childToDestroy.transform.localRotation;
			newVisual.gameObject.layer           = childToDestroy.gameObject.layer;
			newVisual.name                       = buildingName;
			
			childToDestroy.transform.parent      = null;
			Destroy( childToDestroy );

			// An edit behaviour is preferred; the attack behaviour is used only when no edit
			// behaviour is present.
			if (buildingObj.GetComponent<BuildingEditBehaviour>())
			{
				buildingObj.GetComponent<BuildingEditBehaviour>().ReinitVisuals();
            }
			else if (buildingObj.GetComponent<BuildingAttackBehaviour>())
			{
				buildingObj.GetComponent<BuildingAttackBehaviour>().ReinitVisuals();
			}

			if (AssetsToUpdateDelegates.ContainsKey(buildingObj))
			{
				// The handler receives the new visual and the Building stored at registration,
				// which may be null; both entries are removed so it fires only once.
				AssetsToUpdateDelegates[buildingObj].Invoke(newVisual, AssetsToUpdateBuilding[buildingObj]);
				AssetsToUpdateBuilding.Remove(buildingObj);
				AssetsToUpdateDelegates.Remove(buildingObj);
			}
		}
		ObjectToUpdate[buildingName].Clear();
	}

	//##################################
	//		CBM PICTURE

	public GameObject GetSpritePlaceholder()
	{
		return SpriteShadowPrefab;
	}
	
	/// <summary>
	/// Queues a sprite object and keeps its first handler. If the prefab is already cached and not
	/// null, handlers fire at once; otherwise a download of the asset's bundle is started.
	/// </summary>
	public void RegisterSpriteToUpdate(GameObject sprite, string name, OnSpriteDownloaded handler)
	{
		if (!ObjectToUpdate.ContainsKey(name))
		{
			ObjectToUpdate.Add(name, new List<GameObject>());
		}
		
		ObjectToUpdate[name].Add(sprite);
		
		if (handler != null && !SpritesToUpdateDelegates.ContainsKey(sprite))
		{
			SpritesToUpdateDelegates.Add(sprite, handler);
		}

		if (SpritesPrefab.ContainsKey(name) && SpritesPrefab[name] != null)
		{
			CheckSpritesToUpdate(name);
		}
		else
		{
			int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
			string bundleName = ConcatBundleName (bundleId);
			this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Sprite, bundleId), null);
		}
	}

	/// <summary>
	/// Cache-only lookup returning null when the sprite has not been loaded.
	/// </summary>
	public GameObject GetSprite(string name)
	{
		if (SpritesPrefab.ContainsKey(name))
		{
			return SpritesPrefab[name];
		}

		return null;
	}

	/// <summary>
	/// Sprite objects are not altered here; each queued object's handler gets the object and the
	/// cached prefab and is then removed. Objects without a handler simply leave the queue.
	/// </summary>
	public void CheckSpritesToUpdate(string name)
	{
		if (!ObjectToUpdate.ContainsKey(name))
		{
			return;
		}
		
		for (int i = 0; i < ObjectToUpdate[name].Count; i++)
		{
			GameObject sprite = ObjectToUpdate[name][i];
			if (sprite == null)
			{
				continue;
			}
			
			if (SpritesToUpdateDelegates.ContainsKey(sprite))
			{
				SpritesToUpdateDelegates[sprite].Invoke(sprite, SpritesPrefab[name]);
				SpritesToUpdateDelegates.Remove(sprite);
			}
		}
		ObjectToUpdate[name].Clear();
	}

	//##################################
	//		ITEMS

	public void GetItemPrefab(string name, ref GameObject obj, ref bool isPlaceholder)
	{
		// Same three-step lookup as for units, with the item placeholder as the fallback.
		if (SpritesPrefab.ContainsKey(name))
		{
			isPlaceholder = false;
			obj = SpritesPrefab[name];
			return;
		}
		
		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset (name);
		string bundleName = ConcatBundleName (bundleId);

		if (assetBundles.ContainsKey(bundleName))
		{
			isPlaceholder = false;
			obj = GetAssetFromExistingBundle(name, bundleName);
			if (obj == null)
			{
				isPlaceholder = true;
				obj = GetItemPlaceHolder();				
			}
			return;
		}

		this.StartSecureCoroutine(DownloadAssetPrefab(name, bundleName, ResourceManager.AssetType.Item, bundleId), null);
		isPlaceholder = true;
		obj = GetItemPlaceHolder();
		return;
	}

	/// <summary>
	/// Same lookup for one fixed asset name, loaded as a sprite, with the sprite placeholder as the
	/// fallback.
	/// </summary>
	public void GetBoostIconPrefab(ref GameObject obj, ref bool isPlaceholder)
	{
		if (SpritesPrefab.ContainsKey("BoostButtonIcon"))
		{
			isPlaceholder = false;
			obj = SpritesPrefab["BoostButtonIcon"];
			return;
		}

		int bundleId = WorldStats.GetInstance ().GetBundleIdForAsset ("BoostButtonIcon");
		string bundleName = ConcatBundleName (bundleId);

		if (assetBundles.ContainsKey(bundleName))
		{
			isPlaceholder = false;
			obj = GetAssetFromExistingBundle("BoostButtonIcon", bundleName);
			if (obj == null)
			{
				isPlaceholder = true;
				obj = GetBoostIconPlaceholder();
			}
			return;
		}

		this.StartSecureCoroutine(DownloadAssetPrefab("BoostButtonIcon", bundleName, ResourceManager.AssetType.Sprite, bundleId), null);
		isPlaceholder = true;
		obj = GetBoostIconPlaceholder();
		return;
	}

	public GameObject GetItemPlaceHolder()
	{
		return ItemShadowPrefab;
	}

	public GameObject GetBoostIconPlaceholder()
	{
		return SpriteShadowPrefab;
	}
	
	/// <summary>
	/// Queues an item object with no handler; its swap is driven only by CheckItemsToUpdate.
	/// </summary>
	public void RegisterItemToUpdate(GameObject item, string name)
	{
		if (!ObjectToUpdate.ContainsKey(name))
		{
			ObjectToUpdate[name] = new List<GameObject>();
		}
		
		ObjectToUpdate[name].Add(item);
	}
	
	/// <summary>
	/// Unlike buildings, the old child is only deactivated and not destroyed, and rotation is not
	/// copied. Each queued object needs a HeroItemIcon, which receives the new visual and
	/// refreshes.
	/// </summary>
	protected void CheckItemsToUpdate(string itemName)
	{
		if (!ObjectToUpdate.ContainsKey(itemName))
		{
			return;
		}

		for (int i = 0; i < ObjectToUpdate[itemName].Count; i++)
		{
			GameObject itemObj = ObjectToUpdate[itemName][i];
			if (itemObj == null || itemObj.transform.FindChild(itemName) == null)
			{
				continue;
			}
			
			GameObject childToDestroy = itemObj.transform.FindChild(itemName).gameObject;
			childToDestroy.SetActive(false);

			GameObject newVisual = Instantiate(SpritesPrefab[itemName]) as GameObject;

			newVisual.transform.parent = itemObj.transform;
			newVisual.transform.localScale = childToDestroy.transform.localScale;
			newVisual.transform.localPosition = childToDestroy.transform.localPosition;
			newVisual.gameObject.layer = childToDestroy.gameObject.layer;
			newVisual.name = itemName;

			HeroItemIcon hero_item_icon = itemObj.GetComponent<HeroItemIcon>();
			hero_item_icon.instance = newVisual;
			hero_item_icon.RefreshVisuals();
		}
		ObjectToUpdate[itemName].Clear();
	}

	/// <summary>
	/// Resets loading state and destroys every pooled object. Resetting both counts to 0 makes
	/// IsReady true again. Loaded bundles are unloaded only when removeBundles is set.
	/// </summary>
	public void CleanUp(bool removeBundles = false)
	{
		numberOfAssetBundlesDownloading = 0;
		numberOfAssetBundlesDownloaded = 0;
		SpritesPrefab.Clear();
		ObjectToUpdate.Clear();
		AssetsToUpdateDelegates.Clear();
		AssetsToUpdateBuilding.Clear();
		SpritesToUpdateDelegates.Clear();
		
		foreach (KeyValuePair<string, List<GameObject>> pair in pooledObjects)
		{
			for (int i = 0; i < pair.Value.Count; i++)
			{
				if (pair.Value[i] != null)
				{
					pair.Value[i].transform.parent = null;
					Destroy(pair.Value[i]);
				}
			}
		}
        pooledObjects.Clear();
        objectsInPool = 0;

		if (removeBundles)
		{
			// The keys are copied first because UnloadAssetBundle removes entries from this
			// dictionary during the loop.
			List<string> keys = new List<string>(assetBundlesTimeToUnload.Keys);
			for (int i = 0; i < keys.Count; i++)
			{
				string key = keys[i];
				UnloadAssetBundle(key);
			}
		}
		// Runs after the pools and caches have been emptied, so the released prefabs and instances
		// can be freed.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		Debug.LogWarning("CleanUp " + removeBundles);
	}

	/// <summary>
	/// Destroying the manager also unloads every loaded bundle.
	/// </summary>
	void OnDestroy()
	{
		CleanUp(true);
	}

	/// <summary>
	/// Unload(true) also destroys objects already loaded from the bundle. Removing the downloading
	/// key lets a later request download the bundle again.
	/// </summary>
	void UnloadAssetBundle(string key){
		assetBundlesTimeToUnload.Remove(key);
		AssetBundleDownloading.Remove(key);
		if (assetBundles.ContainsKey(key))
		{
			assetBundles[key].Unload(true);
			assetBundles.Remove(key);
		}
	}

	/// <summary>
	/// Resets the hold time for a bundle that has an entry; bundle names without one are ignored.
	/// </summary>
	void AssetBundleUpdateTime(string bundleName)
	{
		if (assetBundlesTimeToUnload.ContainsKey(bundleName.ToString()))
		{
			assetBundlesTimeToUnload[bundleName.ToString()] = TIME_TO_HOLD_ASSETS_IN_MEMORY;
		}
	}
}
