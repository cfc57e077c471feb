/*
 * Runs a scripted tutorial from a list of text commands. When the player is in the tutorial, Start
 * waits for a cutscene prefab to download, then OnPrefabDownloaded loads the command list and
 * drops the commands already run. Each frame, Update executes commands from the front of the list
 * until one returns false or a wait flag holds. Commands point an arrow at a button, building or
 * map rectangle, restrict input to one target, play cutscenes, zooms and delays, or set up a wait
 * that later event handlers end through ResetWait. Input is restricted by moving four edge
 * colliders around the allowed target or one block collider over a forbidden one, which
 * IsMousePositionAllowed tests by raycast. When the list is empty and nothing waits, it finishes
 * the tutorial and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using System;
using System.Globalization;

public class TutorialEngine : MonoBehaviour 
{
	/// <summary>
	/// One tutorial target. It is either a Transform (a button or building) or, when transform is
	/// null, a map-space rectangle given by position and size. The Get* methods convert it to
	/// GUI-camera world units for the colliders and the arrow, and the *Real methods return raw map
	/// values.
	/// </summary>
	public class TutorialObject
	{
		public new Transform       transform;
		public Vector3   position;
		public Vector3   size;

	    /// <summary>
	    /// True only after SetObject received a non-null transform or SetPosition received a
	    /// non-zero size. Clear resets it, and the engine treats an unset target as absent.
	    /// </summary>
	    bool isSet = false;

		public TutorialObject()
		{

		}

		/// <summary>
		/// Every setter calls this first, so a rectangle never keeps a stale transform and a
		/// transform never keeps a stale rectangle.
		/// </summary>
		public void Clear()
		{
			position.Set(0.0f, 0.0f, 0.0f);
			size.Set(0.0f, 0.0f, 0.0f);
			transform = null;

		    isSet = false;
	    }

	    public bool IsSet()
	    {
	        return isSet;
	    }

		public bool IsBuilding()
		{
			if(transform != null && transform.GetComponent<BuildingEditBehaviour>() != null)
			{
				return true;
			}

			return false;
		}

		public bool IsButton()
		{
			if(transform != null && transform.GetComponent<UIButton>() != null)
			{
				return true;
			}
			
			return false;
		}

		public bool IsPosition()
		{
			// True whenever no transform is held, including when nothing is set at all.
			if(transform == null)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// A null gameObject leaves the target cleared and unset.
		/// </summary>
		public void SetObject(GameObject gameObject)
		{
            Clear();
            if (gameObject != null)
            {
                SetObject(gameObject.transform);
            }
		}

		public void SetObject(Transform transform)
		{
            Clear();

			this.transform = transform;

            if(this.transform != null)
            {
                isSet = true;
            }
		}

		/// <summary>
		/// A zero size, such as (0,0,0), stores the position but leaves the target unset, so it is
		/// ignored.
		/// </summary>
		public void SetPosition(Vector3 position, Vector3 size)
		{
            Clear();

			this.position = position;
			this.size = size;

            if (size.magnitude > 0.0f)
            {
                isSet = true;
            }
        }

        /// <summary>
        /// Returns a point in GUI-camera world space. Buttons already live in GUI space, so their
        /// position is returned as is. Buildings are projected through the main camera to the
        /// screen and back through the GUI camera. A rectangle's position is first offset by the
        /// map manager's position. A transform with neither component falls through to the stored
        /// position, which Clear set to zero.
        /// </summary>
        public Vector3 GetPosition()
        {
            if (transform != null)
            {
                if (transform.GetComponent<UIButton>() != null)
                {
                    return transform.position;
                }
                else if (transform.GetComponent<BuildingEditBehaviour>() != null)
                {
                    return Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(Camera.main.WorldToScreenPoint(transform.position));
                }
            }

            return Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(Camera.main.WorldToScreenPoint(position + (mapManager != null ? mapManager.position : Vector3.zero)));
        }

        /// <summary>
        /// A BoxCollider is checked before BuildingEditBehaviour, so a building that carries a
        /// collider uses collider size times lossy scale. Otherwise map widths are multiplied by
        /// the ratio of GUI to main camera orthographic sizes to convert them to GUI units. For
        /// example, a GUI size of 384 and a main size of 768 give 0.5, so a 200-wide sprite at
        /// scale 1 becomes 100.
        /// </summary>
        public float GetWidth()
        {
            if (transform != null)
            {
                if (transform.GetComponent<BoxCollider>() != null)
                {
                    Vector3 size = transform.GetComponent<BoxCollider>().size;
                    return size.x * transform.lossyScale.x;
                }
                else if (transform.GetComponent<BuildingEditBehaviour>() != null)
                {
                    if (transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().GetComponent<PackedSprite>() != null)
                    {
                        return transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().GetComponent<PackedSprite>().width * transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().transform.lossyScale.x * (Device.GetCamera(Device.Cameras.Gui).orthographicSize / Camera.main.orthographicSize);
                    }
                }
            }

            return size.x * (Device.GetCamera(Device.Cameras.Gui).orthographicSize / Camera.main.orthographicSize);
        }

        /// <summary>
        /// Same rules as GetWidth, on the y axis.
        /// </summary>
        public float GetHeight()
        {
            if (transform != null)
            {
                if (transform.GetComponent<BoxCollider>() != null)
                {
                    Vector3 size = transform.GetComponent<BoxCollider>().size;
                    return size.y * transform.lossyScale.y;
                }
                else if (transform.GetComponent<BuildingEditBehaviour>() != null)
                {
                    if (transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().GetComponent<PackedSprite>() != null)
                    {
                        return transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().GetComponent<PackedSprite>().height * transform.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().transform.lossyScale.y * (Device.GetCamera(Device.Cameras.Gui).orthographicSize / Camera.main.orthographicSize);
                    }
                }
            }

            return size.y * (Device.GetCamera(Device.Cameras.Gui).orthographicSize / Camera.main.orthographicSize);
        }

        /// <summary>
        /// Map-space position used for the cutscene area highlight. Buildings give their world
        /// position, and rectangles give the stored position plus the map manager offset, with no
        /// camera conversion.
        /// </summary>
        public Vector3 GetPositionReal()
        {
            if (transform != null && transform.GetComponent<BuildingEditBehaviour>() != null)
            {
                return transform.position;
            }

            return position + (mapManager != null ? mapManager.position : Vector3.zero);
        }

        /// <summary>
        /// Raw rectangle size with no camera scaling. It is zero for transform targets because
        /// Clear zeroed it.
        /// </summary>
        public float GetWidthReal()
        {
            return size.x;
        }

        public float GetHeightReal()
        {
            return size.y;
        }
	}

    public const int        HERO_APPEARS_COMMAND = 24;
    public const int        AFTER_SECOND_FIGHT_COMMAND = 91;
    private Cutscene        cutscene;

	/// <summary>
	/// Arrow sprite found as the child "PointAt" of the downloaded cutscene. It stays null until
	/// OnPrefabDownloaded runs, which is why the arrow methods check it.
	/// </summary>
	private Transform       PointAt;

    /// <summary>
    /// topColl, bottomColl, leftColl and rightColl frame the one area that accepts input. blockColl
    /// covers a forbidden area. IsMousePositionAllowed reports a hit on any of the five as not
    /// allowed.
    /// </summary>
    public BoxCollider      topColl;
    public BoxCollider      bottomColl;
    public BoxCollider      leftColl;
    public BoxCollider      rightColl;
    public BoxCollider      blockColl;
    public GameObject       AttackTutorialPrefab;
    public GameObject       SpriteText;

	/// <summary>
	/// Static, so the nested TutorialObject can add its position to rectangle targets. It holds the
	/// edit or attack map manager's transform, is dropped by CleanMapManager when a scene is left,
	/// and is re-acquired by InitMapManager.
	/// </summary>
	private static Transform      mapManager = null;

	/// <summary>
	/// objectToPointAt is what the arrow shows, objectOnlyActive is the only region that accepts
	/// input, and objectToBlock is a region that refuses input. ResetWait clears all three.
	/// </summary>
	TutorialObject          objectToPointAt = new TutorialObject();
    TutorialObject          objectOnlyActive = new TutorialObject();
    TutorialObject          objectToBlock = new TutorialObject();
    /// <summary>
    /// While true, ReadNextCommand reads nothing. It starts true, so reading begins only after some
    /// path such as ResetWait clears it.
    /// </summary>
    bool                    wait = true;

    /// <summary>
    /// Remaining commands. The front entry is next, and each command is removed once it has been
    /// executed.
    /// </summary>
    List<Command>           commands = new List<Command>();

    /// <summary>
    /// When true, UpdateBlock does not release map scrolling. Cutscenes and attack hints set it.
    /// </summary>
    public bool             KeepScreen = false;
    bool                    ignoreOneFrame = false;
    bool                    showArea = false;
    bool                    coloredButtonFading = false;

    private GameObject      attackTutorial;

    /// <summary>
    /// The button or building whose click, selection or upgrade ends the current wait. ResetWait
    /// unsubscribes and nulls both.
    /// </summary>
    private UIButton        buttonWaitingFor = null;
    private BuildingEditBehaviour buildingWaitingFor = null;
    /// <summary>
    /// Number of unit events still needed. UnitSpawned, UnitQueuedTraining and UnitTrained count it
    /// down, and the call that reaches zero ends the wait.
    /// </summary>
    int                     waitForUnits = 0;
    /// <summary>
    /// Count of commands executed, saved through GameManager so that a restart skips them in
    /// OnPrefabDownloaded.
    /// </summary>
    int                     command = 0;
    /// <summary>
    /// Set by cutscene show and hide, cleared by TransitionEnd. While set, ReadNextCommand stops
    /// and keeps input blocked.
    /// </summary>
    bool                    waitForTransitionEnd = false;
	/// <summary>
	/// Follows the map manager's zoom and translation events.
	/// </summary>
	bool                    waitForZoomEnd = false;


    bool                    waitForStartBuild = false;
    bool                    blockAllInput = false;
    bool                    waitForCutscene = false;
    bool                    waitForLevel = false;
    bool                    waitForEndOfFakeAttack = false;
    bool                    waitingForLoadingScreenDisapear = false;

	/// <summary>
	/// Outside the tutorial the engine destroys itself at once. Inside it, input is blocked and
	/// commands wait until the cutscene prefab arrives. The empty root object is handed to the
	/// resource manager, which later calls OnPrefabDownloaded with it and the real prefab. If the
	/// resource manager is not ready, a loading screen is assumed to be showing until the panel
	/// event reports otherwise.
	/// </summary>
	void Start()
	{
        if (GameManager.GetPlayerData() != null && GameManager.GetPlayerData().IsInTutorial())
        {
            waitForCutscene = true;
            blockAllInput = true;

            GameObject root = new GameObject();
            root.transform.parent = transform;
            GameManager.Instance.resourceManager.RegisterSpriteToUpdate(root, "TutorialCutscene", OnPrefabDownloaded);

            if (!GameManager.Instance.resourceManager.IsReady())
            {
                waitingForLoadingScreenDisapear = true;
            }

            LoadingPanel.OnLoadingPanelEvent += OnLoadingPanel;
        }
        else
        {
            Destroy(gameObject);
        }
	}

    void OnDestroy()
    {
        // Removes the handler from the static loading panel event, so a destroyed engine is no
        // longer called.
        LoadingPanel.OnLoadingPanelEvent -= OnLoadingPanel;
    }

    private void OnLoadingPanel(bool shown)
    {
        // While this is true, Update only refreshes the input block and reads no commands.
        waitingForLoadingScreenDisapear = shown;
    }

    /// <summary>
    /// Instantiates the cutscene under this object, moves the shared SpriteText under its TextPanel
    /// child, and destroys the placeholder. The saved command count is then removed from the front
    /// of the list; for example, a saved count of 5 makes the sixth command the next one read. The
    /// saved count must not exceed the list length, since RemoveRange throws otherwise.
    /// waitForCutscene is cleared last, so Update reads nothing before this setup is complete.
    /// </summary>
    public void OnPrefabDownloaded(GameObject oldObj, GameObject newObj)
    {
        cutscene = (Instantiate(newObj) as GameObject).GetComponent<Cutscene>();
        cutscene.transform.parent = this.transform;
        cutscene.transform.localPosition = new Vector3(0.0f, -640.0f, 0.0f);
        PointAt = cutscene.transform.FindChild("PointAt");
        SpriteText.transform.parent = cutscene.transform.FindChild("TextPanel").transform;
        SpriteText.transform.localPosition = new Vector3(0.0f, 12.0f, SpriteText.transform.localPosition.z);
        cutscene.Text = SpriteText.GetComponent<SpriteText>();

        oldObj.transform.parent = null;
        Destroy(oldObj);

        InitMapManager();

        commands = SOLNOZO.Model.WorldStats.GetInstance().GetTurorialCommands();
        command = GameManager.Instance.GetTutorialCommandNumber();
        commands.RemoveRange(0, command);

        waitForCutscene = false;
    }

	/// <summary>
	/// Priority order: while loading, only the colliders are kept current. When the list is empty
	/// and nothing waits, the tutorial ends. When no map manager is known, for example after a
	/// scene change, one is acquired and no commands run this frame. Otherwise commands are read
	/// and the block and arrow are refreshed from the state they left.
	/// </summary>
	void Update () 
	{
        if (waitForCutscene || waitingForLoadingScreenDisapear)
        {
            UpdateBlock();
            return;
        }
        
        if (commands.Count == 0 && wait == false)
        {
            GameManager.Instance.FinishTutorial();
            // DestroyImmediate removes the tutorial camera and this object in the same frame,
            // before CleanMapManager drops the event subscriptions.
            DestroyImmediate(GameObject.Find("Camera Tutorial"));
            DestroyImmediate(gameObject);

            CleanMapManager();
        }
        else if (mapManager == null)
        {
            InitMapManager();
        }
        else
        {
            UpdatePointArrowAccordingToPointingButton();

            // Runs every command that returns true in one frame; the first false ends reading for
            // this frame.
            while (ReadNextCommand()) { }

            UpdateBlock();
            UpdatePointAt();
        }
    }

    /// <summary>
    /// Shows the arrow only while the pointed-at button is enabled, so it disappears whenever the
    /// button is disabled.
    /// </summary>
    private void UpdatePointArrowAccordingToPointingButton()
    {
        if( PointAt != null &&
            objectToPointAt != null && 
            objectToPointAt.IsButton())
        {
            UIButton button = objectToPointAt.transform.GetComponent<UIButton>();
            PointAt.gameObject.SetActive(button.controlIsEnabled);
        }
    }

    /// <summary>
    /// Arguments are the layer, a text key and an optional phase, which defaults to -1. Map
    /// scrolling is locked, and KeepScreen stops UpdateBlock from unlocking it. The prefab is
    /// loaded synchronously into AttackTutorialPrefab and placed under CameraGUI. Input is
    /// unblocked so the click that dismisses the hint can reach the game. ReadNextCommand has
    /// already set wait.
    /// </summary>
    private void PlayAttackHint(Command command)
    {
        int layer = int.Parse(command.args[0]);
        string message = SOLNOZO.Model.LanguageDictionary.Instance.GetText(command.args[1],Device.IsMobile());
        int phase = command.args.Count > 2 ? int.Parse(command.args[2]) : -1;

        KeepScreen = true;
        mapManager.GetComponent<AttackMapManager>().BlockMapScrolling(true);

        bool wasInCache = false;
        GameManager.Instance.resourceManager.GetSynchronouslyBuildingPrefab("AttackTutorial", ref AttackTutorialPrefab, ref wasInCache);

        attackTutorial = Instantiate(AttackTutorialPrefab) as GameObject;
        attackTutorial.transform.parent = GameObject.Find("CameraGUI").transform;

        this.StartSecureCoroutine(attackTutorial.GetComponent<AttackTutorial>().PlaySequence(layer, phase,message), null);
        blockAllInput = false;
    }

    /// <summary>
    /// Runs beside the hint sequence. The attack cursor is captured first. The hint and its caption
    /// are destroyed and wait is cleared on the mouse press. Scrolling stays locked, and the cursor
    /// charge stops, only after the button is released.
    /// </summary>
    IEnumerator WaitToStopAttackHint()
    {
        AttackCursorBehaviour cursor = null;
        GameObject cursorGameObject = GameObject.Find("AttackCursor(Clone)");
        if(cursorGameObject != null)
        {
            cursor = cursorGameObject.GetComponent<AttackCursorBehaviour>();
        }

        AttackMapManager attackMapMan = mapManager.GetComponent<AttackMapManager>();

        while ( ! Input.GetMouseButtonDown(0))
        {
            yield return null;
        }

        Destroy(attackTutorial.GetComponent<AttackTutorial>().Caption.gameObject);
        Destroy(attackTutorial);
        attackMapMan.ShowAttackUI();
        wait = false;
        
        while( ! Input.GetMouseButtonUp(0))
        {
            yield return null;
        }

        KeepScreen = false;
        attackMapMan.BlockMapScrolling(false);

        if(cursor != null)
        {
            cursor.StopCharge();
        }
    }

    /// <summary>
    /// Arguments are the scene id, a text key wrapped in braces, the side ("left" gives -1,
    /// "middle" gives 0, anything else gives 1) and an optional "interactive". An interactive scene
    /// makes the cutscene button the only active target and sets wait until NextCallback. A
    /// non-interactive scene releases that button if an earlier scene had restricted input to it.
    /// </summary>
    private void ShowCutscene(Command command)
    {
        int id = int.Parse(command.args[0]);
        string text = "{" + command.args[1] + "}";
        int pos = command.args[2] == "left" ? -1 : (command.args[2] == "middle" ? 0 : 1);
        bool waitTillNext = command.args.Count > 3 ? command.args[3] == "interactive" : false;

        this.StartSecureCoroutine(cutscene.ShowScene(id, text, pos, waitTillNext, NextCallback), null);

        if(waitTillNext == true)
        {
            objectOnlyActive.SetObject(cutscene.button.transform);
            UpdateBlock();
            wait = true;
        }
        else if(objectOnlyActive.transform == cutscene.button.transform)
        {
            UnblockMouseInput();
        }

        KeepScreen = true;
        // ReadNextCommand stops until TransitionEnd clears this.
        waitForTransitionEnd = true;
    }

    /// <summary>
    /// Drops a restriction to the cutscene button. Passes "dontHideBars" as the first argument and
    /// "dontUnlock" as the second as flags to HideScene.
    /// </summary>
    private void HideCutscene(Command command)
    {
        if (objectOnlyActive.transform == cutscene.button.transform)
        {
            UnblockMouseInput();
        }

        this.StartSecureCoroutine(cutscene.HideScene(NextCallback, (command.args.Count > 0 && command.args[0] == "dontHideBars"), (command.args.Count > 1 && command.args[1] == "dontUnlock")), null);
        KeepScreen = false;
        waitForTransitionEnd = true;
    }

    /// <summary>
    /// Parses with the invariant culture, so "1.5" means one and a half seconds in every locale.
    /// wait stays true for the whole delay.
    /// </summary>
    IEnumerator Delay(Command command)
    {
        wait = true;
        yield return new WaitForSeconds(float.Parse(command.args[0], CultureInfo.InvariantCulture));
        wait = false;
    }

    /// <summary>
    /// Does nothing when the named object or its UIButton is missing. The label is drawn at half
    /// alpha.
    /// </summary>
    private void DisableButton(Command command)
    {
        GameObject obj = GameObject.Find(command.args[0]);
        if (obj != null)
        {
            UIButton button = obj.GetComponent<UIButton>();
            if (button != null)
            {
                button.controlIsEnabled = false;
                button.Color = SOLNOZO.Model.WorldStats.BUTTON_DISABLED;
                button.spriteText.Color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
            }
        }
    }

    private void EnableButton(Command command)
    {
        GameObject obj = GameObject.Find(command.args[0]);
        if (obj != null)
        {
            UIButton button = obj.GetComponent<UIButton>();
            if (button != null)
            {
                button.controlIsEnabled = true;
                button.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                button.spriteText.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
        }
    }

	/// <summary>
	/// Arguments are an object name and "allow". The named object must exist, since its transform
	/// is read without a null check. With "allow", input is restricted to the button and a
	/// FadingSprite pulses it. OneTimeDelegateForButtons removes the fade when the awaited click
	/// arrives.
	/// </summary>
	private void PointButton(Command command)
	{
		objectToPointAt.SetObject(GameObject.Find(command.args[0]).transform);

        if(command.args[1] == "allow")
        {
            objectOnlyActive.SetObject(GameObject.Find(command.args[0]));

            Transform button = GameObject.Find(command.args[0]).transform;
            FadingSprite fadeScript = button.gameObject.AddComponent<FadingSprite>();
            fadeScript.FadeToBlack();
            fadeScript.StartFade();
        }
    }

    /// <summary>
    /// Same as PointButton but with a brown fade. coloredButtonFading makes the click handler stop
    /// the fade instead of restoring the normal colour.
    /// </summary>
    private void PointBrownButton(Command command)
    {
        objectToPointAt.SetObject(GameObject.Find(command.args[0]).transform);

        if (command.args[1] == "allow")
        {
            objectOnlyActive.SetObject(GameObject.Find(command.args[0]));

            Transform button = GameObject.Find(command.args[0]).transform;
            FadingSprite fadeScript = button.gameObject.AddComponent<FadingSprite>();
            fadeScript.FadeBrownButton();
            fadeScript.StartFade();

            coloredButtonFading = true;
        }
    }

	/// <summary>
	/// Arguments are the building name, cursor x and y, zoom, and "allow". The fade goes on the
	/// building's prefab object, where SelectBuilding later removes it. A zoom of zero or more
	/// zooms the camera, and a negative zoom only translates it.
	/// </summary>
	private void PointBuilding(Command command)
	{
		Vector3	cursorPosition = new Vector3(float.Parse(command.args[1], CultureInfo.InvariantCulture), float.Parse(command.args[2], CultureInfo.InvariantCulture), 0.0f);
		float zoom = float.Parse(command.args[3], CultureInfo.InvariantCulture);
		Transform building = GameObject.Find(command.args[0]).transform;
	
		FadingSprite fadeScript = building.gameObject.GetComponent<BuildingEditBehaviour>().GetBuildingPrefabObject().AddComponent<FadingSprite>();
		fadeScript.FadeToBlack();
		fadeScript.StartFade();

		objectToPointAt.SetObject(building);

        if (zoom >= 0.0f)
        {
            this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().ZoomToPosition(building.transform.localPosition, cursorPosition, zoom), null);
        }
        else
        {
            this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().TranslateToPosition(building.transform.localPosition, cursorPosition), null);
        }

        if(command.args[4] == "allow")
        {
            objectOnlyActive.SetObject(building);
        }
    }

    /// <summary>
    /// Needs eight arguments: rectangle x, y, width and height, cursor x and y, zoom, and "allow"
    /// at the last index. A zero size leaves the pointer unset.
    /// </summary>
    private void PointPosition(Command command)
    {
        Vector3 position = new Vector3(float.Parse(command.args[0], CultureInfo.InvariantCulture), float.Parse(command.args[1], CultureInfo.InvariantCulture), 0.0f);
        Vector3 size = new Vector3(float.Parse(command.args[2], CultureInfo.InvariantCulture), float.Parse(command.args[3], CultureInfo.InvariantCulture), 0.0f);
        Vector3 cursorPosition = new Vector3(float.Parse(command.args[4], CultureInfo.InvariantCulture), float.Parse(command.args[5], CultureInfo.InvariantCulture), 0.0f);
        float zoom = float.Parse(command.args[6], CultureInfo.InvariantCulture);

        objectToPointAt.SetPosition(position, size);

        if (zoom >= 0)
        {
            this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().ZoomToPosition(position, cursorPosition, zoom), null);
        }
        else
        {
            this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().TranslateToPosition(position, cursorPosition), null);
        }

        if (command.args[7] == "allow")
        {
            objectOnlyActive.SetPosition(position, size);
        }
    }

    /// <summary>
    /// The threshold here is zoom greater than -1, not zero or more as in the pointing commands.
    /// For example, -0.5 zooms here but would only translate in PointBuilding.
    /// </summary>
    private void Zoom(Command command)
    {
        Vector3 center = new Vector3(float.Parse(command.args[0], CultureInfo.InvariantCulture), float.Parse(command.args[1], CultureInfo.InvariantCulture), 0.0f);
        Vector3 cursorPosition = new Vector3(float.Parse(command.args[2], CultureInfo.InvariantCulture), float.Parse(command.args[3], CultureInfo.InvariantCulture), 0.0f);
        float zoom = float.Parse(command.args[4], CultureInfo.InvariantCulture);

		if(zoom > -1)
		{
        	this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().ZoomToPosition(center, cursorPosition, zoom), null);
		}
		else
		{
        	this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().TranslateToPosition(center, cursorPosition), null);
		}
    }

	/// <summary>
	/// "none" releases the current selection. Any other value names a building, which the camera
	/// moves to before the EditMapManager selects it.
	/// </summary>
	private void SelectBuilding(Command command)
	{
		if(command.args[0] == "none")
		{
			mapManager.GetComponent<EditMapManager>().ReleaseBuilding();
		}
		else
		{
			Transform building = GameObject.Find(command.args[0]).transform;
			Vector3	cursorPosition = new Vector3(float.Parse(command.args[1], CultureInfo.InvariantCulture), float.Parse(command.args[2], CultureInfo.InvariantCulture), 0.0f);
			float zoom = float.Parse(command.args[3], CultureInfo.InvariantCulture);

			if (zoom >= 0.0f)
			{
				this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().ZoomToPosition(building.transform.localPosition, cursorPosition, float.Parse(command.args[3], CultureInfo.InvariantCulture)), null);
			}
			else
			{
                this.StartSecureCoroutine(mapManager.GetComponent<MapManager>().TranslateToPosition(building.transform.localPosition, cursorPosition), null);
            }

			mapManager.GetComponent<EditMapManager>().SelectSpecificBuilding(building.GetComponent<BuildingEditBehaviour>());
		}
	}

	/// <summary>
	/// A missing object leaves objectToBlock cleared and unset.
	/// </summary>
	void Block(Command command)
	{
		objectToBlock.SetObject(GameObject.Find(command.args[0]));
	}

	void HidePointAt()
	{
        if (PointAt != null)
        {
            PointAt.GetComponent<PackedSprite>().Hide(true);
        }
	}

    /// <summary>
    /// Sets wait, then the first argument chooses what will clear it. The startBuild check stands
    /// apart from the chain below, so that value also reaches the final else and is looked up as an
    /// object name.
    /// </summary>
    void Wait(Command command)
    {
		wait = true;	

		if(command.args[0] == "startBuild")
		{
			blockAllInput = false;
			waitForStartBuild = true;
		}

		// The wait ends through EndOfBattle.
		if(command.args[0] == "battle")
		{
			blockAllInput = false;
		}
		else if(command.args[0] == "level")
		{
			blockAllInput = false;
			waitForLevel = true;

			CleanMapManager();
		}
		else if(command.args[0] == "upgrade")
		{
			GameObject building = GameObject.Find(command.args[1]);
			if (building != null && building.GetComponent<BuildingEditBehaviour>())
			{
                buildingWaitingFor = building.GetComponent<BuildingEditBehaviour>();

                buildingWaitingFor.GetBuildingData().BuildingBuiltEvent += BuildingUpgraded;
			}
        }
        else if (command.args[0] == "unit")
        {
            waitForUnits = int.Parse(command.args[1]);
        }
        else if (command.args[0] == "queueTrain")
        {
            waitForUnits = int.Parse(command.args[1]);

            waitForUnits -= GameManager.GetPlayerData().GetTotalTrainingQueueSpaceUsage() + GameManager.GetPlayerData().GetTotalTroopsCount();
            if (waitForUnits <= 0)
            {
                waitForUnits = 0;
                wait = false;
                return;
            }
        }
        else if(command.args[0] == "train")
        {
            waitForUnits = int.Parse(command.args[1]);

            waitForUnits -= GameManager.GetPlayerData().GetTotalTroopsCount();
            if (waitForUnits <= 0)
            {
                waitForUnits = 0;
                wait = false;
                return;
            }

            GameManager.GetPlayerData().TroopTrainedEvent -= UnitTrained;
            GameManager.GetPlayerData().TroopTrainedEvent += UnitTrained;
        }
        else if (command.args[0] == "levelUpPopup")
        {
            wait = false;

            foreach (Hero hero in GameManager.GetPlayerData().heroes)
            {
                if (hero.HasLeveledRecently())
                {
                    blockAllInput = false;
                    wait = true;
                    GenericPopupBehaviour.GetPopup("Hero LevelUp Popup").GetComponent<HeroLevelUpPopupBehaviour>().Display(hero);

                    hero.ResetLevelUpFlag();
                }
            }
        }
        else
		{
			// Any other value names an object. A button ends the wait through its one-time
			// delegate, and a building ends it through SelectBuilding. A name that is not found
			// leaves wait set until another path calls ResetWait.
			GameObject gObj = GameObject.Find(command.args[0]);
			if(gObj != null)
			{
				if(gObj.GetComponent<UIButton>())
				{
					UIButton button = gObj.GetComponent<UIButton>();
					button.AddValueChangedDelegate(OneTimeDelegateForButtons);
					buttonWaitingFor = button;
				}
				else if(gObj.GetComponent<BuildingEditBehaviour>())
				{
					buildingWaitingFor = gObj.GetComponent<BuildingEditBehaviour>();
				}
			}
		}
	}

	/// <summary>
	/// Four or more arguments describe a rectangle, and a fifth "showArea" argument makes
	/// UpdateBlock highlight it in the cutscene. Fewer arguments name an object. A missing object
	/// keeps the previous restriction.
	/// </summary>
	void AllowInputFor(Command command)
	{
        if (command.args.Count > 3)
        {
            Vector3 position = new Vector3(float.Parse(command.args[0], CultureInfo.InvariantCulture), float.Parse(command.args[1], CultureInfo.InvariantCulture), 0.0f);
            Vector3 size = new Vector3(float.Parse(command.args[2], CultureInfo.InvariantCulture), float.Parse(command.args[3], CultureInfo.InvariantCulture), 0.0f);
			objectOnlyActive.SetPosition(position, size);

            if (command.args.Count > 4 && command.args[4] == "showArea")
            {
                showArea = true;
            }
        }
        else
        {
            if (GameObject.Find(command.args[0]) != null)
            {
                objectOnlyActive.SetObject(GameObject.Find(command.args[0]));
            }
        }
    }

    void ClosePanel()
    {
        GameManager.Instance.notificationManager.ClosePanel(false);
    }

    /// <summary>
    /// Arguments are x, y, amount and type. Each troop is stored first, and only troops for which
    /// StoreTroop returns a building are instantiated at the position.
    /// </summary>
    void SpawnTroops(Command command)
    {
        Vector3 position = new Vector3(float.Parse(command.args[0], CultureInfo.InvariantCulture), float.Parse(command.args[1], CultureInfo.InvariantCulture), 0.0f);
        int amount = int.Parse(command.args[2]);
        int type = int.Parse(command.args[3]);
        
        for (int i = 0; i < amount; i++)
        {
            Troop t = new Troop(type);
            Building building = GameManager.GetPlayerData().StoreTroop(t, false);
            
            if (building != null)
            {
                ImportantGameObjectHolder.editMapManager.InstanciateTroop(t, building, position);
            }
        }
    }

    void PreloadTroops(Command command)
    {
        int type = int.Parse(command.args[0]);

        GameManager.Instance.resourceManager.PreloadUnitPrefab(type);
    }

    /// <summary>
    /// While waitForEndOfFakeAttack is set, ResetWait ignores every call until EndOfFakeAttack
    /// arrives.
    /// </summary>
    void StartDefendMode()
    {
        this.StartSecureCoroutine(ImportantGameObjectHolder.editMapManager.StartDefendMode(), null);
        waitForEndOfFakeAttack = true;
        wait = true;
    }

    void ScrollList(Command command)
    {
        GameObject list = GameObject.Find(command.args[0]);
        if (list != null)
        {
            if (list.GetComponent<UIScrollList>())
            {
                list.GetComponent<UIScrollList>().ScrollToItem(int.Parse(command.args[1]), 0.50f);
            }
        }
    }

    /// <summary>
    /// ReadNextCommand returns true after this command, but the wait set here stops the next read.
    /// The map manager is dropped before the scene changes.
    /// </summary>
    void LoadMission(Command command)
    {
        wait = true;
        CleanMapManager();
        MapManager.FadeBlackBackground(-1, 1.0f, 0.4f, -1.0f, -1.0f, 1, true, "{loading} ");
        this.StartSecureCoroutine(GameManager.Instance.LoadAttackModeSceneForMissionWithDelay(int.Parse(command.args[0])), null);
    }

    void ClearUnits()
    {
        // Releases troops until ReleaseTroop returns null.
        while (GameManager.GetPlayerData().ReleaseTroop(-1) != null) { }
    }

    /// <summary>
    /// Returning true lets Update read the next command in the same frame, and false ends reading
    /// for the frame. The gates are checked in order: the skipped frame, a camera move, a cutscene
    /// transition, then wait. During a camera move, cutscene commands still run so dialogue can
    /// appear while the camera travels. The counter is saved before the command executes, so a
    /// restart resumes after it.
    /// </summary>
    private bool ReadNextCommand()
    {
        if (ignoreOneFrame == true)
        {
            ignoreOneFrame = false;
            return false;
        }

        if (waitForZoomEnd == true && commands.Count > 0 && commands[0].command != "cutscene" && commands[0].command != "hidecutscene")
        {
            blockAllInput = true;
            return false;
        }

        if (waitForTransitionEnd == true)
        {
            blockAllInput = true;
            return false;
        }

        if (wait == true)
        {
            return false;
        }

        blockAllInput = true;

        if (commands.Count > 0)
        {
            command++;
            GameManager.Instance.SetTutorialCommandNumber(command);

            if (commands[0].command == "cutscene")
            {
                ShowCutscene(commands[0]);
                commands.RemoveAt(0);

                return false;
            }
            else if (commands[0].command == "hidecutscene")
            {
                HideCutscene(commands[0]);
                commands.RemoveAt(0);

                // Returning true is harmless, because HideCutscene set waitForTransitionEnd and
                // the next call stops at that gate.
                return true;
            }
            else if (commands[0].command == "delay")
            {
                this.StartSecureCoroutine(Delay(commands[0]), null);
                commands.RemoveAt(0);

                return false;
            }
            else if (commands[0].command == "disable_button")
            {
                DisableButton(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "enable_button")
            {
                EnableButton(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "point_button")
            {
                PointButton(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "point_brown_button")
            {
                PointBrownButton(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "point_building")
            {
                PointBuilding(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "point_position")
            {
                PointPosition(commands[0]);
                commands.RemoveAt(0);
                
                return true;
            }
            else if (commands[0].command == "wait")
            {
                Wait(commands[0]);
                commands.RemoveAt(0);

                return false;
            }
            else if (commands[0].command == "block")
            {
                Block(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "load")
            {
                LoadMission(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "zoom")
            {
                Zoom(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "list")
            {
                ScrollList(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "select")
            {
                SelectBuilding(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "clearunits")
            {
                ClearUnits();
                commands.RemoveAt(0);
                return true;
            }
            else if (commands[0].command == "allow")
            {
                AllowInputFor(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "closePanel")
            {
                ClosePanel();
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "spawnTroops")
            {
                SpawnTroops(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "preloadTroops")
            {
                PreloadTroops(commands[0]);
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "fakeAttack")
            {
                StartDefendMode();
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "showAchievementArrow")
            {
                ImportantGameObjectHolder.editUIManager.ShowAchievementArrow();
                commands.RemoveAt(0);

                return true;
            }
            else if (commands[0].command == "attackHint")
            {
                // Set before the hint starts; WaitToStopAttackHint clears it on the dismissing
                // click.
                wait = true;

                PlayAttackHint(commands[0]);
                this.StartSecureCoroutine(WaitToStopAttackHint(), null);
                commands.RemoveAt(0);

                return false;
            }
            else
            {
                // Unknown names, including the empty name from a blank script line, are dropped
                // without effect, and reading stops for this frame.
                commands.RemoveAt(0);
            }
        }
        else
        {
            // An empty list lifts the full block.
            blockAllInput = false;
        }

        return false;
    }

    /// <summary>
    /// The path must name an existing TextAsset, since its text is read without a null check.
    /// </summary>
    public static List<Command> LoadFromResource(string path)
    {
        TextAsset asset = Resources.Load( path ) as TextAsset;
        return Load(asset.text);
    }
    
    /// <summary>
    /// Each line holds one command: a name and then tab-separated arguments. Carriage returns are
    /// stripped, so CRLF files parse the same. A line that starts with "mobile" is skipped off
    /// mobile, and on mobile that marker is dropped. Empty fields are skipped, so
    /// "point_button\t\tBtn\tallow" gives the name point_button with the arguments Btn and allow.
    /// </summary>
    public static List<Command> Load(string text)
    {
        List<Command> commands = new List<Command>();

        string[] lines = text.Replace("\r", string.Empty).Split('\n');
        foreach (string line in lines)
        {
            string[] sublines = line.Split('\t');

            int idx = 0;
            if(sublines != null && sublines[0].Equals("mobile"))
            {
                if(!Device.IsMobile())
                {
                    continue;
                }

                ++idx;
            }

            Command command = new Command();

            if (sublines != null)
            {
                command.command = sublines[idx];

                for (int i = idx + 1; i < sublines.Length; i++)
                {
                    if (sublines[i].Length > 0)
                    {
                        command.args.Add(sublines[i]);
                    }
                }
            }

            commands.Add(command);
        }

        return commands;
    }

    /// <summary>
    /// Casts a ray from the GUI camera at the mouse. A hit on any tutorial collider is refused. A
    /// hit elsewhere, or no hit, is allowed. Deactivated colliders are not hit, so only the ones
    /// UpdateBlock enabled take effect.
    /// </summary>
    public bool IsMousePositionAllowed()
    {
        Ray ray = Device.GetCamera(Device.Cameras.Gui).ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        
        if (Physics.Raycast(ray, out hit ))
        {
            if (hit.collider != rightColl && hit.collider != leftColl && hit.collider != topColl && hit.collider != bottomColl && hit.collider != blockColl)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    private void UnblockMouseInput()
    {
        objectOnlyActive.Clear();
        UpdateBlock();
    }

	void UpdatePointAt()
	{
		if(objectToPointAt.IsSet() == true)
		{
			SetPointAt(objectToPointAt);
		}
		else
		{
			HidePointAt();
		}
	}

	/// <summary>
	/// Rebuilds the block from scratch on each call, starting with everything off and scrolling
	/// free unless KeepScreen is set. A target restriction applies when no zoom or transition is
	/// running, or when blockAllInput is false. objectOnlyActive takes precedence over
	/// objectToBlock. If neither applies and blockAllInput is set, the whole screen is blocked.
	/// </summary>
	void UpdateBlock()
	{
		DisableColliders();
		DisableBlockArea();
        if (mapManager != null && KeepScreen == false)
        {
            mapManager.GetComponent<MapManager>().BlockMapScrolling(false);
        }

        if ((waitForZoomEnd == false && waitForTransitionEnd == false) || blockAllInput == false)
		{
            if (objectOnlyActive.IsSet() == true)
            {
                EnableColliders();

                Vector3 position;
                float width;
                float height;

                position = objectOnlyActive.GetPosition();
                // Half-extents cover the target exactly for buttons and rectangles, with a little
                // margin for buildings. For example, a building 200 wide gets 120 on each side of
                // its centre.
                if (objectOnlyActive.IsButton())
                {
                    width = objectOnlyActive.GetWidth() * 0.5f;
                    height = objectOnlyActive.GetHeight() * 0.5f;
                }
                else if (objectOnlyActive.IsBuilding())
                {
                    width = objectOnlyActive.GetWidth() * 0.6f;
                    height = objectOnlyActive.GetHeight() * 0.6f;
                }
                else
                {
                    width = objectOnlyActive.GetWidth() * 0.5f;
                    height = objectOnlyActive.GetHeight() * 0.5f;
                }

                AdjustColliders(position.x - width, position.x + width, position.y + height, position.y - height);

                if (showArea)
                {
                    position = objectOnlyActive.GetPositionReal();
                    width = objectOnlyActive.GetWidthReal();
                    height = objectOnlyActive.GetHeightReal();

                    cutscene.SetAreaSizePosition(width, height, position.x, position.y);
                }

                // The map cannot scroll while input is restricted to a target, so the target stays
                // under the opening.
                if (mapManager != null)
                {
                    mapManager.GetComponent<MapManager>().BlockMapScrolling(true);
                }
                return;
            }
			else if (objectToBlock.IsSet() == true)
			{
				EnableBlockArea();
				
				Vector3 position = objectToBlock.GetPosition();
				float width = objectToBlock.GetWidth() * 0.6f;
				float height = objectToBlock.GetHeight() * 0.6f;

				BlockArea (position.x - width, position.x + width, position.y + height, position.y - height);
				return;
			}
		}

		if (blockAllInput == true)
		{
			EnableColliders();
			
			// The opening shrinks to the bottom-left screen corner, so no point is left between
			// the four colliders.
			Vector3 position = Device.GetCamera(Device.Cameras.Gui).ScreenToWorldPoint(new Vector3(0.0f, 0.0f, 0.0f));
			
			AdjustColliders(position.x, position.x, position.y, position.y);
		}
	}

	void DisableColliders()
	{
		leftColl.gameObject.SetActive(false);
		rightColl.gameObject.SetActive(false);
		topColl.gameObject.SetActive(false);
		bottomColl.gameObject.SetActive(false);
	}

	void EnableColliders()
	{
		leftColl.gameObject.SetActive(true);
		rightColl.gameObject.SetActive(true);
		topColl.gameObject.SetActive(true);
		bottomColl.gameObject.SetActive(true);
	}

	void DisableBlockArea()
	{
		blockColl.gameObject.SetActive(false);
	}

    void EnableBlockArea()
    {
        blockColl.gameObject.SetActive(true);
    }

    /// <summary>
    /// Each collider is offset by half its own size, so its inner edge sits exactly on the given
    /// bound. For example, left = 100 with a collider 2000 wide puts its centre at -900 and its
    /// right edge at 100. Each collider moves on one axis only.
    /// </summary>
    void AdjustColliders(float left, float right, float top, float bottom)
    {
        leftColl.transform.position = new Vector3(left - leftColl.size.x * 0.5f, leftColl.transform.position.y, leftColl.transform.position.z);
        rightColl.transform.position = new Vector3(right + rightColl.size.x * 0.5f, rightColl.transform.position.y, rightColl.transform.position.z);
        topColl.transform.position = new Vector3(topColl.transform.position.x, top + topColl.size.y * 0.5f, topColl.transform.position.z);
        bottomColl.transform.position = new Vector3(bottomColl.transform.position.x, bottom - bottomColl.size.y * 0.5f, bottomColl.transform.position.z);
    }

	/// <summary>
	/// The size is 1.2 times the area, but the top-left corner is pinned at (left, top), so the
	/// extra extends only right and down. For example, left 0 and right 100 give a width of 120
	/// spanning 0 to 120.
	/// </summary>
	void BlockArea(float left, float right, float top, float bottom)
	{
        blockColl.size = new Vector3(Mathf.Abs(left - right) * 1.2f, Mathf.Abs(top - bottom) * 1.2f, 0.0f);
		blockColl.transform.position = new Vector3(left + blockColl.size.x * 0.5f, top - blockColl.size.y * 0.5f, blockColl.transform.position.z);
	}

	void BlockScreen()
	{
		// Covers a 1920 by 1080 area centred at the origin.
		blockColl.size = new Vector3(1920.0f, 1080.0f, 0.0f);
		blockColl.transform.position = Vector3.zero;
	}

	void SetPointAt(TutorialObject objectToPointAt)
	{
        // The target's screen position picks the side of the target the arrow is placed on.
        Vector3 screenPos = Device.GetCamera(Device.Cameras.Gui).WorldToScreenPoint(objectToPointAt.GetPosition());
		Vector3 bubblePos;

        Vector3 position = objectToPointAt.GetPosition();
        bubblePos = new Vector3(position.x, objectToPointAt.GetPosition().y, PointAt.position.z);
		// Buildings get an extra offset of 25 units on each axis before the side offsets are
		// applied.
		bubblePos += objectToPointAt.IsBuilding() == true ? new Vector3(25.0f, 25.0f, 0.0f) : Vector3.zero;

		//Place point arrow in opposite positions, in order to maintain it inside the screen
		if(screenPos.x > Device.GetCamera(Device.Cameras.Gui).pixelWidth * 0.25f)
		{
			// The offset is half the arrow sprite plus half the target width, or 0.4 of the width
			// for buttons. For example, with pixelWidth 1024, a target at x 600 is past 256, so
			// the arrow goes to its left.
			bubblePos.x -= PointAt.GetComponent<PackedSprite>().width * PointAt.transform.lossyScale.x * 0.5f + objectToPointAt.GetWidth() * (objectToPointAt.IsButton() == false ? 0.5f : 0.4f);
		}
		else
		{
			bubblePos.x += PointAt.GetComponent<PackedSprite>().width * PointAt.transform.lossyScale.x * 0.5f + objectToPointAt.GetWidth() * (objectToPointAt.IsButton() == false ? 0.5f : 0.4f);
		}
		if(screenPos.y > Device.GetCamera(Device.Cameras.Gui).pixelHeight * 0.25f)
		{
			bubblePos.y -= PointAt.GetComponent<PackedSprite>().height * PointAt.transform.lossyScale.y * 0.5f + objectToPointAt.GetHeight() * (objectToPointAt.IsButton() == false ? 0.5f : 0.4f);
		}
		else
		{
			bubblePos.y += PointAt.GetComponent<PackedSprite>().height * PointAt.transform.lossyScale.y * 0.5f + objectToPointAt.GetHeight() * (objectToPointAt.IsButton() == false ? 0.5f : 0.4f);
		}
        
		PointAt.position = bubblePos;
        // Rotates the arrow so that its up axis points from its new position towards the target.
        PointAt.localEulerAngles = Quaternion.FromToRotation(Vector3.up, (objectToPointAt.GetPosition() - PointAt.position).normalized).eulerAngles;

        PointAt.GetComponent<PackedSprite>().Hide(false);
		// BringIn runs only when the panel is not already transitioning, so calling this every
		// frame does not restart the animation.
		if (PointAt.GetComponent<UIPanel>().IsTransitioning == false)
		{
			PointAt.GetComponent<UIPanel>().BringIn();
		}
	}

    /// <summary>
    /// Unsubscribes before forgetting the manager, so the old map manager stops calling the zoom
    /// handlers.
    /// </summary>
    private void CleanMapManager()
    {
        if (mapManager != null)
        {
            mapManager.GetComponent<MapManager>().ZoomTranslationStartedEvent -= OnZoomOrTranslationStartedHandler;
            mapManager.GetComponent<MapManager>().ZoomTranslationFinishedEvent -= OnZoomOrTranslationFinishedHandler;
            mapManager = null;
        }
    }

    /// <summary>
    /// Cleans first, so handlers are never subscribed twice. The edit map manager is preferred over
    /// the attack one.
    /// </summary>
    private void InitMapManager()
    {
        CleanMapManager();

        if (ImportantGameObjectHolder.editMapManager != null)
        {
            mapManager = ImportantGameObjectHolder.editMapManager.transform;
        }
        else if (ImportantGameObjectHolder.attackMapManager != null)
        {
            mapManager = ImportantGameObjectHolder.attackMapManager.transform;
        }

        if (mapManager != null)
        {
            mapManager.GetComponent<MapManager>().ZoomTranslationStartedEvent += OnZoomOrTranslationStartedHandler;
            mapManager.GetComponent<MapManager>().ZoomTranslationFinishedEvent += OnZoomOrTranslationFinishedHandler;
        }
    }

	public void StartBuilding()
	{
		// Ends the wait only for a "startBuild" wait.
		if(waitForStartBuild == true)
		{
			ResetWait();
		}
	}

    public void EndOfBattle()
    {
        ResetWait();
    }

	/// <summary>
	/// Called by the cutscene when a scene is shown or hidden. It clears wait only if TransitionEnd
	/// has already cleared waitForTransitionEnd.
	/// </summary>
	void NextCallback(object obj)
	{
        if (cutscene.button.GetComponent<FadingSprite>() != null)
        {
            Destroy(cutscene.button.GetComponent<FadingSprite>());
        }

		if(waitForTransitionEnd == false)
		{
			ResetWait();
		}
	}

	/// <summary>
	/// Ignores every button but the awaited one. ResetWait removes this delegate, so it fires once
	/// per wait.
	/// </summary>
	public void OneTimeDelegateForButtons(IUIObject button)
	{
		if(buttonWaitingFor == (UIButton)button)
		{
            if (buttonWaitingFor.gameObject.GetComponent<FadingSprite>() != null)
            {
                //stop in a bright state only if it's not brown fading
                if(coloredButtonFading == false)
                {
                    buttonWaitingFor.gameObject.GetComponent<FadingSprite>().StopToNormal();
                }
                else
                {
                    buttonWaitingFor.gameObject.GetComponent<FadingSprite>().StopFade();
                    coloredButtonFading = false;
                }
                Destroy(buttonWaitingFor.gameObject.GetComponent<FadingSprite>());
            }

			ResetWait();
		}
	}

	/// <summary>
	/// Reacts only to scene indices 1 and 2. waitForLevel must be cleared before ResetWait, which
	/// returns early while it is set.
	/// </summary>
	void OnLevelWasLoaded(int level) 
	{
		if(level > 0 && level < 3)
		{
			waitForLevel = false;

			InitMapManager();
			ResetWait();
        }
    }

	public void SelectBuilding(BuildingEditBehaviour building)
	{
		// Only the awaited building counts. Its fade is restored to normal and removed.
		if(buildingWaitingFor == building)
		{
            if (buildingWaitingFor.GetBuildingPrefabObject().GetComponent<FadingSprite>() != null)
			{
				buildingWaitingFor.GetBuildingPrefabObject().GetComponent<FadingSprite>().StopToNormal();
                Destroy(buildingWaitingFor.GetBuildingPrefabObject().GetComponent<FadingSprite>());
			}

			ResetWait();

			//Ignore a frame to prevent the Cutscene from registering a click right after this
			ignoreOneFrame = true;
		}
	}

    public void UnitSpawned()
    {
        // Calls after the count reaches zero are ignored. For example, a count of 3 ends the wait
        // on the third call.
        if (waitForUnits > 0)
        {
            waitForUnits--;

            if (waitForUnits == 0)
            {
                ResetWait();
            }
        }
    }

    public void UnitQueuedTraining()
    {
        if (waitForUnits > 0)
        {
            waitForUnits--;

            // Also stops the fade on TrainUnit0 and clears the training panel's hold-mouse state,
            // if they exist.
            if (waitForUnits == 0)
            {
                if (GameObject.Find("TrainUnit0") != null)
                {
                    GameObject.Find("TrainUnit0").GetComponent<FadingSprite>().StopToNormal();
                    Destroy(GameObject.Find("TrainUnit0").GetComponent<FadingSprite>());
                }

                if (GenericPopupBehaviour.GetPopup("Training Panel") != null)
                {
                    TrainingPopupBehaviour panel = GenericPopupBehaviour.GetPopup("Training Panel").GetComponent<TrainingPopupBehaviour>();
					panel.ClearHoldMouseInfo();
                }

                ResetWait();
            }
        }
    }

    public void UnitTrained(Building trainingCamp, Building finalContainer, Troop troop)
    {
		// Subscribed only by a "train" wait and unsubscribed in ResetWait.
		if(waitForUnits > 0)
		{
			waitForUnits--;

			if(waitForUnits == 0)
			{
				ResetWait();
			}
		}
    }

    /// <summary>
    /// Any built event from the subscribed building ends the wait.
    /// </summary>
    public void BuildingUpgraded(Building buildingBuilt)
    {
        ResetWait();
    }

	public void OnZoomOrTranslationStartedHandler()
	{
		waitForZoomEnd = true;
	}

	public void OnZoomOrTranslationFinishedHandler()
	{
		waitForZoomEnd = false;
    }

    /// <summary>
    /// Clears only the transition gate. Ending the wait is left to NextCallback and the other
    /// handlers.
    /// </summary>
    public void TransitionEnd()
    {
        waitForTransitionEnd = false;
    }

    public void EndOfFakeAttack()
    {
        // The flag is cleared first, since ResetWait ignores calls while it is set.
        if (waitForEndOfFakeAttack)
        {
            waitForEndOfFakeAttack = false;
            ResetWait();
        }
    }

    public void LevelUpPopupClosed()
    {
        ResetWait();
    }

	/// <summary>
	/// Does nothing while a level load or fake attack is pending. Otherwise it clears wait, the
	/// arrow, the area highlight and all three targets, and removes the button, building and
	/// training subscriptions. It then blocks all input until the next command changes that, and
	/// rebuilds the colliders.
	/// </summary>
	void ResetWait()
	{
        if (waitForLevel)
        {
            return;
        }

        if (waitForEndOfFakeAttack)
        {
            return;
        }

        wait = false;

        showArea = false;

        if (cutscene != null)
        {
            cutscene.SetAreaSizePosition(0.0f, 0.0f, 0.0f, 0.0f);
        }

        HidePointAt();

        if (objectToPointAt != null)
        {
            objectToPointAt.Clear();
        }

        if (objectOnlyActive != null)
        {
            objectOnlyActive.Clear();
        }

        if (objectToBlock != null)
        {
            objectToBlock.Clear();
        }

        if (buttonWaitingFor != null)
        {
            buttonWaitingFor.RemoveValueChangedDelegate(OneTimeDelegateForButtons);
            buttonWaitingFor = null;
        }

        if (buildingWaitingFor != null)
        {
            buildingWaitingFor.GetBuildingData().BuildingBuiltEvent -= BuildingUpgraded;
            buildingWaitingFor = null;
        }

        if (GameManager.Instance != null)
        {
            GameManager.GetPlayerData().TroopTrainedEvent -= UnitTrained;
        }

        blockAllInput = true;
		waitForStartBuild = false;
        UpdateBlock();
    }
}
