using System;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class ArtifactStoragePopupBehaviour : GenericPopupBehaviour {
	[Header("Buttons")]
	[SerializeField] private UIButton m_craftButton;
	[SerializeField] private UIButton m_activateButton;
	[SerializeField] private UIButton m_deactivateButton;
	[SerializeField] private UIButton m_sellButton;
	[SerializeField] private SpriteText m_sellPriceLabel;
	[SerializeField] private UIButton m_helpButton;

	[Header("Panels")]
	[SerializeField] private GameObject m_selectPanel;
	[SerializeField] private GameObject m_detailsPanel;
	[SerializeField] private ArtifactInfoBehaviour m_artifactInfo;

	[Header("Active Artifact Frames")]
	[SerializeField] private ActiveArtifactBehaviour[] m_activeArtifacts;
	[SerializeField] private GameObject m_noActive;

	[Header("Artifact List")]
	[SerializeField] private UIScrollList m_selectableList;
	[SerializeField] private GameObject m_artifactFramePrefab;
	[SerializeField] private GameObject m_artifactIconPrefab;

	private bool isPanelVisible = false;
	private ArtifactStorage storageRef;

	private Artifact m_selectedArtifact;
	private List<GameObject> storedArtifactsList = new List<GameObject>();
	private GameObject m_listShadow;

	private bool inventorySeen = false;

	public new void Start() {
		SpecialArtifactEffect.StoreResourcesEvent += StoreResources;
		m_craftButton.scriptWithMethodToInvoke = this;
		m_activateButton.scriptWithMethodToInvoke = this;
		m_deactivateButton.scriptWithMethodToInvoke = this;
		m_sellButton.scriptWithMethodToInvoke = this;
		m_helpButton.scriptWithMethodToInvoke = this;
		foreach (ActiveArtifactBehaviour activeArtifact in m_activeArtifacts) {
			activeArtifact.OnArtifactIconClicked += OnActiveArtifactClicked;
		}

		desactivateOnClose = false;

		base.Start();
	}

	private void OnDestroy() {
		SpecialArtifactEffect.StoreResourcesEvent -= StoreResources;
	}

	private void StoreResources(BuildingStats.BuildingProductionType  type, float amount) {
		Vector3 pos = m_activateButton.transform.position;

		this.StartSecureCoroutine(ImportantGameObjectHolder.editUIManager.TriggerCollectAnimationWithUpdateData(pos, type, amount, "GUI", false));
	}

	/// <summary>
	///   <para>Sets the behaviour visible and adapts artifact icons.</para>
	/// </summary>
	public void Display() {
		this.Display(this.storageRef);
	}

	/// <summary>
	///   <para>Sets the behaviour visible and adapts artifact icons.</para>
	/// </summary>
	public void Display(ArtifactStorage storage) {
		// If notification manager has a notification -> return.
		if (!GameManager.Instance.notificationManager.IsScreenEmpty() || storage == null) {
			return;
		}

		storageRef = storage;

		// Reset inventory icons display.
		inventorySeen = false;
		if (m_selectedArtifact == null) {
			m_selectedArtifact = storageRef.GetFirst();
		}

		if (m_selectedArtifact == null) {
			RemoveListShadow();
		}

		// Update inventory icons display.
		this.StartSecureCoroutine(FillInventoryWithItems());

		// Adapt artifact info to first artifact in storage.
		this.AdaptArtifactInfo(m_selectedArtifact);
		AdaptActiveArtifacts();

		isPanelVisible = true;

		base.Display();
	}

	public void Update() {
		if (isPanelVisible) {
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_selectableList);
			RefreshActiveArtifact();
			m_artifactInfo.UpdateTime();
			m_artifactInfo.UpdateUses();

			// If artifact is selected and active
			if (m_selectedArtifact != null && m_selectedArtifact.IsActive(GameManager.GetTimeNowInMiliseconds())) {
				RefreshSellButtonPrice();
			}
		}

		base.Update();
	}

	private void RefreshAll() {
		for (int i = 0; i < storedArtifactsList.Count; ++i) {
			ResetFramesAndItemsVisuals(storedArtifactsList[i]);
		}
		inventorySeen = false;
		this.StartSecureCoroutine(FillInventoryWithItems());
		AdaptArtifactInfo(m_selectedArtifact);
		AdaptActiveArtifacts();
	}

	private IEnumerator ResetListFrames() {
		yield return new WaitForSeconds(0.05f);
		for (int i = 0; i < storedArtifactsList.Count; ++i) {
			ResetFramesAndItemsVisuals(storedArtifactsList[i]);
		}
	}

	private void ResetSelectedArtifact() {
		m_selectedArtifact = storageRef.GetFirst();
		if (m_selectedArtifact == null) {
			RemoveListShadow();
		}
		RefreshAll();
	}

	private void AdaptArtifactInfo(Artifact artifact = null) {
		m_selectedArtifact = artifact;

		// Verify if the artifact is not consumed
		if (m_selectedArtifact != null  && storageRef.GetSpecific(m_selectedArtifact.StorageID) == null) {
			ResetSelectedArtifact();
			return;
		}

		m_detailsPanel.SetActive(artifact != null);
		m_selectPanel.SetActive(artifact == null);
		if (artifact != null) {
			m_artifactInfo.Display(artifact);

			bool isActive = artifact.IsActive(GameManager.GetTimeNowInMiliseconds());
			bool isOnCoolDown = artifact.IsOnCooldown(GameManager.GetTimeNowInMiliseconds());

			m_deactivateButton.gameObject.SetActive(isActive);
			m_activateButton.gameObject.SetActive(!isActive&&!isOnCoolDown);
			m_sellButton.gameObject.SetActive(true);
			RefreshSellButtonPrice();

			AdaptActiveArtifacts();
		}
	}

	private void AdaptActiveArtifacts() {
		// If storage empty
		if (storageRef.IsEmpty()) {
			// Show the "no active artifact" messages.
			m_noActive.SetActive(true);
			// Hide all frames.
			foreach (ActiveArtifactBehaviour frame in m_activeArtifacts) {
				frame.gameObject.SetActive(false);
			}
		} else {
			// Hide the "no active artifact" message.
			m_noActive.SetActive(false);
			long rightNow = GameManager.GetTimeNowInMiliseconds();
			List<Artifact> activeList = storageRef.GetActiveList(rightNow);
			// Show all frames.
			foreach (ActiveArtifactBehaviour frame in m_activeArtifacts) {
				frame.gameObject.SetActive(true);
				frame.Hide();
			}
			// For each player's active artifact
			foreach (Artifact activeArtifact in activeList) {
				// Show the artifact in its type's frame.
				m_activeArtifacts[(int) activeArtifact.GetArtifactType()].Display(activeArtifact);
				m_activeArtifacts[(int)activeArtifact.GetArtifactType()].ShowShine(false);
			}
			if (m_selectedArtifact != null  && m_selectedArtifact.IsActive(rightNow)) {
				m_activeArtifacts[(int)m_selectedArtifact.GetArtifactType()].ShowShine(true);
			}
		}
	}

	private void RefreshActiveArtifact() {
		// If storage empty
		if (storageRef.IsEmpty()) {
			// Show the "no active artifact" messages.
			m_noActive.SetActive(true);
			// Hide all frames.
			foreach (ActiveArtifactBehaviour frame in m_activeArtifacts) {
				frame.gameObject.SetActive(false);
			}
		} else {
			// Hide the "no active artifact" message.
			m_noActive.SetActive(false);
			// Show all frames.
			foreach (ActiveArtifactBehaviour frame in m_activeArtifacts) {
				frame.gameObject.SetActive(true);
			}
			List<Artifact> activeList = storageRef.GetActiveList(GameManager.GetTimeNowInMiliseconds());
			bool[] framesToReset = new bool[m_activeArtifacts.Length];
			for (int i = 0; i < framesToReset.Length; ++i) {
				framesToReset[i] = false;
			}

			// For each player's active artifact
			foreach (Artifact activeArtifact in activeList) {
				// Show the artifact in its type's frame.
				m_activeArtifacts[(int) activeArtifact.GetArtifactType()].Display(activeArtifact);
				framesToReset[(int) activeArtifact.GetArtifactType()] = true;
			}

			bool refreshList = false;
			for (int i = 0; i < framesToReset.Length; ++i) {
				if (!framesToReset[i]) {
					Artifact artifactException = m_activeArtifacts[i].GetCurrentArtifact();
					if (artifactException != null) {
						storageRef.ManualDeactivate(GameManager.GetPlayerData(), artifactException);
						refreshList = true;
					}
					m_activeArtifacts[i].Hide();
				}
			}

			// If artifacts were reset, refresh.
			if (refreshList) {
				RefreshAll();
			}
		}
	}

	private void RefreshSellButtonPrice() {
		m_sellPriceLabel.Text = WorldStats.GetInstance().GetArtifactSellPriceInNectar(m_selectedArtifact) + " $ne";
	}

	/// <summary>
	///   <para>Resets the inventory's frames and the selected artifact.</para>
	/// </summary>
	public override void Close() {
		isPanelVisible = false;
		RemoveListShadow();
		m_selectedArtifact = storageRef.GetFirst();
		if (storedArtifactsList.Count > 0) {
			AdaptListShadow(storedArtifactsList[0]);
		}

		base.Close();
		this.StartSecureCoroutine(ResetListFrames());
	}

	public void CloseWithoutFading() {
		isPanelVisible = false;

		base.CloseWithoutFading();
		this.StartSecureCoroutine(ResetListFrames());
	}

	/// <summary>
	///   <para>When the craft button is pressed, we open the crafting panel.</para>
	/// </summary>
	public void OnCraftButton() {
		m_selectedArtifact = null;
		CloseWithoutFading();
		ArtifactCraftingPopupBehaviour popupBehaviour = GenericPopupBehaviour.GetPopup("Artifact Crafting Panel").GetComponent<ArtifactCraftingPopupBehaviour>();
		popupBehaviour.Display(storageRef, ArtifactCraftingPopupBehaviour.From.Storage);
	}

	/// <summary>
	///   <para>When the activate button is pressed, we launch the process to activate the selected artifact.</para>
	/// </summary>
	public void OnActivateButton() {
		Player player = GameManager.GetPlayerData();
		Artifact artifact = player.Artifacts.GetSpecific(m_selectedArtifact.StorageID);

		// Verify this artifact is not consumed.
		if (artifact == null || artifact.IsNew()) {
			ResetSelectedArtifact();
			return;
		}

		// If it is already active, warn about error.
		if (artifact.IsActive(GameManager.GetTimeNowInMiliseconds())) {
			Debug.LogError("Artifact is already active.");
			ResetSelectedArtifact();
			return;
		}

		// If there's already an artifact of the same type active.
		Artifact activeArtifact = storageRef.GetActive(artifact.GetArtifactType(), GameManager.GetTimeNowInMiliseconds());

		// Only one active artifact -> check if its permanent.
		if (activeArtifact != null && activeArtifact.GetUsesLeft() == 0) {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{really}",
				"{message_artifact_another_active_" + artifact.GetArtifactType().ToString() + "}",
				"{message_artifact_another_active_destroy}",
				"{yes}", "{no}",
				CheckSpecialActivation,
				BackToDisplay
			);
		}
		// A temporal artifact is already active.
		else if (activeArtifact != null) {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{really}",
				"{message_artifact_another_active_" + artifact.GetArtifactType().ToString() + "}",
				"{message_artifact_another_active}",
				"{yes}", "{no}",
				CheckSpecialActivation,
				BackToDisplay
			);
		}
		// None found, activate.
		else {
			CheckSpecialActivation(null);
		}
	}

	/// <summary>
	///   <para>If the activating artifact is special, asks for confirmation if it can't do everything it says.</para>
	/// </summary>
	private void CheckSpecialActivation(object obj) {
		Player player = GameManager.GetPlayerData();
		Artifact artifact = player.Artifacts.GetSpecific(m_selectedArtifact.StorageID);

		// If not special, simply activate.
		if (!artifact.IsSpecial()) {
			ConfirmActivation(null);
			return;
		}

		// Get the special effect.
		SpecialArtifactEffect effect = SpecialArtifactEffect.FromId(artifact.GetSpecialID());
		// If can activate fully, activate.
		if (effect.CanFullyActivate(player)) {
			ConfirmActivation(null);
		}
		// If can activate partially but not fully, ask for confirmation of the loss.
		else if (effect.CanActivate(player)) {
			if (isPanelVisible) {
				CloseWithoutFading();
				this.StartSecureCoroutine(ActivatePartialEffectWithDelay(0.1f));
			} else {
				this.StartSecureCoroutine(ActivatePartialEffectWithDelay(0.4f));
			}
		}
		// If can't do anything, warn.
		else {
			if (isPanelVisible) {
				CloseWithoutFading();
				this.StartSecureCoroutine(ActivateNoEffectWithDelay(0.1f));
			} else {
				this.StartSecureCoroutine(ActivateNoEffectWithDelay(0.4f));
			}
		}
	}

	private IEnumerator ActivatePartialEffectWithDelay(float delay) {
		yield return new WaitForSeconds(delay);

		ArtifactConfirmationPanelBehaviour.DisplayWindow(
			"{really}",
			"{artifact_special_partial_effect}",
			"{yes}", "{no}",
			ConfirmActivation,
			BackToDisplay
		);
	}

	private IEnumerator ActivateNoEffectWithDelay(float delay) {
		yield return new WaitForSeconds(delay);

		ArtifactConfirmationPanelBehaviour.DisplayWindow(
			"{really}",
			"{artifact_special_no_effect}",
			"{yes}", "{no}",
			ConfirmActivation,
			BackToDisplay
		);
	}

	private void ConfirmActivation(object obj) {
		Player player = GameManager.GetPlayerData();
		Artifact artifact = player.Artifacts.GetSpecific(m_selectedArtifact.StorageID);

		player.ActivateArtifact(artifact);

		if (artifact.IsSpecial()) {
			// Get activation stats.
			GameObject tempObject = new GameObject();
			tempObject.transform.parent = ImportantGameObjectHolder.editMapManager.transform;
			tempObject.transform.localPosition = Vector3.zero;
			tempObject.transform.localScale = Vector3.one;
			Destroy(tempObject);
			ArtifactSpecialStats.Type type = (ArtifactSpecialStats.Type)artifact.GetSpecialID();
			SpecialArtifactBehaviour specialBehaviour = SpecialArtifactBehaviour.FromType(type);
			GameManager.Instance.ActivateSpecialArtifact(artifact, specialBehaviour.OnRequestComplete);
			specialBehaviour.Activate(type, ImportantGameObjectHolder.editMapManager);
			SoundManager.Instance.PlaySound(SoundList.sfx_skuller_artifact_on);
		} else {
			GameManager.Instance.SavePlayerData();
		}

		if (isPanelVisible) {
			RefreshAll();
		} else {
			Display();
		}
	}

	/// <summary>
	///   <para>When the deactivate button is pressed, we launch the process to deactivate the selected artifact.</para>
	/// </summary>
	public void OnDeactivateButton() {
		Player player = GameManager.GetPlayerData();
		Artifact artifact = player.Artifacts.GetSpecific(m_selectedArtifact.StorageID);

		// If it doesn't exist in player's storage, something is wrong. Reset selected artifact and display.
		if (artifact == null) {
			Debug.LogError("Artifact does not exist in player's storage.");
			ResetSelectedArtifact();
			return;
		}

		// If it is already inactive, warn about error.
		if (!artifact.IsActive(GameManager.GetTimeNowInMiliseconds())) {
			Debug.LogError("Artifact is already inactive.");
			ResetSelectedArtifact();
			return;
		}

		// Launch confirmation panel.
		// If it's permanent.
		if (artifact.GetUsesLeft() == 0) {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{really}",
				"{message_artifact_deactivate_destroy}",
				"{yes}", "{no}",
				ConfirmDeactivate,
				BackToDisplay
			);
		}
		// If it's temporal.
		else {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{really}",
				"{message_artifact_confirm_deactivate}",
				"{yes}", "{no}",
				ConfirmDeactivate,
				BackToDisplay
			);
		}
	}

	private void ConfirmDeactivate(object obj) {
		Player player = GameManager.GetPlayerData();
		Artifact artifact = player.Artifacts.GetSpecific(m_selectedArtifact.StorageID);

		// Deactivate and save.
		player.DeactivateArtifact(artifact);
		GameManager.Instance.SavePlayerData();

		// If destroyed, put to null.
		if (player.Artifacts.GetSpecific(artifact.StorageID) == null) {
			m_selectedArtifact = null;
		}

		if (isPanelVisible) {
			RefreshAll();
		} else {
			Display();
		}
	}

	/// <summary>
	///   <para>When the sell button is pressed, we launch a confirmation panel. If accepted, we sell the selected artifact.</para>
	/// </summary>
	public void OnSellButton() {
		// If artifact is active.
		if (m_selectedArtifact.IsActive(GameManager.GetTimeNowInMiliseconds())) {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{message_artifactactive_title}",
				"{message_artifactactive_text}",
				"{Yes}", "{No}",
				CheckNectarCapacity,
				BackToDisplay
			);
		}
		// If artifact is inactive.
		else {
			CloseWithoutFading();
			ArtifactConfirmationPanelBehaviour.DisplayWindow(
				"{message_artifact_confirm_sell_title}",
				"{message_artifact_confirm_sell_text}",
				"{Yes}", "{No}",
				CheckNectarCapacity,
				BackToDisplay
			);
		}
	}

	/// <summary>
	///   <para>Checks nectar capacity. If it's full, asks for confirmation that the player knows they won't be getting any nectar.</para>
	/// </summary>
	private void CheckNectarCapacity(object obj) {
		Player player = GameManager.GetPlayerData();
		if (player.GetNectarCapacity() - player.GetNectar() == 0) {
			if (isPanelVisible) {
				CloseWithoutFading();
				this.StartSecureCoroutine(CheckNectarCapacityWithDelay(0.1f));
			} else {
				this.StartSecureCoroutine(CheckNectarCapacityWithDelay(0.4f));
			}
		} else {
			ConfirmSellArtifact(null);
		}
	}

	private IEnumerator CheckNectarCapacityWithDelay(float delay) {
		yield return new WaitForSeconds(delay);

        ArtifactConfirmationPanelBehaviour.DisplayWindow(
			"{message_containersfull_title}",
			"{message_artifactnectarfull_text}",
			"{Yes}", "{No}",
			ConfirmSellArtifact,
			BackToDisplay
		);
	}

	private void ConfirmSellArtifact(object obj) {
		// Update storage.
		int sellPrice = WorldStats.GetInstance().GetArtifactSellPriceInNectar(m_selectedArtifact);
		bool isStored = storageRef.RemoveArtifact(GameManager.GetPlayerData(), m_selectedArtifact); // Warning: After this line m_selectedArtifact is not reliable.
		if (isStored) {
			GameManager.GetPlayerData().StoreCurrency(BuildingStats.BuildingProductionType.Nectar, sellPrice);
		}

		// If artifact is special, update web service.
		if (m_selectedArtifact.IsSpecial()) {
			GameManager.Instance.SellItem(FinalizeSell);
			CloseWithoutFading();
			if (GameManager.Instance.notificationManager != null) {
				// Signal the screen that it is blocked.
				GameManager.Instance.notificationManager.SetPanelOnScreen(gameObject);
			}
			MapManager.FadeBlackBackground(0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{artifact_selling}");
		} else {
			ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
			FinalizeSell(null);
		}
	}

	private void FinalizeSell(BuyRequest request) {
		m_selectedArtifact = null;

		if (isPanelVisible) {
			RefreshAll();
		} else {
			if (GameManager.Instance.notificationManager != null) {
				// If we are locking the network actions, unlock.
				GameManager.Instance.notificationManager.SetPanelOnScreen(null);
			}
			Display();
		}
	}

	/// <summary>
	///   <para>When the help button is pressed, we open the help panel.</para>
	/// </summary>
	private void OnHelpButton() {
		CloseWithoutFading();
		GameObject helpPanel = GenericPopupBehaviour.GetPopup("Help Panel");
		helpPanel.GetComponent<HelpPopupBehaviour>().Display(HelpPopupBehaviour.Page.Artifacts);
	}

	private void BackToDisplay(object obj) {
		Display();
	}

	private void FillInventoryList() {
		if (storedArtifactsList.Count == 0) {
			GameObject newContainer = new GameObject("ItemContainer");
			newContainer.AddComponent("UIListItemContainer");
			float xPos = -105.0f;
			bool newContainerIsNecesary = false;

			for (int i = 0; i < 24; ++i) {
				if (newContainerIsNecesary) {
					newContainerIsNecesary = false;
					newContainer = new GameObject("ItemContainer");
					newContainer.AddComponent("UIListItemContainer");
					xPos = -105.0f;
				}
				// Creates artifact frame.
				GameObject frame = Instantiate(m_artifactFramePrefab) as GameObject;
				frame.name += i;
				frame.transform.parent = newContainer.transform;
				frame.transform.localPosition = new Vector3(xPos, 0.0f, -0.1f);
				frame.GetComponent<UIButton>().SetValueChangedDelegate(OnArtifactClicked);

				// Create artifact icon as child of frame.
				GameObject icon = Instantiate(m_artifactIconPrefab) as GameObject;
				icon.name = "ArtifactLoader";
				icon.transform.parent = frame.transform;
				icon.transform.localPosition = new Vector3(0.0f, 0.0f, -0.11f);
				icon.transform.localScale = new Vector3(0.33f, 0.33f, 1.0f);

				// Add frame to list.
				storedArtifactsList.Add(frame);
				xPos += 105.0f;

				// Set layer.
				frame.SetLayerRecursively(m_selectableList.gameObject.layer);

				// If it is the third item, add to list.
				if ((i + 1) % 3 == 0) {
					m_selectableList.AddItem(newContainer);
					newContainerIsNecesary = true;
				}
			}

			// Add last item if list hasn't been added.
			if (!newContainerIsNecesary) {
				m_selectableList.AddItem(newContainer);
			}

			// Reset items (mainly disable clicking and colliders).
			for (int i = 0; i < storedArtifactsList.Count; ++i) {
				ResetFramesAndItemsVisuals(storedArtifactsList[i]);
			}
		}
	}

	public IEnumerator FillInventoryWithItems() {

		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_selectableList);
		if (!inventorySeen) {
			inventorySeen = true;
			FillInventoryList();
			// Index where to position the next item.
			int inventoryPlaceIndex = 0;

			// Get Artifact inventory of player
			List<Artifact> inventory = storageRef.GetList();
			Artifact currentArtifact = null;
			long timeNowMillis = GameManager.GetTimeNowInMiliseconds();
			int selectedIndex = -1;

			// For the maximum storage.
			for (int i = 0; i < 24; ++i) {
				currentArtifact = null;

				// If the player has items to store.
				if (i < inventory.Count) {
					currentArtifact = inventory[i];

				}

				// Store artifact in place.
				GameObject listItem = storedArtifactsList[inventoryPlaceIndex];

				// If there's an artifact at the current index.
				if (currentArtifact != null) {
					listItem.GetComponent<UIButton>().controlIsEnabled = true;
					listItem.GetComponent<UIButton>().Data = currentArtifact;
					listItem.GetComponent<ItemFrameBehaviour>().ShowFrame();
					listItem.GetComponent<ItemFrameBehaviour>().SetFrameType(currentArtifact.GetRarity());
					bool showText = currentArtifact.IsActive(timeNowMillis) || currentArtifact.IsOnCooldown(timeNowMillis);
					bool showActiveText = currentArtifact.IsActive(timeNowMillis);
					listItem.transform.FindChild("ArtifactLoader").GetComponent<ArtifactIconLoader>().LoadIcon(currentArtifact, showText, showActiveText);

					if (m_selectedArtifact != null && m_selectedArtifact.StorageID == currentArtifact.StorageID) {
						selectedIndex = inventoryPlaceIndex;
					}

					// If this slot wasn't empty, add to the place index.
					inventoryPlaceIndex++;
				}
				// If this slot was empty, add to the place index too.
				else {
					inventoryPlaceIndex++;
				}

				// After the first rows, wait a bit before showing the rest (ideally will only happen on first open).
				if (inventoryPlaceIndex == 12) {
					yield return new WaitForSeconds(0.1f);
				}
			}

			if (selectedIndex > -1) {
				AdaptListShadow(storedArtifactsList[selectedIndex]);
			}
		}

		yield return null;
	}

	private void ResetFramesAndItemsVisuals(GameObject listItem) {
		listItem.GetComponent<UIButton>().controlIsEnabled = false;
		listItem.GetComponent<ItemFrameBehaviour>().HideFrame();
		listItem.GetComponent<UIButton>().Data = null;
		listItem.transform.FindChild("ArtifactLoader").GetComponent<ArtifactIconLoader>().LoadIcon(null, false, true);
	}

	/// <summary>
	///   <para>Displays selected artifact's information.</para>
	/// </summary>
	public void OnArtifactClicked(IUIObject button) {
		RemoveListShadow();
		Artifact artifact = (Artifact)button.gameObject.GetComponent<UIButton>().Data;

		// Adapt info panel display.
		AdaptArtifactInfo(artifact);
		AdaptListShadow(button.gameObject);
	}

	private void OnActiveArtifactClicked(Artifact artifact) {
		RemoveListShadow();
		AdaptArtifactInfo(artifact);

		List<Artifact> inventoryAux = storageRef.GetList();
		Artifact artifactAux = null;
		for (int i = 0; i < storedArtifactsList.Count; ++i) {
			artifactAux = null;
			if (i < inventoryAux.Count){
				artifactAux = inventoryAux[i];
			}
			if (artifactAux != null && artifactAux.StorageID == artifact.StorageID) {
				AdaptListShadow(storedArtifactsList[i]);
				break;
			}
		}
	}


	private void AdaptListShadow(GameObject listItem) {
		if (m_selectedArtifact == null || listItem == null) {
			return;
		}

		if (m_listShadow == null) {
			m_listShadow = Instantiate(m_artifactFramePrefab) as GameObject;
			Destroy(m_listShadow.GetComponent<UIButton>());
			m_listShadow.SetLayerRecursively(listItem.gameObject.layer);
			for (int i = m_listShadow.transform.childCount - 1; i >= 0; i--) {
				Transform child = m_listShadow.transform.GetChild(i);
				FadingSprite fadingSprite = child.gameObject.AddComponent<FadingSprite>();
				fadingSprite.timeItTakesToFade = 1;
				fadingSprite.StartFade();
			}
		} else {
			m_listShadow.SetActive(true);
		}

		m_listShadow.transform.parent = listItem.transform;
		m_listShadow.transform.localPosition = new Vector3(0.0f, 0.0f, -0.001f);
		m_listShadow.transform.localScale = Vector3.one;
		m_listShadow.GetComponent<ItemFrameBehaviour>().SetFrameType(m_selectedArtifact.GetRarity());
	}

	private void RemoveListShadow() {
		if (m_listShadow != null) {
			m_listShadow.SetActive(false);
		}
	}
}
