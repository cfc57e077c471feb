using UnityEngine;
using System.Collections;
using SOLNOZO.Model;

public class ItemCraftPopupBehaviour : GenericPopupBehaviour
{
    public GameObject[] Stones;
    /// <summary>
    /// Stone indices that the nearest-stone search in hammerBash never picks, checked through
    /// isBlocked.
    /// </summary>
    public int[] hardStones;
	public GameObject Hammer;
	public GameObject HammerContainer;
	public GameObject StageText;
	public GameObject ItemIcon;
	public GameObject ItemShadow;
    public GameObject ItemShining;
	public PackedSprite FrameLeft;
	public PackedSprite FrameRight;
	public GameObject[] StageButton;
    public GameObject StarContainer;
    public GameObject[] Stars;
    public Camera MyCamera;
    public BoxCollider ClickCollider;
    public ItemCraftMenuPopupBehaviour ItemCraftMenuPopup;

    [SerializeField] private GameObject m_ArtifactIcon;
    [SerializeField] private GameObject m_ArtifactShadow;

    [SerializeField] private PackedSprite m_TitleBanner;

	private Vector3 m_hammerPosition = new Vector3(0,0,0);
	/// <summary>
	/// Spring factor in Update: each frame the hammer's tilt is pulled back toward zero by this
	/// share of the current angle.
	/// </summary>
	public float Inertion = 0.17f;
	private State m_state;
	private bool m_isGemCrafting;
	private int m_stage;
	private Item m_item;
	private Item m_fakeItem;
    private Hero m_currentHero;
    private Artifact m_artifact;
    private Artifact m_fakeArtifact;
	/// <summary>
	/// Marks the stones knocked off in the current stage. Its count decides when hammerBash calls
	/// reviveShield (at 3). It is cleared again by FinalizeDisplay and reviveShield.
	/// </summary>
	private bool[] hiddenStones;
	/// <summary>
	/// Stone start positions, cached once on the first FinalizeDisplay and used to put the stones
	/// back after each stage.
	/// </summary>
	private Vector3[] stoneStartPosition;
    /// <summary>
    /// True while a hammerBash coroutine runs. OnMouseClick uses it to queue clicks instead of
    /// starting overlapping bashes.
    /// </summary>
    private bool hammerBashActive;
	private const int BASHES = 3;
	private const int STAGES = 4;

	private readonly int[] BASH_SOUNDS = {23, 24, 112};
	private readonly int DESTROY_SOUND = 75;
	private readonly int TEXT_APPEAR_SOUND = 5;
	private readonly int TEXT_EXIT_SOUND = 79;
	private readonly int WIN_SOUND = 104;
	private readonly int[] LOSE_SOUND = {6, 7, 8};

	private readonly Color SHIELD_ARTIFACT_COLOR = new Color(1, 0.6784314f, 0.6901961f);
    /// <summary>
    /// Hammer position used before the first Display and after Close, so the hammer is parked until
    /// Update moves it to the pointer.
    /// </summary>
    private readonly Vector3 HAMMER_RESET_POSITION = new Vector3(0.0f, 1500.0f, -4.0f);

    private enum State
    {
        HeroItem,
        Artifact
    }
	
	private int cStack;
	/// <summary>
	/// Count of queued clicks. Setting it also sets the animation speed: 1700 while clicks are
	/// queued, 3 otherwise. That speed also feeds shakeIt, for example a duration of 1/3 ≈ 0.33 s
	/// at rest.
	/// </summary>
	private int ClickStack{
		set{
			cStack = value;
			if(cStack > 0){
				v = 1700f;
			} else {
				v = 3f;
			}
			AnimationManager.Speed = v;
		}
		get{
			return cStack;
		}
	}
	private float v;

    private void Awake()
    {
        desactivateOnClose = false;
        HammerContainer.transform.localPosition = HAMMER_RESET_POSITION;
        base.Awake();
    }

    /// <summary>
    /// Artifact mode: tints the title banner cyan, resets m_stage to 0 so nextStage moves to stage
    /// 1, then prepares the board.
    /// </summary>
    public void Display(bool isGemCrafting, Artifact artifactCrafted)
    {
        m_state = State.Artifact;
        m_isGemCrafting = isGemCrafting;
        m_stage = 0;
        m_artifact = artifactCrafted;
        m_TitleBanner.SetColor(WorldStats.ARTIFACT_CYAN_BANNER);
        m_TitleBanner.transform.GetChild(0).GetComponent<SpriteText>().Text = "{artifact}";
        this.StartSecureCoroutine(nextStage());

        FinalizeDisplay();
    }

    public void Display(Hero hero, bool isGemCrafting, Item itemCrafted)
    {
        m_state = State.HeroItem;
        m_isGemCrafting = isGemCrafting;
        m_currentHero = hero;
        m_stage = 0;
        m_item = itemCrafted;
        m_TitleBanner.SetColor(WorldStats.STANDARD_BLUE_BANNER);
        m_TitleBanner.transform.GetChild(0).GetComponent<SpriteText>().Text = "{item_craft_title}";
        this.StartSecureCoroutine(nextStage());

        FinalizeDisplay();
    }

    /// <summary>
    /// Shared setup for both Display overloads: caches layout on first use, greys the later stage
    /// buttons, hooks the click collider and puts every stone back in place.
    /// </summary>
    private void FinalizeDisplay()
    {
        gameObject.SetActive(true);

        // Runs only once per component. Each Star's blockInput array is sized to the stage count
        // here.
        if (stoneStartPosition == null) {
            stoneStartPosition = new Vector3[Stones.Length];
            for (int i = 0; i < Stones.Length; i++) {
                stoneStartPosition[i] = Stones[i].transform.localPosition;
            }
            for (int i = 0; i < Stars.Length; i++) {
                Stars[i].GetComponent<UIPanel>().blockInput = new bool[STAGES];
            }
        }

        // Starts at 1: the first stage button keeps its look, and the others are shrunk to 0.6 and
        // dimmed until updateStageButton lights them.
        for (int i=1;i<StageButton.Length;i++) {
			StageButton[i].transform.localScale = new Vector3(0.6f, 0.6f, 1);
			GameObject sprite = StageButton[i].transform.GetChild(0).gameObject;
			sprite.GetComponent<PackedSprite>().SetColor(new Color(0.7f, 0.7f, 0.7f));
			sprite.transform.GetChild(0).GetComponent<SpriteText>().SetColor(new Color(0.7f, 0.7f, 0.7f));
		}

        Screen.showCursor = false;
        if (ClickCollider != null) {
            ClickCollider.gameObject.SetActive(true);
            // Each call adds one handler, and Close removes one. Calling Display twice without
            // Close in between would make one click call OnMouseClick twice.
            ClickCollider.GetComponent<ClickableBlockCollider>().OnMouseClickEvent += new MouseHandler(OnMouseClick);
        }

        hiddenStones = new bool[Stones.Length];
        for (int i = 0; i < Stones.Length; i++) {
            hiddenStones[i] = false;
            // Artifact mode tints the stones with the shield colour, and item mode uses plain
            // white.
            Stones[i].GetComponent<PackedSprite>().SetColor(m_state == State.Artifact? SHIELD_ARTIFACT_COLOR : new Color(1, 1, 1, 1));
            Stones[i].transform.localPosition = stoneStartPosition[i];
            Stones[i].transform.localEulerAngles = new Vector3(0, 0, 0);
        }
        this.Display();
    }

    /// <summary>
    /// Restores the cursor, unhooks the clicks, parks the hammer and clears queued clicks. It then
    /// opens the craft menu for the hero or the artifact details with the Crafting origin.
    /// </summary>
    public override void Close()
    {
        Screen.showCursor = true;
        if (ClickCollider != null) {
            ClickCollider.GetComponent<ClickableBlockCollider>().OnMouseClickEvent -= new MouseHandler(OnMouseClick);
            ClickCollider.gameObject.SetActive(false);
        }
        HammerContainer.transform.localPosition = HAMMER_RESET_POSITION;
        // Going through the setter also puts the animation speed back to 3.
        ClickStack = 0;

        StarContainer.SetActive(false);

        CloseWithoutFading();

        if (m_state == State.HeroItem) {
            GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent<ItemCraftMenuPopupBehaviour>().Display(m_currentHero);
        }
        else {
            GenericPopupBehaviour.GetPopup("Artifact Details Panel").GetComponent<ArtifactDetailsPopupBehaviour>().Display(m_artifact, ArtifactDetailsPopupBehaviour.Origin.Crafting);
        }
    }

    public void Update() {
		if (isVisible && HammerContainer != null) {
			// Scales the swing to frame time: at 25 fps (0.04 s per frame) dt is 1.
			float dt = Time.deltaTime/0.04f;
			Vector3 currentPosition = MyCamera.ScreenToWorldPoint(Input.mousePosition);
			// On mobile the hammer is drawn offset from the touch point by (50, -30).
			if (Device.IsMobile()) {
				currentPosition += new Vector3(50, -30, 0);
			}
				
			float appliedForcey = currentPosition.y - m_hammerPosition.y;
			float appliedForcex = currentPosition.x - m_hammerPosition.x;
            HammerContainer.transform.localPosition = new Vector3(currentPosition.x, currentPosition.y, -4);
			// Only upward pointer movement adds tilt. Moving down adds nothing.
			if(appliedForcey < 0){
				appliedForcey = 0;
			}
			
			float bz;
            // Converts the 0..360 Euler angle to -180..180, so the spring term pulls toward 0 from
            // either side.
            if (HammerContainer.transform.localEulerAngles.z > 180.0f) {
                bz = HammerContainer.transform.localEulerAngles.z - 360;
            }
            else {
                bz = HammerContainer.transform.localEulerAngles.z;
            }	

			Vector3 directionVec;
            // When the hammer is turned past 90°, the sideways push is reversed so horizontal
            // motion still swings it the same visual way.
            if (HammerContainer.transform.localEulerAngles.z > 90.0f && HammerContainer.transform.localEulerAngles.z < 270.0f) {
				directionVec = new Vector3(0, 0, - appliedForcex / 2f);
			} else {
				directionVec = new Vector3(0, 0, appliedForcex / 2f);
			}

            // New tilt = old + (±dx/2 + dy/2 − bz·Inertion)·dt. Example: still pointer, bz = 30,
            // dt = 1 gives 30 − 5.1 = 24.9°.
            HammerContainer.transform.localEulerAngles = HammerContainer.transform.localEulerAngles + (directionVec + new Vector3(0, 0, appliedForcey/2f - bz * Inertion)) * dt;

            // Angles from 180 to 300 are clamped to 300, so the hammer never tips more than 60°
            // the negative way. The positive side is not clamped.
            if (HammerContainer.transform.localEulerAngles.z > 180.0f) {
                if (HammerContainer.transform.localEulerAngles.z < (360.0f - 60.0f)) {
                    HammerContainer.transform.localEulerAngles = new Vector3(0, 0, 300);
                }
            }
            

			// Stored so the next frame can turn pointer movement into swing force.
			m_hammerPosition = HammerContainer.transform.localPosition;
		}
        base.Update();
    }

    private void RefreshArtifactImage() 
    {
        if (m_stage == 1) {
            ItemIcon.SetActive(false);
            ItemShadow.SetActive(false);
            m_ArtifactIcon.SetActive(false);
            m_ArtifactShadow.SetActive(true);
            m_ArtifactShadow.GetComponent<PackedSprite>().SetFrame(0, (int)m_artifact.GetArtifactType());
            FrameLeft.SetFrame(0, 0);
            FrameRight.SetFrame(0, 0);

            Artifact.Rarity validRarity = Artifact.Rarity.Uncommon;

            m_fakeArtifact = new Artifact(m_artifact, validRarity);
            return;
        }
        else if (m_stage == 2) {
            m_ArtifactIcon.SetActive(true);
            m_ArtifactShadow.SetActive(false);
        }
        else if (m_stage == 4) {
            m_ArtifactIcon.GetComponent<ArtifactIconLoader>().LoadIcon(m_artifact);
            Artifact.Rarity rare = m_artifact.GetRarity();
            FrameLeft.SetFrame(0, (int)rare + 1);
            FrameRight.SetFrame(0, (int)rare + 1);
            return;
        }

        // Stages left counting this one: stage 3 gives 2.
        int stage = 5 - m_stage; // the inverse of the stage
        float chance;
        Artifact.Rarity rarity = m_artifact.GetRarity();
        Artifact.Rarity fakedRarity = m_fakeArtifact.GetRarity();

        // Equal rarity or stage 2 gives chance 0, so the rarity stays. If the gap is smaller than
        // the stages left, a coin flip decides. Otherwise chance 1 forces a step up. Example:
        // stage 3, gap 2: 2 > 2 is false, so it steps up.
        if (rarity == fakedRarity || m_stage == 2) {
            chance = 0;
        }
        else if (stage > ((int)rarity - (int)fakedRarity)) {
            chance = UnityEngine.Random.value;
        }
        else {
            chance = 1;
        }

        Artifact.Rarity fRarity;
        if (chance < 0.5f) {
            fRarity = fakedRarity;
        }
        else {
            fRarity = fakedRarity + 1;
        }

        m_fakeArtifact = new Artifact(m_artifact, fRarity);

        // Artifact frames are indexed at rarity + 1, and frame 0 is the blank frame set in stage
        // 1.
        FrameLeft.SetFrame(0, (int)fRarity + 1);
        FrameRight.SetFrame(0, (int)fRarity + 1);

        m_ArtifactIcon.GetComponent<ArtifactIconLoader>().LoadIcon(m_fakeArtifact);
    }
	
	private void RefreshItemImage() {
		if (m_stage == 1) {
            m_ArtifactIcon.SetActive(false);
            m_ArtifactShadow.SetActive(false);
            ItemIcon.SetActive(false);
			ItemShadow.SetActive(true);
			ItemShadow.GetComponent<PackedSprite>().SetFrame(0,(int)m_item.Type);
			FrameLeft.SetFrame(0,0);
			FrameRight.SetFrame(0,0);

            Item.Rarity validRarity;
			if (m_isGemCrafting) {
				validRarity = Item.Rarity.Uncommon;
			}
			else {
				validRarity = Item.Rarity.Common;
			}

			m_fakeItem = new Item(m_item, validRarity, UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 13));
			return;
		}
		else if (m_stage == 2) {
            ItemIcon.SetActive(true);
            ItemShadow.SetActive(false);
		}
		else if (m_stage == 4) {
			ItemIcon.GetComponent<HeroItemIcon>().showItem(m_item);
			FrameLeft.SetFrame(0, (int)m_item.ItemRarity);
			FrameRight.SetFrame(0, (int)m_item.ItemRarity);
			return;
		}
		// Example: stage 2 gives 3. A gap of 3 or more forces a step up, and a smaller nonzero gap
		// is a 50% flip.
		int stage = 5 - m_stage; // the inverse of the stage
		float chance;

		if (m_item.ItemRarity == m_fakeItem.ItemRarity) {
			chance = 0;
		}
        else if (stage > ((int)m_item.ItemRarity - (int)m_fakeItem.ItemRarity)) {
			chance = UnityEngine.Random.value;
		}
        else {
			chance = 1;
		}

		Item.Rarity rarity;
		if (chance < 0.5f) {
			rarity = m_fakeItem.ItemRarity;
		}
        else {
			rarity = m_fakeItem.ItemRarity + 1;
		}

        if ((int)rarity < (int)Item.Rarity.Legendary) {
			m_fakeItem = new Item(m_item, rarity, UnityEngine.Random.Range(0, 2), UnityEngine.Random.Range(0, 13));
		}
        else {
            m_fakeItem = new PremadeItem(rarity, m_item.Type, (rarity != Item.Rarity.Legendary)? m_item.SpecialSetID : Item.getLegendaryForLevel(m_item.Type, UnityEngine.Random.value, m_currentHero.GetLevel()), m_currentHero);
		}
		FrameLeft.SetFrame(0, (int)m_fakeItem.ItemRarity);
		FrameRight.SetFrame(0, (int)m_fakeItem.ItemRarity);
		ItemIcon.GetComponent<HeroItemIcon>().showItem(m_fakeItem);
		Debug.Log (m_fakeItem.ItemRarity);
	}
	
	/// <summary>
	/// Linear search of hardStones for the given stone index.
	/// </summary>
	private bool isBlocked(int id){
		for(int i=0;i<hardStones.Length;i++){
			if(hardStones[i] == id){
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// Lights a stage button white, then pulses its scale from 1.4 back to 1, 0.3 s each way.
    /// </summary>
    private IEnumerator updateStageButton(int i) {
        GameObject child = StageButton[i].transform.GetChild(0).gameObject;
        child.GetComponent<PackedSprite>().SetColor(new Color(1, 1, 1));
        child.transform.GetChild(0).GetComponent<SpriteText>().SetColor(new Color(1, 1, 1));

        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(StageButton[i], 0.3f, new Vector3(1.4f, 1.4f, 1.0f), AnimationManager.Sin));
        yield return this.StartSecureCoroutine(AnimationManager.SetToScale(StageButton[i], 0.3f, new Vector3(1, 1, 1.0f), AnimationManager.Cos));        
    }

	private IEnumerator nextStage() {
		// Advances 0→1, 1→2, 2→3, 3→4 and wraps 4→1.
		m_stage = (m_stage % STAGES) + 1;
        if (m_state == State.HeroItem) {
            RefreshItemImage();
        }
        else {
            RefreshArtifactImage();
        }
		// Clears queued clicks, which also drops the animation speed back to 3.
		ClickStack = 0;
		Debug.Log("Stage: "+m_stage);
		StageText.GetComponent<SpriteText>().SetText("{item_craft_stage}","$q", m_stage.ToString());
		StageText.transform.localPosition = new Vector3(0, 0, -2.7f);
		StageText.transform.localScale = new Vector3(100, 100, 1);
		// Stage numbers are 1-based, and button indices are 0-based.
		this.StartSecureCoroutine(updateStageButton(m_stage-1));
		// The stage text starts at scale 100 and shrinks to 1, waits 0.6 s, then slides up to y
		// 700.
		yield return this.StartSecureCoroutine(AnimationManager.SetToScale(StageText, 0.3f, new Vector3(1.0f,1.0f,1.0f), AnimationManager.Sqrt4));
		SoundManager.Instance.PlaySound(TEXT_APPEAR_SOUND);
		yield return this.StartSecureCoroutine(AnimationManager.Wait(0.6f));
		yield return this.StartSecureCoroutine(AnimationManager.MoveToPosition(StageText, 0.2f, new Vector3(0, 700, -2.7f), AnimationManager.Pow3));
		SoundManager.Instance.PlaySound(TEXT_EXIT_SOUND);
	}

	/// <summary>
	/// Ends a stage: fades the hammer, blasts every stone away from the bash point, restores them,
	/// then starts the next stage. On stage 4 it shows the stars, plays the win sound and closes.
	/// </summary>
	private IEnumerator reviveShield(float v, Vector3 bashLoc) {
		int hiddenSize = 3;
		int id = 0;
		this.StartSecureCoroutine(AnimationManager.Fade(Hammer, 0.7f));
        ItemShining.GetComponent<UIPanel>().BringIn();
        if (m_stage == 4) {
            for (int i = 0; i < Stars.Length; i++) {
                Stars[i].transform.localScale = new Vector3(0.014f, 0.014f, 1);
                string block = string.Empty;
                for (int k = 0; k < Stars[i].GetComponent<UIPanel>().blockInput.Length; k++) {
                    block += string.Empty + Stars[i].GetComponent<UIPanel>().blockInput[k];
                }
                
                Stars[i].GetComponent<UIPanel>().BringIn();
            }
            StarContainer.SetActive(true);
			PlayWinSound();
		}
		for(id = 0; id<Stones.Length; id++) {

			Vector3 forceVec = Stones[id].transform.position - bashLoc;
			float distance = Vector3.Distance(bashLoc, Stones[id].transform.position);
			// 350/|f|·f is a push exactly 350 units long, pointing away from the bash point.
			forceVec = Stones[id].transform.localPosition + 350.0f/ forceVec.magnitude * forceVec;
			this.StartSecureCoroutine(AnimationManager.MoveToPosition(Stones[id], 1.5f, new Vector3(forceVec.x, forceVec.y, -0.03f * hiddenSize), AnimationManager.Sqrt2));		
			this.StartSecureCoroutine(AnimationManager.SetToRotation(Stones[id], 1.5f, new Vector3(0,0,distance/2), AnimationManager.Sqrt2));			
			// Only the last stone's fade is awaited. All fades last 1.5 s, so this waits for all
			// of them.
			if(id+1 == Stones.Length){
				yield return this.StartSecureCoroutine(AnimationManager.Fade(Stones[id],1.5f));
			} else {
				this.StartSecureCoroutine(AnimationManager.Fade(Stones[id],1.5f));
			}
		}
		yield return this.StartSecureCoroutine(AnimationManager.Wait(2.4f));
		this.StartSecureCoroutine(AnimationManager.FadeIn(Hammer, 0.7f, 1.0f));
        // On stage 4, Close runs first, then the loop below still resets the stones.
        if (m_stage == 4) {
            Close();
        }
		// Stops any running stone animations before moving the stones back, so they don't drag
		// them away again.
		for(int i=0;i<Stones.Length;i++){
			EZAnimator.instance.Stop(Stones[i]);
			Stones[i].transform.localPosition = stoneStartPosition[i];
			Stones[i].transform.localEulerAngles = Vector3.zero;
			if(i+1 == Stones.Length){
				yield return this.StartSecureCoroutine(AnimationManager.FadeIn(Stones[i],0.5f,  1.0f));
			} else {
				this.StartSecureCoroutine(AnimationManager.FadeIn(Stones[i],0.5f,  1.0f));
			}
			hiddenStones[i] = false;
		}
        // Stage 4 ends the sequence: no further stage is started.
        if (m_stage != 4) {
			this.StartSecureCoroutine(nextStage());
		}
	}
	
	/// <summary>
	/// Replays transition 0 on the first four stage buttons and on every stone except j, with
	/// duration 1/v. With j = −1, no stone is shaken. The loops assume at least four buttons and
	/// five stones.
	/// </summary>
	private void shakeIt(int j){
		for(int i=0;i<4;i++){
			StageButton[i].GetComponent<UIPanel>().GetTransition(0).animParams[0].duration = 1/v;
			StageButton[i].GetComponent<UIPanel>().BringIn();
		}
		for(int i=0;i<5;i++){
			if(i != j && j != -1){
				Stones[i].GetComponent<UIPanel>().GetTransition(0).animParams[0].duration = 1/v;
				Stones[i].GetComponent<UIPanel>().BringIn();
			}
		}
	}
	
	/// <summary>
	/// One hammer strike: a wind-up and swing animation, then it knocks one stone loose. A third
	/// loose stone triggers reviveShield. When done, it starts the next queued strike if there is
	/// one.
	/// </summary>
	private IEnumerator hammerBash() {
        hammerBashActive = true;
        // Random jitter of −35 to 35 on each axis, applied to both the hammer and the impact
        // point.
        Vector3 offset = new Vector3(UnityEngine.Random.value * 70 - 35, UnityEngine.Random.value * 70 - 35, 0);
        this.StartSecureCoroutine(AnimationManager.MoveToPosition(Hammer, 0.005f, (offset + new Vector3(50,30,0))));
		// The wind-up turns the opposite way when the hammer is tilted between 120° and 300°.
		if(Hammer.transform.localEulerAngles.z > 120f && Hammer.transform.localEulerAngles.z < (360.0f-60.0f)){
			yield return this.StartSecureCoroutine(AnimationManager.SetToRotation(Hammer, 0.002f, Hammer.transform.localEulerAngles - new Vector3(0, 0, 20)));
		} else {
			yield return this.StartSecureCoroutine(AnimationManager.SetToRotation(Hammer, 0.002f, Hammer.transform.localEulerAngles + new Vector3(0, 0, 20)));
		}
		yield return this.StartSecureCoroutine(AnimationManager.SetToRotation(Hammer, 0.003f, new Vector3(0, 0, 315),  AnimationManager.Sqrt2));
		this.StartSecureCoroutine(AnimationManager.MoveToPosition(Hammer, 0.3f, Hammer.transform.localPosition + new Vector3(-50, -20, 0), AnimationManager.Pow3));
		yield return this.StartSecureCoroutine(AnimationManager.SetToRotation(Hammer, 0.3f, new Vector3(0, 0, 30), AnimationManager.Pow3));		
		
		// The impact point is the jittered hammer position moved by (−62.5, 78).
		Vector3 bashLoc = HammerContainer.transform.position + offset + new Vector3(-62.5f,78,0);
		int hiddenSize = 0;
		for(int i=0;i<hiddenStones.Length;i++){
			hiddenSize += hiddenStones[i]? 1:0;
		}
		
		// The second strike of a stage always takes stone 0, or stone 1 if stone 0 is already
		// loose, and nudges every stone.
		if(hiddenSize == 1){
			if(hiddenStones[0] == false){
				hiddenStones[0] = true;
			} else {
				hiddenStones[1] = true;
			}
			hiddenSize += 1;
			
			for(int i=0;i<hiddenStones.Length;i++){
				float distance = Vector3.Distance(bashLoc, Stones[i].transform.position);
				Vector3 forceVec = Stones[i].transform.position - bashLoc;
				// Pushes each stone 15 units away from the impact point and turns it by 500/d², so
				// nearer stones spin more.
				forceVec = Stones[i].transform.localPosition + (15.0f/forceVec.magnitude) * forceVec; 

				this.StartSecureCoroutine(AnimationManager.MoveToPosition(Stones[i], 1f, new Vector3(forceVec.x, forceVec.y, -0.03f * hiddenSize), AnimationManager.Sqrt4));		
				this.StartSecureCoroutine(AnimationManager.SetToRotation(Stones[i], 1f, (Stones[i].transform.localEulerAngles + (forceVec.x<0?1:-1)*new Vector3(0,0, 500/(distance*distance))), AnimationManager.Sqrt4));			
			} 
			shakeIt(-1);
		} else {
			float min = 100000000;
			int id = -1;
			// Otherwise the nearest stone that is neither loose nor blocked is chosen.
			for(int i=0;i<hiddenStones.Length;i++){
				float distance = Vector3.Distance(bashLoc, Stones[i].transform.position);
				if((hiddenStones[i] == false) && !isBlocked(i) && distance < min){
					id = i;
					min = distance;
				}
			}
			hiddenStones[id] = true;
			hiddenSize += 1;
			
			Vector3 forceVec = Stones[id].transform.position - bashLoc;
			forceVec = Stones[id].transform.localPosition + (15.0f/forceVec.magnitude) * forceVec; 
			// z = −0.03 × loose count puts each newly loosened stone in front of the earlier ones,
			// for example −0.09 for the third.
			this.StartSecureCoroutine(AnimationManager.MoveToPosition(Stones[id], 1.5f, new Vector3(forceVec.x, forceVec.y, -0.03f * hiddenSize), AnimationManager.Sqrt4));		
			this.StartSecureCoroutine(AnimationManager.SetToRotation(Stones[id], 1.5f, (forceVec.x<0?1:-1)*new Vector3(0,0, 1000/min), AnimationManager.Sqrt4));
			
			// Other stones shake only when this is not the third stone.
			if(hiddenSize == 3){
				shakeIt(-1);
			} else {
				shakeIt(id);
			}
		}
		this.StartSecureCoroutine(AnimationManager.SetToRotation(Hammer, 0.15f, new Vector3(0,0,0), AnimationManager.Pow3));		
		this.StartSecureCoroutine(AnimationManager.MoveToPosition(Hammer, 0.15f, new Vector3(0,0,0), AnimationManager.Pow3));	
		
		// Third loose stone: on stage 4 all sounds stop first, then the destroy sound plays and
		// the stage-end sequence runs before this bash finishes.
		if(hiddenSize == 3){	
			if(m_stage == 4){
				SoundManager.Instance.StopAllSounds();
			}
			PlayDestroySound();
			yield return this.StartSecureCoroutine(reviveShield(v,bashLoc));
		} else {
			PlayHammerBashSound();
			yield return this.StartSecureCoroutine(AnimationManager.Wait(0.5f));
		}
        hammerBashActive = false;
        // A queued click is used up here: the count drops, and reaching 0 restores normal speed.
        if (ClickStack > 0) {
			ClickStack --;
            this.StartSecureCoroutine(hammerBash());
		} else {
			hammerBashActive = false;
		}
	}

	private void PlayHammerBashSound(){
		int choosenSound = UnityEngine.Random.Range(0, BASH_SOUNDS.Length);
		SoundManager.Instance.PlaySound(BASH_SOUNDS[choosenSound]);
	}

	private void PlayDestroySound(){
		SoundManager.Instance.PlaySound(DESTROY_SOUND);
	}

	private void PlayWinSound(){
		SoundManager.Instance.PlaySound(WIN_SOUND);
	}

	private void PlayLoseSound(){
		int choosenSound = UnityEngine.Random.Range(0,LOSE_SOUND.Length);
		SoundManager.Instance.PlaySound(LOSE_SOUND[choosenSound]);
	}

    /// <summary>
    /// Starts a strike when none is running. Otherwise it queues the click, which speeds up the
    /// animations until the queue drains.
    /// </summary>
    public void OnMouseClick() {
        if (!hammerBashActive) {
            this.StartSecureCoroutine(hammerBash());
        }
        else {
            ClickStack ++;
        }
    }
}
