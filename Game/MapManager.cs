/*
 * Pans the map by moving this object's own transform and zooms by setting the main camera's
 * orthographic size, then pushes the map back so it always covers the screen. Touch presses and
 * drags arrive through Unity's OnMouseDown and OnMouseDrag. One finger goes to the drag handlers,
 * with gliding inertia replayed in Update. Two fingers go to InitPinchZoom followed by
 * HandlePinchZoom. Coroutines animate zooms and moves and raise the started and finished events
 * around them, and every move ends in CheckCameraOutOfMap. Decorative objects are kept in lists
 * that OnDestroy tears down, and prefab requests are forwarded to the game manager's resource
 * manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MapManager : MonoBehaviour
{
	public string [] BuildingsSpritesPrefabNames;
	public GameObject Grass2x2Prefab;
	public GameObject Grass3x3Prefab;
	public GameObject Grass4x4Prefab;
	public GameObject GravePrefab;
	public GameObject RangePrefab;
	public GameObject [] RewardsPrefab;
	public GameObject CloudPrefab;
	public GameObject AttackSquare;
	public GameObject [] WeaponsPrefab;
	public GameObject WeaponShadowPrefab;
	public GameObject [] ExplosionPrefab;
	public string [] ExplosionPrefabNames;
	public GameObject DeathEffectPrefab;
	/// <summary>
	/// Screen-pixel distance below which a touch counts as a click rather than a drag; it is static
	/// and Start rescales it for screen density.
	/// </summary>
	protected static float mouseDragDiff = 5.0f;
	public GameObject BoostOrbPrefab;
	
	public GameObject Map;
	/// <summary>
	/// Each entry is the size of one animal group: GenerateSheeps spawns that many and passes the
	/// group index and size to each animal.
	/// </summary>
	public List<int> sheepGroups;
	
	public GameObject buildingMoveArrowsPrefab;
	
	protected Vector3 startDragPosition;
	protected Vector3 dragPosition;
	/// <summary>
	/// World-space velocity for gliding after a drag, set to half of the last drag step;
	/// CheckCameraOutOfMap zeroes any axis that hits the map edge.
	/// </summary>
	protected Vector3 scrollSpeed;
	protected Vector3 mouseDragStartPosition;
	/// <summary>
	/// Screen distance the finger has travelled since the last press, compared with mouseDragDiff
	/// by WasAClick.
	/// </summary>
	protected float mouseTraveledDistance;
	protected Vector3 mousePreviousPosition;
	/// <summary>
	/// Frames of glide played since the last drag; 20 or more means the glide is over.
	/// </summary>
	private float autoScrollLife;
	/// <summary>
	/// True while an intro coroutine runs; wheel zoom and Zoom do nothing while it is set.
	/// </summary>
	private bool introZooming;
	private bool blockMapScrolling;
	
	public event OnZoomOrTranslationStartedHandler ZoomTranslationStartedEvent;
	public event OnZoomOrTranslationFinishedHandler ZoomTranslationFinishedEvent;
	
	private List<BuilderBehaviour> buildersList = new List<BuilderBehaviour>();
	private List<SheepBehaviour> animalsList = new List<SheepBehaviour>();
	private List<GameObject> clouds = new List<GameObject>();
	
	protected bool enableDragging = true;
	/// <summary>
	/// HandleMouseDrag clears this on every drag frame, and Update sets it back and restarts the
	/// glide, so gliding only advances on frames without a drag.
	/// </summary>
	private bool doneDragging = true;
	/// <summary>
	/// Set once a second finger lands and cleared only by a single-touch OnMouseDown; WasAClick is
	/// false while it is set.
	/// </summary>
	protected bool multiTouch;	
	/// <summary>
	/// Squared finger distance from the previous pinch frame, with x divided by screen width and y
	/// by screen height so both axes run 0 to 1.
	/// </summary>
	private float lastZoomDistance;
	/// <summary>
	/// Converts a change in that normalised squared distance into camera-size units; InitPinchZoom
	/// sets it when each pinch starts.
	/// </summary>
	private float zoomSpeed = 200f;
	/// <summary>
	/// Recorded at pinch start as the map position minus the world point under the finger midpoint;
	/// zooming in moves the map part of the way toward it.
	/// </summary>
	private Vector3 zoomMark;
	
	/// <summary>
	/// Base orthographic size behind the cameraSize property; the head-tracking offset is added on
	/// top of it.
	/// </summary>
	private float originalSize = 750;
	private bool isHeadTracking = false;
	/// <summary>
	/// Extra zoom written by SetZoomOffset; it reaches the camera only while head tracking is on.
	/// </summary>
	private float offsetSize;
	/// <summary>
	/// Midpoint of the ZoomIn and ZoomOut settings, computed in Start; the offset is measured
	/// against it.
	/// </summary>
	private float HALF_ZOOM;
	
	/// <summary>
	/// Turning tracking off rewrites the camera size without the offset and recentres this
	/// transform's parent, so the parent must exist.
	/// </summary>
	public bool IsHeadTracking
	{
		get {return this.isHeadTracking;}
		set 
		{
			this.isHeadTracking = value;
			if (!isHeadTracking)
			{
				cameraSize = originalSize;
				this.transform.parent.localPosition = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// The getter returns the base size, not the real camera size. While head tracking, the setter
	/// adds half of (offset - HALF_ZOOM). For example, with ZoomIn 500 and ZoomOut 1000, HALF_ZOOM
	/// is 750, so an offset of 1000 makes the camera 125 larger than the base.
	/// </summary>
	private float cameraSize
	{
		get { return originalSize; }
		set 
		{
			this.originalSize = value;
			Camera.main.orthographicSize = (this.isHeadTracking) ? this.originalSize+((offsetSize-HALF_ZOOM)/2) : this.originalSize;
		}
	}
	
	/// <summary>
	/// Uses the same formula as cameraSize, so changing either value refreshes the camera with
	/// both.
	/// </summary>
	private float cameraOffsetSize
	{
		get { return offsetSize; }
		set 
		{
			this.offsetSize = value;
			Camera.main.orthographicSize = (this.isHeadTracking) ? this.originalSize+((offsetSize-HALF_ZOOM)/2) : this.originalSize;
		}
	}
	
	protected SOLNOZO.Model.Player GetPlayerData ()
	{
		return GameManager.GetPlayerData();
	}

	/// <summary>
	/// Get Troop prefab
	/// </summary>
	/// <param name="index">The index of the troop</param>
	/// <param name="obj">The gameObject of the troop</param>
	/// <param name="isPlaceholder">Indicator that informs if the returned value is a placeholder until prefab is downloaded</param>
	public void GetUnitPrefab (int index, ref GameObject obj, ref bool isPlaceholder)
	{
		GameManager.Instance.resourceManager.GetUnitPrefab(index, ref obj, ref isPlaceholder);
	}

	/// <summary>
	/// Preload Troop prefab
	/// </summary>
	/// <param name="index">The index of the troop</param>
	public void PreloadUnitPrefab (int index)
	{
		GameManager.Instance.resourceManager.PreloadUnitPrefab(index);
	}

	/// <summary>
	/// Get Troop placeholder prefab
	/// </summary>
	public GameObject GetPlaceholderUnitPrefab ()
	{
		return GameManager.Instance.resourceManager.GetUnitPlaceHolder();
	}

	public void RegisterTroopToUpdate (GameObject troop, int prefabIndex)
	{
		GameManager.Instance.resourceManager.RegisterTroopToUpdate(troop, prefabIndex);
	}
	
	/// <summary>
	/// Get Building prefab
	/// </summary>
	/// <param name="name">The name of the building</param>
	/// <param name="obj">The gameObject of the building</param>
	/// <param name="isPlaceholder">Indicator that informs if the returned value is a placeholder until prefab is downloaded</param>
	public void GetBuildingPrefab (string name, ref GameObject obj, ref bool isPlaceholder)
	{
		GameManager.Instance.resourceManager.GetBuildingPrefab(name, ref obj, ref isPlaceholder);
	}
	
	/// <summary>
	/// Get Building prefab synchronously
	/// </summary>
	/// <param name="name">The name of the building</param>
	/// <param name="obj">The gameObject of the building</param>
	/// <param name="isPlaceholder">Indicator that informs if the returned value is a placeholder until prefab is downloaded</param>
	public void GetSynchronouslyBuildingPrefab (string name, ref GameObject obj, ref bool isPlaceholder)
	{
		GameManager.Instance.resourceManager.GetSynchronouslyBuildingPrefab(name, ref obj, ref isPlaceholder);
	}
	
	/// <summary>
	/// Get Building prefab
	/// </summary>
	/// <param name="name">The name of the building</param>
	/// <param name="attackMode">Indicator for attack perimeter</param>
	/// <returns>Building prefab</returns>
	public GameObject GetBuildingPrefab (string name, bool attackMode)
	{
		return GameManager.Instance.resourceManager.GetBuildingPrefab(name, attackMode);
	}

	/// <summary>
	/// Get Placeholder Building prefab
	/// </summary>
	/// <returns>The placeholder building prefab</returns>
	public GameObject GetPlaceholderBuildingPrefab ()
	{
		return GameManager.Instance.resourceManager.GetBuildingPlaceHolder();
	}
	
	/// <summary>
	/// Register building to download the real building prefab
	/// </summary>
	/// <param name="buildingObj">The building object</param>
	/// <param name="buildingName">The building name</param>
	public void RegisterBuildingToUpdate (GameObject buildingObj, string buildingName)
	{
		GameManager.Instance.resourceManager.RegisterBuildingToUpdate(buildingObj, buildingName, null, null);
	}
	
	/// <summary>
	/// Register building to download the real building prefab
	/// </summary>
	/// <param name="buildingObj">The placeholder building object</param>
	/// <param name="buildingName">The building name</param>
	/// <param name="handler">The handler</param>
	/// <param name="building">The building that contains the information of the building</param>
	public void RegisterBuildingToUpdate (GameObject buildingObj, string buildingName, OnAssetDownloaded handler, SOLNOZO.Model.Building building)
	{
		GameManager.Instance.resourceManager.RegisterBuildingToUpdate(buildingObj, buildingName, handler, building);
	}
	
	/// <summary>
	/// Calls CleanUp(false) on the resource manager before this map builds anything; if no manager
	/// exists yet, the call is skipped.
	/// </summary>
	public void Awake()
	{
		if (GameManager.Instance.resourceManager != null)
		{
			GameManager.Instance.resourceManager.CleanUp(false);
		}
	}

	protected static float BUILDING_SELECTION_DELAY = 0.15f;

	public void Start()
	{
		Camera.main.orthographicSize = originalSize;
		// Head tracking starts off, so the setter writes exactly 750 to the camera.
		cameraSize = 750;
		
		Device.FullScreenChangedEvent += HandleFullScreenChange;

		// Must run before any head-tracking size is computed, because both size setters read
		// HALF_ZOOM.
		HALF_ZOOM = (GameSettings.Get<float>(GameSettings.Type.ZoomOut)+GameSettings.Get<float>(GameSettings.Type.ZoomIn))/2;
		// The factor never drops below 1, so the click threshold only grows. On a screen with
		// twice BASE_DPI it becomes 10 pixels.
		float factor = Screen.dpi / SOLNOZO.Model.WorldStats.BASE_DPI;
		if (factor < 1) factor = 1;
		mouseDragDiff = 5.0f * factor;
	}
	
	/// <summary>
	/// Entering full screen while the camera is zoomed closer than 750 resets it to 750 and clamps
	/// the map again; GameManager is notified in every case.
	/// </summary>
	private void HandleFullScreenChange (bool fullScreen)
	{
		if ( fullScreen && Camera.main.orthographicSize < 750)
		{
			Camera.main.orthographicSize = 750;
			cameraSize = 750;
			CheckCameraOutOfMap();
		}
		
		GameManager.Instance.OnFullscreenChange();
	}
	
	public void Update()
	{
		// With dragging disabled, wheel zoom and gliding stop too, not only drags.
		if (!enableDragging) return;

		//kinda hacky way to temporarily not allow user interaction when we have tutorial in progress!
		if (GameManager.Instance.TutorialEngine != null && GameManager.Instance.TutorialEngine.KeepScreen)
		{
			return;
		}
		
		// scroling
		
		//mouse
		if (!introZooming && Input.GetAxis("Mouse ScrollWheel") > 0 && GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			// Each wheel notch in one frame changes the size by 70, starting from the base size
			// (without any head-tracking offset) and never going past the ZoomIn or ZoomOut
			// setting.
			cameraSize = Mathf.Max(cameraSize - 70, GameSettings.Get<float>(GameSettings.Type.ZoomIn));
			CheckCameraOutOfMap();
		}
		if (!introZooming && Input.GetAxis("Mouse ScrollWheel") < 0 && GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			cameraSize = Mathf.Min(cameraSize + 70, GameSettings.Get<float>(GameSettings.Type.ZoomOut));
			CheckCameraOutOfMap();
		}
		
		if(doneDragging)
		{
			// Glide decay: at step n the map moves scrollSpeed × (1 - n/20), so 0.95 on the first
			// frame and 0 on the twentieth. The whole glide covers about 9.5 × scrollSpeed.
			if(autoScrollLife < 20)
			{
				autoScrollLife ++;
				float coeff = 1 - autoScrollLife / 20;

				transform.position += scrollSpeed * coeff;
			}
		}
		
		// A drag happened since the last frame, so the glide restarts from step 0 with the latest
		// drag speed.
		if(!doneDragging)
		{
			doneDragging = true;
			autoScrollLife = 0;

			// Speeds under 2 world units per frame (squared under 4) are dropped, so a finger
			// released almost still does not glide.
			if(scrollSpeed.sqrMagnitude < 4)
			{
				scrollSpeed = Vector3.zero;
			}
		}
		
		// Clamping here is needed only while the glide is still moving; drags and zooms clamp
		// themselves.
		if(autoScrollLife < 20)
		{
			CheckCameraOutOfMap();
		}
	}
	
	/// <summary>
	/// Picks the first free builder in creation order; if none is free, the building gets no
	/// builder and nothing is queued.
	/// </summary>
	public void AssignBuilderToBuilding(BuildingBehaviour building)
	{
		foreach(BuilderBehaviour builder in buildersList)
		{
			if(builder.IsFree())
			{
				builder.SetBuildingToWorkAt(building);
				return;
			}	
		}
	}
	
	/// <summary>
	/// Frees only the first builder whose target equals the given building; if none matches,
	/// nothing changes.
	/// </summary>
	public void SetBuilderFree(SOLNOZO.Model.Building building)
	{
		foreach (BuilderBehaviour builder in buildersList)
		{
			if (builder.GetTarget() == building)
			{
				builder.SetFree();
				return;
			}
		}
	}
	
	/// <summary>
	/// Blocks one-finger panning only; pinch and wheel zoom still work.
	/// </summary>
	public void BlockMapScrolling(bool block)
	{
		blockMapScrolling = block;
	}
	
	/// <summary>
	/// Only touch counts are read, so a plain mouse press with no touches does nothing here. Two or
	/// more touches start a pinch unless the tutorial is holding the screen.
	/// </summary>
	protected void OnMouseDown()
	{
		if (Input.touchCount == 1)
		{
			multiTouch = false;
			this.HandleMouseDown(Input.touches[0].position);
		}
		else if (Input.touchCount > 1 && enableDragging)
		{
			//kinda hacky way to temporarily not allow user interaction when we have tutorial in progress!
			if (GameManager.Instance.TutorialEngine == null || !GameManager.Instance.TutorialEngine.KeepScreen)
			{
				multiTouch = true;
				InitPinchZoom();
			}
		}
	}

	protected void OnMouseDrag()
	{
		if (multiTouch)
		{
			if (Input.touchCount <= 1)
			{
				// When a pinch drops to one finger, the press is replayed so the drag restarts
				// from the remaining finger instead of jumping.
				this.OnMouseDown();
			}
			else 
			{
				HandlePinchZoom();
			}
		}
		else if (Input.touchCount > 1 && enableDragging)
		{
			//kinda hacky way to temporarily not allow user interaction when we have tutorial in progress!
			if (GameManager.Instance.TutorialEngine == null || !GameManager.Instance.TutorialEngine.KeepScreen)
			{
				multiTouch = true;
				InitPinchZoom();
			}
		}
		else if(Input.touchCount == 1) 
		{
			this.HandleMouseDrag(Input.touches[0].position);
		}
	}

	/// <summary>
	/// Fingers close together give dsqr near 0 and the top speed of 2000. Fingers half the screen
	/// width apart horizontally give dsqr 0.25 and speed 1575. At dsqr ≥ about 0.905 the speed
	/// bottoms out at 200.
	/// </summary>
	protected virtual void InitPinchZoom()
	{
		Vector3 touchOne = Input.touches[0].position;
		Vector3 touchTwo = Input.touches[1].position;

		float dirX = touchOne.x - touchTwo.x;
		float dirY = touchOne.y - touchTwo.y;

		dirX /= Screen.width;
		dirY /= Screen.height;

		float dsqr = lastZoomDistance = (dirX*dirX + dirY*dirY);

		zoomSpeed = Mathf.Clamp((1 - dsqr) * 2100, 200, 2000);

		zoomMark = transform.position - Camera.main.ScreenToWorldPoint((touchOne + touchTwo)*0.5f);
	}

	private void HandlePinchZoom()
	{
		Vector3 touchOne = Input.touches[0].position;
		Vector3 touchTwo = Input.touches[1].position;

		float dirX = touchOne.x - touchTwo.x;
		float dirY = touchOne.y - touchTwo.y;

		dirX /= Screen.width;
		dirY /= Screen.height;

		float dsqr = (dirX*dirX + dirY*dirY);

		// Positive when the fingers spread. With speed 1575 and dsqr going from 0.25 to 0.26,
		// zoomAmount is 15.75, so a size of 750 becomes 734.25 (zooming in).
		float zoomAmount = zoomSpeed * (dsqr - lastZoomDistance);

		cameraSize = Mathf.Clamp(cameraSize-zoomAmount, GameSettings.Get<float>(GameSettings.Type.ZoomIn), GameSettings.Get<float>(GameSettings.Type.ZoomOut));

		// it's zooming in
		if (zoomAmount > 0)
		{
			Vector3 diff = (zoomMark - transform.position);
			// The pull toward zoomMark scales with the zoom step and is capped at the full
			// distance: here 15.75 × 0.01 moves the map 15.75% of the way.
			transform.position += diff * Mathf.Min(zoomAmount*0.01f, 1);
		}

		CheckCameraOutOfMap();

		// Storing the distance makes every frame apply only the change since the previous frame.
		lastZoomDistance = dsqr;
	}

	protected virtual void HandleMouseDown(Vector3 mousePosition)
	{
		// Reset even when scrolling is blocked, so WasAClick still tells taps from swipes.
		mouseTraveledDistance = 0;
		mousePreviousPosition = mousePosition;

		if(enableDragging && !blockMapScrolling)
		{
			startDragPosition = Camera.main.WorldToScreenPoint(transform.position);
			dragPosition = Camera.main.WorldToScreenPoint(transform.position);

			// World point under the finger; each drag frame measures its movement from here.
			mouseDragStartPosition = Camera.main.ScreenToWorldPoint(mousePosition);
		}
	}
	
	protected virtual void HandleMouseDrag(Vector3 mousePosition)
	{
		mouseTraveledDistance += Vector3.Distance(mousePosition, mousePreviousPosition);
		mousePreviousPosition = mousePosition;
		
		doneDragging = false;
		
		if(enableDragging && !blockMapScrolling)
		{
			Vector3 newDragPosition = Camera.main.ScreenToWorldPoint(mousePosition);
			// The map moves by the world delta between the previous and current finger points,
			// which keeps the touched spot under the finger. The start point then advances so
			// deltas are not added twice.
			dragPosition = newDragPosition - mouseDragStartPosition;
			mouseDragStartPosition = newDragPosition;
			// Half of the last frame's step becomes the glide speed that Update plays after
			// release.
			scrollSpeed = dragPosition / 2;

			transform.position += dragPosition;
			dragPosition = Camera.main.WorldToScreenPoint(transform.position);

			CheckCameraOutOfMap();
		}
	}

	/// <summary>
	/// Were this was a click or not
	/// </summary>	
	protected bool WasAClick()
	{
		// A press that stayed under the threshold, for example 3 pixels against a threshold of 5,
		// counts as a click, but only if no second finger joined.
		return this.mouseTraveledDistance < mouseDragDiff && !multiTouch;
	}

	/// <summary>
	/// The map extent is this object's BoxCollider size centred on its position, so the collider
	/// must exist. The local cameraSize below is a screen point, not the camera-size property.
	/// First the lower-left map corner is moved to screen 0 or beyond, then the upper-right corner
	/// to the pixel width and height or beyond. Any clamped axis loses its glide speed.
	/// </summary>
	protected void CheckCameraOutOfMap()
	{
		if(transform != null)
		{
			BoxCollider mapCollider = transform.GetComponent<BoxCollider>();
			
			SOLNOZO.Model.Point mapSize = new SOLNOZO.Model.Point((int)mapCollider.size.x, (int)mapCollider.size.y);
			
			Vector3 scroll = Vector3.zero;
			
			Vector3 cameraSize = Camera.main.WorldToScreenPoint(transform.position - new Vector3(mapSize.X / 2, mapSize.Y / 2, 0));
			// A corner landing at screen x = 30 leaves a 30-pixel gap, so scroll.x becomes -30 and
			// the map shifts until the corner sits at 0.
			if(cameraSize.x > 0)
			{
				scroll.x = -cameraSize.x;
				scrollSpeed.x = 0;
			}
			if(cameraSize.y > 0)
			{
				scroll.y = -cameraSize.y;
				scrollSpeed.y = 0;
			}
			
			if(scroll != Vector3.zero)
			{
				// Converts the corrected corner back to world space and adds half the size to get
				// the new centre position.
				transform.position = Camera.main.ScreenToWorldPoint(cameraSize + scroll) + new Vector3(mapSize.X / 2, mapSize.Y / 2, 0);
				scroll = Vector3.zero;
			}
			
			cameraSize = Camera.main.WorldToScreenPoint(transform.position + new Vector3(mapSize.X / 2, mapSize.Y / 2, 0));
			// If the map is smaller than the view on an axis, this second check runs last and
			// decides where it ends up.
			if(cameraSize.x < Camera.main.pixelWidth)
			{
				scroll.x = Camera.main.pixelWidth - cameraSize.x;
				scrollSpeed.x = 0;
			}
			if(cameraSize.y < Camera.main.pixelHeight)
			{
				scroll.y = Camera.main.pixelHeight - cameraSize.y;
				scrollSpeed.y = 0;
			}
			
			if(scroll != Vector3.zero)
			{
				transform.position = Camera.main.ScreenToWorldPoint(cameraSize + scroll) - new Vector3(mapSize.X / 2, mapSize.Y / 2, 0);;
				scroll = Vector3.zero;
			}
		}
	}
	
	/// <summary>
	/// Centres the target by placing the map at its negated local position, then shrinks the size
	/// from Z+200 toward Z (the ZoomIn setting, plus 100 on a non-iPad mobile). The size drops by
	/// 10 per frame until it reaches Z+40, then the step shrinks by one each frame: Z+31, Z+23,
	/// Z+16, Z+10, Z+5, Z+1, Z-2. It then snaps to Z after about 23 frames. A null target skips
	/// everything but still clears introZooming.
	/// </summary>
	protected IEnumerator PlayZoomInIntroTransition(BuildingBehaviour target)
	{
		introZooming = true;
		
		if(target)
		{
			if (ZoomTranslationStartedEvent != null) ZoomTranslationStartedEvent();
			
			bool zooming = true;
			int zoomSpeed = 10;
			
			// move location to focus on headquarters
			transform.localPosition = new Vector3(-target.transform.localPosition.x, -target.transform.localPosition.y, 0);
			
			int zoomInCameraSize = (int)GameSettings.Get<float>(GameSettings.Type.ZoomIn);
			if (Device.IsMobile() && !Device.IsIPad())
			{
				zoomInCameraSize += 100;
			}
			
			// zoom
			cameraSize = zoomInCameraSize + 200; 
			bool shouldBreakZooming = false;
            while (zooming && !shouldBreakZooming) // and no click
			{
                cameraSize -= zoomSpeed;
				CheckCameraOutOfMap();
				yield return null;

                if (GameManager.Instance.TutorialEngine == null)
                {
                    // Outside the tutorial, any touch ends the zoom and leaves the size wherever
                    // it was, with no snap.
                    shouldBreakZooming = Input.touchCount > 0;
                }

				if (!shouldBreakZooming)
				{
					if(cameraSize <= zoomInCameraSize + 40)
	                {
	                    zoomSpeed--;
	                }
	                zooming = cameraSize > zoomInCameraSize ? true : false;
				}
			}
			
			if (!shouldBreakZooming)
			{
				cameraSize = zoomInCameraSize;
			}
			
			if (ZoomTranslationFinishedEvent != null) ZoomTranslationFinishedEvent();
		}
		
		introZooming = false;
	}
	
	/// <summary>
	/// Without clamping, it starts at local x 2048 and moves left 40 per frame. After 42 frames x
	/// is 368, which is at or below 400, so the step then shrinks by 2 each frame: 330, 294, 260 …
	/// 18, 8, and finally exactly 0, where the loop ends. No input interrupts it.
	/// </summary>
	protected IEnumerator PlayScrollingIntroTransition()
	{
		if (ZoomTranslationStartedEvent != null) ZoomTranslationStartedEvent();
		
		introZooming = true;
		
		int scrollSpeed = 40;
		
		transform.localPosition = new Vector3(2048, -400, 0);
		
		while (introZooming)
		{
			transform.localPosition -= new Vector3(scrollSpeed, 0, 0);
			CheckCameraOutOfMap();
			yield return null;
			
			if(transform.localPosition.x <= 400)
			{
				scrollSpeed -= 2;
			}
			
			introZooming = transform.localPosition.x > 0 ? true : false;
		}
		
		if (ZoomTranslationFinishedEvent != null) ZoomTranslationFinishedEvent();
	}
	
	public IEnumerator Zoom(float factor)
	{
		if (introZooming) yield break;
		
		float originalCameraSize = cameraSize;
		// factor 1 gives the ZoomOut setting and factor 0 gives ZoomIn, with linear steps between.
		float targetCameraSize = GameSettings.Get<float>(GameSettings.Type.ZoomOut)-(GameSettings.Get<float>(GameSettings.Type.ZoomOut)-GameSettings.Get<float>(GameSettings.Type.ZoomIn))*(1-factor);
		float zoomMagnitude =  Mathf.Abs(originalCameraSize - targetCameraSize);
		// If an intro is running or there is no change, it ends at once without raising either
		// event.
		if (zoomMagnitude == 0) yield break;
		
		if (ZoomTranslationStartedEvent != null) ZoomTranslationStartedEvent();
		
		// One frame per 50 units plus a final frame. The ratio (i/steps)^0.4 moves fast first and
		// slows at the end. With ZoomIn 500, ZoomOut 1000 and factor 0.5, going from 1000 to 750
		// takes 5 steps; the first frame is about 868.75.
		float stepToZoomIn = Mathf.Ceil(zoomMagnitude/50);
		for (float i = 0; i <= stepToZoomIn; ++i)
		{
			float ratio = Mathf.Pow(i/stepToZoomIn, .4f);
			cameraSize = originalCameraSize + (targetCameraSize-originalCameraSize)*ratio;
			CheckCameraOutOfMap();
			yield return null;
		}
		
		if (ZoomTranslationFinishedEvent != null) ZoomTranslationFinishedEvent();
	}
	
	public IEnumerator ZoomToPosition(Vector3 target, Vector3 delta, float factor = 0f)
	{
		float originalCameraSize = cameraSize;
		// Unlike Zoom, the range here is fixed: factor 0 gives 500 and factor 1 gives 1000,
		// whatever the settings say.
		float targetCameraSize = 1000f-500f*(1-factor);
		Vector3 originalPosition = transform.localPosition;
		// The map sits at the negated target so the target lands at the view centre, shifted by
		// delta.
		Vector3 targetPosition = new Vector3(-target.x, -target.y, 0) + delta;
		float positionMagnitude = (originalPosition - targetPosition).magnitude;
		float zoomMagnitude = Mathf.Abs(originalCameraSize - targetCameraSize);
		if (positionMagnitude == 0 && zoomMagnitude == 0) yield break;
		
		if (ZoomTranslationStartedEvent != null) ZoomTranslationStartedEvent();
		
		// The step count follows whichever change is larger, at one step per 25 units, so size and
		// position arrive on the same frame.
		float stepToZoomIn = Mathf.Ceil(Mathf.Max(positionMagnitude, zoomMagnitude)/25);
		for (float i = 0; i <= stepToZoomIn; ++i)
		{
			float ratio = Mathf.Pow(i/stepToZoomIn, .4f);
			cameraSize = originalCameraSize + (targetCameraSize-originalCameraSize)*ratio;
			transform.localPosition = originalPosition - (originalPosition - targetPosition)*ratio;
			CheckCameraOutOfMap();
			yield return null;
		}
		
		if (ZoomTranslationFinishedEvent != null) ZoomTranslationFinishedEvent();
	}
	
	public IEnumerator TranslateToPosition(Vector3 target, Vector3 delta)
	{
		Vector3 originalPosition = transform.localPosition;
		// Same target rule as ZoomToPosition; the camera size is left alone.
		Vector3 targetPosition = new Vector3(-target.x, -target.y, 0) + delta;
		float positionMagnitude = (originalPosition - targetPosition).magnitude;
		if (positionMagnitude == 0) yield break;
		
		if (ZoomTranslationStartedEvent != null) ZoomTranslationStartedEvent();
		
		float stepToZoomIn = Mathf.Ceil(positionMagnitude/25);
		for (float i = 0; i <= stepToZoomIn; ++i)
		{
			float ratio = Mathf.Pow(i/stepToZoomIn, .4f);
			transform.localPosition = originalPosition - (originalPosition - targetPosition)*ratio;
			CheckCameraOutOfMap();
			yield return null;
		}
		
		if (ZoomTranslationFinishedEvent != null) ZoomTranslationFinishedEvent();
	}
	
	public void SetZoomOffset(float factor)
	{
		// Uses the same factor mapping as Zoom, but stores the result as the head-tracking offset,
		// so the view changes only while tracking is on.
		cameraOffsetSize = GameSettings.Get<float>(GameSettings.Type.ZoomOut)-(GameSettings.Get<float>(GameSettings.Type.ZoomOut)-GameSettings.Get<float>(GameSettings.Type.ZoomIn))*(1-factor);		
		CheckCameraOutOfMap();
	}
	
	public static void FadeBlackBackground(float minOpacity = -1f, float maxOpacity = -1f, float timeItTakesForFade = -1f, float zorder = -1f, float stopFadeAlpha = -1f, int appear = 1,
		bool enableCollider = true, string text = "")
	{
		FadeBlackBackground(minOpacity, maxOpacity, timeItTakesForFade, zorder, stopFadeAlpha, appear, enableCollider, text, -1);
	}
	
	/// <summary>
	/// Each numeric argument set to -1 leaves that property unchanged. appear 1 calls StartAppear,
	/// 0 calls StartFade, and any other value calls neither. A non-empty text shows the Loading
	/// child; text must not be null.
	/// </summary>
	public static void FadeBlackBackground(float minOpacity, float maxOpacity, float timeItTakesForFade, float zorder, float stopFadeAlpha, int appear,
		bool enableCollider, string text, int layer)
	{
		FadingSprite blackBackground = ImportantGameObjectHolder.blackBackground;
		 
		if (blackBackground == null)
		{
			// GameObject.Find only returns active objects. Once found, the sprite is cached in
			// ImportantGameObjectHolder so later calls skip the search.
			GameObject background = GameObject.Find("BlackBackground");
			if (background == null) return;
			
			blackBackground = background.GetComponent<FadingSprite>();
			ImportantGameObjectHolder.blackBackground = blackBackground;
			
			if (blackBackground == null) return;
		}
		
		Transform loadingTransform = blackBackground.transform.FindChild("Loading");
		if (loadingTransform != null)
		{
			loadingTransform.gameObject.SetActive(text.Length > 0 ? true : false);
			
			SpriteText textSprite = loadingTransform.GetComponent<SpriteText>();
			if (textSprite != null)
			{
				textSprite.Text = text;
			}
		}
		
		if (timeItTakesForFade != -1) 
			blackBackground.timeItTakesToFade = timeItTakesForFade;
		
		if (zorder != -1) 
			blackBackground.transform.position = new Vector3(blackBackground.transform.position.x, blackBackground.transform.position.y, zorder);
		
		if (minOpacity != -1)
			blackBackground.minColor.a = minOpacity;
		
		if (maxOpacity != -1)
			blackBackground.maxColor.a = maxOpacity;
		
		if (stopFadeAlpha != -1)
			blackBackground.StopFade(stopFadeAlpha);
		
		if (layer != -1)
			ChangeLayer (blackBackground.gameObject, layer);
		
		if (appear == 1)
			blackBackground.StartAppear();
		else if (appear == 0)
			blackBackground.StartFade();
		
		BoxCollider collider = blackBackground.GetComponent<BoxCollider>();
		if (collider != null)
			collider.enabled = enableCollider;
	}
	
	/// <summary>
	/// Recurses through every descendant, not only direct children.
	/// </summary>
	public static void ChangeLayer(GameObject obj, int layer)
	{
		obj.layer = layer;
		for (int i = 0; i < obj.transform.childCount; ++i)
			ChangeLayer(obj.transform.GetChild(i).gameObject, layer);
	}

	public void HideObjectsForArchitectMode(bool hide)
	{
		foreach(SheepBehaviour animal in this.animalsList)
		{
			animal.gameObject.SetActive(!hide);
		}
		
		foreach(GameObject cloud in this.clouds)
		{
			cloud.SetActive(!hide);
		}
		
		foreach(BuilderBehaviour builder in this.buildersList)
		{
			builder.gameObject.SetActive(!hide);
			// When builders are shown again, ResumeAfterDeactivation is called on them.
			if (!hide)
				builder.ResumeAfterDeactivation();
		}
	}
	
	public void RefreshBoostOrbs(BuildingBehaviour building)
	{
		if(building != null && building.GetBuildingData() != null && building.GetBuildingData().GetBoostManager() != null)
		{
			// Orbs live under "<prefab name>/BoostOrbRoot" inside the building. Without that root
			// nothing happens; with it, an existing orb is refreshed, or a pooled one is created
			// only when a boost effect is active.
			Transform boostOrbRoot = building.transform.FindChild(building.GetBuildingPrefabObject().name + "/BoostOrbRoot");
			
			if(boostOrbRoot != null)
			{	
				Transform boostOrb = boostOrbRoot.FindChild("Boost Orbs");
				if(boostOrb != null)
				{
					boostOrb.GetComponent<BoostOrbBehaviour>().RefreshActiveBoosts(building.GetBuildingData().GetBoostManager().GetActiveBoostTowerEffectsArray());
				}
				else if(building.GetBuildingData().GetBoostManager().IsAnyBoostTowerEffectActive())
				{
					GameObject boostOrbInstance = GameManager.Instance.resourceManager.GetObjectFromPool(BoostOrbPrefab.name, BoostOrbPrefab, boostOrbRoot);
					boostOrbInstance.GetComponent<BoostOrbBehaviour>().Init();
					boostOrbInstance.GetComponent<BoostOrbBehaviour>().RefreshActiveBoosts(building.GetBuildingData().GetBoostManager().GetActiveBoostTowerEffectsArray());
				}
			}	
		}
	}
	
	/// <summary>
	/// Generates the clouds.
	/// </summary>
	protected void GenerateClouds()
	{
		if (!Device.IsFeatureEnabled(Device.GameFeature.Clouds))
			return;
		
		for (int i = 0; i < 3; ++i)
		{
			GameObject cloudObj = Instantiate(CloudPrefab) as GameObject;
			// Clouds are children of the map, so they pan with it, and they are tracked for hiding
			// and destruction.
			cloudObj.transform.parent = transform;
			clouds.Add(cloudObj);
		}
	}

	/// <summary>
	/// Generates the sheeps.
	/// </summary>
	protected void GenerateSheeps()
	{
		if (!Device.IsFeatureEnabled(Device.GameFeature.Sheeps))
			return;
		
		for(int i = 0; i < sheepGroups.Count; ++i)
		{
			for (int j = 0; j < sheepGroups[i]; ++j)
			{
				// The same prefab index feeds both GetUnitPrefab and the Troop model, and also the
				// update registration when a placeholder comes back.
				int index = 7;
				bool isPlaceHolder = false;
				GameObject prefab = null;
				GetUnitPrefab(index, ref prefab, ref isPlaceHolder);

				SheepBehaviour sheep = new GameObject().AddComponent<SheepBehaviour>();
				sheep.transform.parent = this.transform;
				sheep.name = "Sheep";

				//we need to create a new instance because later, when the prefab is downloaded we will override the last instance with the back-end prefab!
				GameObject prefabClone = Instantiate(prefab) as GameObject;
				prefabClone.transform.parent = sheep.transform;
				prefabClone.transform.localPosition = Vector3.zero;
				
				// The group index and group size let animals in the same entry of sheepGroups be
				// initialised together.
				sheep.Init(new SOLNOZO.Model.Troop(7), isPlaceHolder, i, sheepGroups[i]);
				
				if (isPlaceHolder)
					RegisterTroopToUpdate(sheep.gameObject, index);
				
				animalsList.Add(sheep);
			}
		}
	}
	
	/// <summary>
	/// Generates the pigs.
	/// </summary>
	protected void GeneratePigs()
	{
		if (!Device.IsFeatureEnabled(Device.GameFeature.Pigs))
			return;
		
		for(int i = 0; i < 5; ++i)
		{
			int index = 15;
			bool isPlaceHolder = false;
			GameObject prefab = null;
			GetUnitPrefab(index, ref prefab, ref isPlaceHolder);
			
			SheepBehaviour sheep = new GameObject().AddComponent<SheepBehaviour>();
			sheep.transform.parent = this.transform;
			sheep.name = "Sheep";
			
			//we need to create a new instance because later, when the prefab is downloaded we will override the last instance with the back-end prefab!
			GameObject prefabClone = Instantiate(prefab) as GameObject;
			prefabClone.transform.parent = sheep.transform;
			prefabClone.transform.localPosition = Vector3.zero;
			
			// -1 for group index and size marks these animals as belonging to no sheepGroups
			// entry.
			sheep.Init(new SOLNOZO.Model.Troop(15), isPlaceHolder, -1, -1);
			
			if (isPlaceHolder)
				RegisterTroopToUpdate(sheep.gameObject, index);
			
			animalsList.Add(sheep);
		}
	}
	
	/// <summary>
	/// Generates the builder.
	/// </summary>
	/// <param name="number">Number.</param>
	protected void GenerateBuilder(int number, bool onStartup)
	{
		// Builders join buildersList, which is where AssignBuilderToBuilding and SetBuilderFree
		// look for them.
		for(int i = 0; i < number; ++i)
		{
			int index = 8;
			bool isPlaceHolder = false;
			GameObject prefab = null;
			GetUnitPrefab(index, ref prefab, ref isPlaceHolder);
			
			BuilderBehaviour builder = new GameObject().AddComponent<BuilderBehaviour>();
			builder.transform.parent = this.transform;
			builder.name = "Builer";
			
			//we need to create a new instance because later, when the prefab is downloaded we will override the last instance with the back-end prefab!
			GameObject prefabClone = Instantiate(prefab) as GameObject;
			prefabClone.transform.parent = builder.transform;
			prefabClone.transform.localPosition = Vector3.zero;
			
			builder.Init(this, new SOLNOZO.Model.Troop(8), isPlaceHolder);
			
			buildersList.Add(builder);
			
			if (isPlaceHolder)
				RegisterTroopToUpdate(builder.gameObject, index);
		}
		
	}

	/// <summary>
	/// Kind of grid last drawn; GenerateGrid does nothing when it matches, and HideGrid(true)
	/// resets it to None so the next call redraws.
	/// </summary>
	private GridType gridType;
    public Shader LineShaderPrefab;
	/// <summary>
	/// A null building, or one not placed on the edge, gets the full grid. Edge buildings get a
	/// border band as wide as the building; non-gatherers also leave empty corners 7 cells deep.
	/// All lines go into one container so HideGrid can remove them at once.
	/// </summary>
	public void GenerateGrid(BuildingBehaviour building)
	{
		GridType newGridType = GridType.None;
		if (building == null || !building.GetBuildingData().IsPlacedOnEdge())
		{
			newGridType = GridType.Normal;
		}
		else if (building.GetBuildingData().IsTroopGatherer())
		{
			newGridType = GridType.Border;
		}
		else
		{
			newGridType = GridType.BorderNoCorners;
		}
		
		if (newGridType == gridType) return;
		
		gridType = newGridType;
		
		// Passing false destroys the old lines but keeps the gridType chosen just above.
		HideGrid(false);
		
		// For Normal, toBeTransparent is MAP_WIDTH while index stops at MAP_WIDTH-2, so every
		// index takes the full-line branch. The result is a complete grid from 2 to MAP_WIDTH-2.
		int toBeTransparent = gridType != GridType.Normal ? building.GetBuildingData().GetWidth() : SOLNOZO.Model.WorldStats.MAP_WIDTH;
		int leadingBoundary = gridType != GridType.Normal ? (int)SOLNOZO.Model.WorldStats.MAP_WIDTH : (int)SOLNOZO.Model.WorldStats.MAP_WIDTH-2;
		int from = gridType != GridType.Normal ? 0 : 2;
		
		architectGridContainer = new GameObject();
		architectGridContainer.transform.parent = transform;
		architectGridContainer.transform.localPosition = Vector3.zero;
		
		if (gridType == GridType.BorderNoCorners)
		{
			int cornerIndentation= 7;
			for (int index = from; index <= leadingBoundary; ++index)
			{
				// For example, with a width-2 building, indices 0 to 2 and MAP_WIDTH-2 to
				// MAP_WIDTH get lines running from corner inset to corner inset. Middle indices
				// get only 2-cell stubs at each end.
				if (index <= toBeTransparent || index >= leadingBoundary-toBeTransparent)
				{
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(cornerIndentation, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(leadingBoundary-cornerIndentation, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, cornerIndentation, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary-cornerIndentation, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
					continue;
				}
				else if (index >= cornerIndentation && index <= leadingBoundary-cornerIndentation)
				{				
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(0, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(toBeTransparent, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(leadingBoundary-toBeTransparent, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(leadingBoundary, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, 0, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, toBeTransparent, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);		
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary-toBeTransparent, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);	
				}
			}
		}
		else
		{		
			for (int index = from; index <= leadingBoundary; ++index)
			{
				if (index <= toBeTransparent || index >= leadingBoundary-toBeTransparent)
				{
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(from, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(leadingBoundary, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, from, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
					continue;
				}
				else
				{				
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(0, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(toBeTransparent, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(leadingBoundary-toBeTransparent, index, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(SOLNOZO.Model.WorldStats.MAP_WIDTH, index, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, 0, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, toBeTransparent, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);		
							
					LinesLR.CreateLine(SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary-toBeTransparent, 0, false),
						SOLNOZO.Model.WorldStats.MapToScreen(index, leadingBoundary, 0, false), 
						3, new Color(0f, 0f, 0f, 0.4f), architectGridContainer.transform, LineShaderPrefab);	
				}
			}
		}
	}


    private GameObject architectGridContainer;
	public void HideGrid(bool clearGridType)
	{
		if (clearGridType) gridType = GridType.None;
		
		if (architectGridContainer != null)
		{
			Destroy(architectGridContainer);
			architectGridContainer = null;
		}
		
		// Runs every time, even when there was no container to destroy.
		Resources.UnloadUnusedAssets();
	}

	public GameObject GenerateGrass (Transform parent, int width)
	{
		if(width < 2)
		{
			return null;
		}
		
		Vector3 gridDisplacement = new Vector3(0, 0, 0);
		// Width 4 and 3 pick their own prefabs; 2 and anything above 4 fall back to the 2x2
		// prefab.
		GameObject grass = Instantiate((width == 4)?Grass4x4Prefab:(width == 3)?Grass3x3Prefab:Grass2x2Prefab, Vector3.zero, this.transform.rotation) as GameObject;
		grass.name = "Grass";
		grass.transform.parent = parent;
		grass.transform.localPosition = gridDisplacement;
		// Pushes the grass to world z -0.01 after parenting, whatever the parent's depth is.
		grass.transform.position = new Vector3(grass.transform.position.x, grass.transform.position.y, -0.01f);
		
		return grass;
	}

	private Color tileColorEdit = new Color(1f, 1f, 1f, 0.33f);
	private Color tileColorAttack = new Color(1f, 0f, 0f, 0.125f);

	/// <summary>
	/// Removes the attack square.
	/// </summary>
	public void CleanAttackZone()
	{
		// Removes every active object tagged "att" in the scene, not only squares under this map.
		GameObject[] foundedObjects = GameObject.FindGameObjectsWithTag("att");
		
		if(foundedObjects != null)
		{
			for(int i = 0; i < foundedObjects.Length; i++)
			{
				Destroy(foundedObjects[i]);
			}
		}
	}
	
	/// <summary>
	/// Generates the attack zone.
	/// </summary>
	/// <param name="mapOriginal">Map original.</param>
	public void GenerateAttackZone(bool[,] mapOriginal)
	{
		List<int[]> listSquares = new List<int[]>();
		int maxSq = 0;
		// The copy leaves the caller's array untouched. Both loops run to MAP_WIDTH, so the input
		// must be at least that size in each dimension.
		bool [,] map = new bool[mapOriginal.GetLength(0),mapOriginal.GetLength(1)];
		for (int i = (int)SOLNOZO.Model.WorldStats.MAP_WIDTH-1; i >= 0;--i) 
		{
			for (int j = (int)SOLNOZO.Model.WorldStats.MAP_WIDTH-1; j >= 0; --j) 
			{
				map[i,j] = mapOriginal[i,j];
			}
		}
		
		do
		{
			int [,] sq = new int[(int)SOLNOZO.Model.WorldStats.MAP_WIDTH,(int)SOLNOZO.Model.WorldStats.MAP_WIDTH];
			// Holds [row, column, side]; a new array each pass keeps earlier list entries from
			// being overwritten.
			int [] toSq = new int[3]; 
			maxSq = 0;
			
			for (int i = (int)SOLNOZO.Model.WorldStats.MAP_WIDTH-1; i >= 0;--i) 
			{
				for (int j = (int)SOLNOZO.Model.WorldStats.MAP_WIDTH-1; j >= 0; --j) 
				{
					if (map[i,j] == true) 
					{
						// Cells on the last row or column cannot extend further, so their side is
						// 1.
						if (i+1 >= SOLNOZO.Model.WorldStats.MAP_WIDTH || j+1 >= SOLNOZO.Model.WorldStats.MAP_WIDTH) 
						{
							sq[i,j] = 1;
						}
						else 
						{
							sq[i,j] = 1 + Mathf.Min (
								sq[i,j+1],
								sq[i+1,j],
								sq[i+1,j+1]
								);
						}
						// The strict comparison keeps the first maximum found, which is the one
						// with the highest row and then the highest column among equal squares.
						if (maxSq < sq[i,j]) 
						{
							maxSq = sq[i,j];
							
							toSq[0] = i;
							toSq[1] = j;
							toSq[2] = maxSq;
						}
					}
				} 
			}
			if (maxSq > 0) 
			{
				listSquares.Add(toSq);
				
				for (int i = 0; i < toSq[2]; ++i) 
				{
					for (int j = 0; j < toSq[2]; ++j) 
					{
						map[toSq[0]+i,toSq[1]+j] = false;			
					}
				}
			}
		}
		while (maxSq > 0);
		for (int j = 0; j < listSquares.Count; j++) 
		{
			// The side is doubled before use as the square size.
			InstantiateAttackSquare(listSquares[j][0],listSquares[j][1],0,2*listSquares[j][2]);
		}
	}
	
	/// <summary>
	/// Instantiates the attack square.
	/// </summary>
	/// <param name="i">The row.</param>
	/// <param name="j">The column.</param>
	public void InstantiateAttackSquare(int i, int j, int index, int size)
	{
		Vector3 gridDisplacement =  SOLNOZO.Model.WorldStats.MapToScreen(i, j, 1);
		// x is moved left by 48 from the mapped point, and SetSize below multiplies size by the
		// same 48.
		gridDisplacement.x -= 48;
		IsometricSolidRect attackSquare = (Instantiate(AttackSquare) as GameObject).GetComponent<IsometricSolidRect>();
		attackSquare.name = "Attack- X" + i.ToString() + "Y" + j.ToString() + "Size-" + size.ToString();
		attackSquare.transform.parent = this.transform;
		attackSquare.transform.localPosition = gridDisplacement; 
		attackSquare.transform.position = new Vector3(attackSquare.transform.position.x, attackSquare.transform.position.y, -0.001f);
		attackSquare.SetSize(size * 48);
		attackSquare.SetColor(Application.loadedLevel != 2 ? tileColorEdit : tileColorAttack);
		// The tag is what lets CleanAttackZone find and remove these squares later.
		attackSquare.tag = "att";

		//for blue color this fading animation is really disturbing when moving
		if (Application.loadedLevel != 2)
		{
			attackSquare.StartFadingAnimation ();
		}
	}
	
	
	
	/// <summary>
	/// Downloads the nether map.
	/// </summary>
	protected void DownloadUndeadMap()
	{
		// OnMapDownloaded is called back when the "MapUndead" sprite becomes available.
		GameManager.Instance.resourceManager.RegisterSpriteToUpdate(this.gameObject, "MapUndead", OnMapDownloaded);
	}

	public void OnMapDownloaded(GameObject oldObj, GameObject newObj)
	{
		// Adds a copy of the new object as a child; oldObj is not touched here.
		GameObject mapObj = Instantiate(newObj) as GameObject;
		mapObj.transform.parent = this.transform;
	}
	
	/// <summary>
	/// Troop types whose explosion voice has played; entries are only ever added, so each type
	/// speaks at most once for this manager's lifetime.
	/// </summary>
	private List<int> troopPlayedExplosionVoice = new List<int>();
	
	public void PlayTroopExplosionVoice(SOLNOZO.Model.Troop troop)
	{
		// About a 40% chance per call; a failed roll does not mark the type, so a later call can
		// still play it.
		if(Random.value > 0.6)
		{
			if(!troopPlayedExplosionVoice.Contains(troop.GetType()))
			{
				SoundManager.Instance.PlaySound(troop.GetExplosionSoundIndex());
				troopPlayedExplosionVoice.Add(troop.GetType());
			}
		}
	}
	
	public void OnDestroy()
	{
		// Unsubscribing from the static device event keeps it from calling a destroyed manager.
		Device.FullScreenChangedEvent -= HandleFullScreenChange;
		
		if (buildersList != null)
		{
			for (int i = 0; i < buildersList.Count; ++i)
			{
				// Unity's boolean check skips entries whose objects were already destroyed.
				if (buildersList[i])
				{
					Destroy(buildersList[i].gameObject);
				}
			}
			buildersList.Clear();
		}
		
		buildersList = null;
		
		if (animalsList != null)
		{
			for (int i = 0; i < animalsList.Count; ++i)
			{
				if (animalsList[i])
				{
					Destroy(animalsList[i].gameObject);
				}
			}
			animalsList.Clear();
		}
		
		animalsList = null;
		
		if (clouds != null)
		{
			for (int i = 0; i < clouds.Count; ++i)
			{
				if (clouds[i])
				{
					Destroy(clouds[i].gameObject);
				}
			}
			clouds.Clear();
		}
		
		clouds = null;
	}
	
	public enum GridType
	{
		/// <summary>
		/// No grid is drawn, so the next GenerateGrid always builds one.
		/// </summary>
		None,
		Normal,
		Border,
		BorderNoCorners
	}

	public void ReplenishTree()
	{
		// Minutes since the stored tree timestamp, computed with integer division of milliseconds.
		long timePassed = (GameManager.GetTimeNowInMiliseconds() - GameManager.GetPlayerData().treeTimestamp) / (1000*60); //minutes
		// Exactly one duration is not enough; more than one must have passed.
		if (timePassed > SOLNOZO.Model.BuildingStats.TREEREGROWTH)
		{
			// One tree per full duration, capped at 25. With a 60-minute duration, 150 minutes
			// gives 2 trees. The leftover 30 minutes are dropped when the timestamp is reset
			// below. TrySpawnTree needs an EditMapManager on this same object.
			int treesToBegin = (int)Mathf.Min(timePassed/SOLNOZO.Model.BuildingStats.TREEREGROWTH, 25);
			for (int i = 0; i < treesToBegin; ++i)
			{			
				this.GetComponent<EditMapManager>().TrySpawnTree();
			}
			
			//fix problem of trees replace all time
			GameManager.GetPlayerData().treeTimestamp = GameManager.GetTimeNowInMiliseconds();
		}
	}
}
