/*
 * Lets the player pick a hero from a scrollable list of icons and put it on a throne. It opens in
 * two modes: from a throne, where the hero on it and its id are known and the player picks the
 * hero to place; or from the Asgard gate, where the hero to place is known and the player picks
 * the hero whose throne it takes. FillListWithHeroIcons reuses icons across openings and runs as a
 * coroutine, ItemClicked records the pick, and Update enables the summon button once the pick is
 * valid and the player can change hero. OnSummonClicked asks player data to switch the hero, then
 * Close reopens the calling popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;

public class SummonHeroPopupBehaviour : GenericPopupBehaviour
{
	public UIScrollList selectableList;
	public GameObject heroIconPrefab;
	public UIButton summonButton;

	/// <summary>
	/// Icon of the last pick; it is shown with frame 1 and disabled until another pick or Close
	/// resets it.
	/// </summary>
	private UIButton currentHeroButton;

	/// <summary>
	/// True from Display until the panel transition ends or the popup closes; while true, Update
	/// refits the list camera every frame.
	/// </summary>
	private bool AdaptCameras;
	/// <summary>
	/// Icon objects kept between openings; entry n belongs to the n-th hero that is shown, not the
	/// n-th hero overall.
	/// </summary>
	private List<GameObject> listOfHeroIcons;

	private Hero currentHeroOnThrone;
	private Hero chosenHero;
	private int throneId;

	public SpriteText text;

	private bool fromAsgardGate;

	private GenericPopupBehaviour   previousPopup;
	/// <summary>
	/// Set by a successful summon so Close reopens hero info on the chosen hero; cleared at the end
	/// of Close.
	/// </summary>
	private bool	heroSwitched	= false;
	/// <summary>
	/// True only when the pick is valid: a different hero type from the throne's current hero, or a
	/// chosen hero with throne id -1.
	/// </summary>
	private bool	heroSelected	= false;

	public void Display(Hero currentHeroOnThrone, int throneId, GenericPopupBehaviour caller)
	{
		previousPopup = caller;
		fromAsgardGate = false;
		heroSelected = false;
		this.currentHeroOnThrone = currentHeroOnThrone;
		this.throneId = throneId;
		Display();
	}
	
	public void Display(Hero chosenHero, GenericPopupBehaviour caller)
	{
		previousPopup = caller;
		fromAsgardGate = true;
		this.chosenHero = chosenHero;
		currentHeroOnThrone = null;
		// Unknown until the player picks; SetHeroIconClicked takes it from the picked hero's
		// throne.
		throneId = -1;
		heroSelected = false;
		Display();
	}

	public void Display()
	{
		this.StartSecureCoroutine(FillListWithHeroIcons(), null);
		AdaptCameras = true;

		summonButton.SetValueChangedDelegate(OnSummonClicked);
		summonButton.controlIsEnabled = false;
		summonButton.Color = Color.gray;
		heroSelected = false;

		text.Text = fromAsgardGate == false ? "{Hero_Switch_Desc}" : "{Hero_Switch_From_Asgard_Gate_Desc}";
		base.Display();
	}

	public void Update()
	{
		if (AdaptCameras) 
		{
			Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
		}

		// The button is enabled only when both the pick is valid and the player can change hero;
		// with a valid pick its colour turns white.
		if (GameManager.GetPlayerData().CanChangeHero() == true && heroSelected)
		{
			summonButton.controlIsEnabled = heroSelected;
			summonButton.Color = ((currentHeroOnThrone != null && chosenHero.GetHeroType() != currentHeroOnThrone.GetHeroType()) || chosenHero.GetThroneId() == -1) ? Color.white : Color.gray;

			text.Text = fromAsgardGate == false ? "{Hero_Switch_Desc}" + (GameManager.GetPlayerData().CanChangeHero() == true ? string.Empty : " {Hero_Wait_For_Arrives}") : "{Hero_Switch_From_Asgard_Gate_Desc}";
		}
		else if (GameManager.GetPlayerData().CanChangeHero() == false && heroSelected)
		{
			text.Text = (fromAsgardGate == false ? "{Hero_Switch_Desc}" : "{Hero_Switch_From_Asgard_Gate_Desc}") + (GameManager.GetPlayerData().CanChangeHero() == true ? string.Empty : " {Hero_Wait_For_Arrives}");
		}

		base.Update();
	}

	/// <summary>
	/// Stops the per-frame camera fitting and does one last fit once the panel has finished moving.
	/// </summary>
	public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
	{
		AdaptCameras = false;
		Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), selectableList);
	}

	/* superclass override */
	public override void Close()
	{
		base.Close();
		AdaptCameras = false;
	 
		if (currentHeroButton != null)
		{
			currentHeroButton.transform.FindChild("Frame").GetComponent<PackedSprite>().SetFrame(0,0);
		}

		// Hotel popups simply reopen; hero info reopens on the new hero after a switch, otherwise
		// on the throne's current hero.
		if(previousPopup != null)
		{
			if(previousPopup is HeroHotelPopupBehaviour)
				(previousPopup as HeroHotelPopupBehaviour).Display();
			else if(previousPopup is HeroInfoPopupBehaviour)
				(previousPopup as HeroInfoPopupBehaviour).Display(heroSwitched ? chosenHero : currentHeroOnThrone);
		}
		heroSwitched = false;
	}

	/* superclass override */
	public void CloseWithoutFading()
	{
		base.CloseWithoutFading();
		AdaptCameras = false;
	}

	public IEnumerator FillListWithHeroIcons()
	{
		// A new tracking list is made only when the scroll list is empty; otherwise the existing
		// icons are reused.
		if (selectableList.Count == 0)
		{
			listOfHeroIcons = new List<GameObject>();
		}

		int decreaser = 0;

		// Counts heroes that will be left out, e.g. 6 heroes with 2 left out need 4 icons.
		for(int i = 0; i < GameManager.GetPlayerData().heroes.Count; i++){ if(GameManager.GetPlayerData().heroes[i].IsOnThrone(fromAsgardGate)) decreaser++; }

		while (listOfHeroIcons.Count < (GameManager.GetPlayerData().heroes.Count - decreaser))
		{
			var listItem = Instantiate(heroIconPrefab) as GameObject;
			listItem.transform.localPosition = new Vector3(0, 0, -0.1f);
			listItem.AddComponent("UIListItemContainer");
			listItem.transform.localScale = new Vector3(1.5f, 1.5f, 1f);
			listOfHeroIcons.Add(listItem);
			selectableList.AddItem(listItem);
		}

		// Extra icons are removed from the end of both lists together so their indexes stay
		// matched.
		while (listOfHeroIcons.Count > (GameManager.GetPlayerData().heroes.Count - decreaser))
		{
			listOfHeroIcons.RemoveAt(listOfHeroIcons.Count - 1);
			selectableList.RemoveItem(selectableList.Count - 1, true);
		}

		Hero currentHero = null;

		int iconCounter = 0;

		for(int i = 0; i < GameManager.GetPlayerData().heroes.Count; i++)
		{
			currentHero = GameManager.GetPlayerData().heroes[i];
			bool available = currentHero.IsOnThrone(fromAsgardGate);

			if (available == true)
			{
				// A skipped hero uses no icon; iconCounter advances only for heroes that are
				// shown.
				continue;
			}
			var listItem = listOfHeroIcons[iconCounter];

			int throneId = currentHero.GetThroneId();

			// In gate mode, a hero whose throne is training is shown as in training and cannot be
			// clicked.
			if (fromAsgardGate == true && GameManager.GetPlayerData().isThroneTrainingHero(throneId))
			{
				listItem.GetComponent<HeroIconBehaviour>().Display(false, false, "{Troop_Name_" + currentHero.type + "}", 0, ShopStats.Currency.Gems, (int)currentHero.GetHeroType(), currentHero.GetLevel(), "{hero_in_training}", true);
				listItem.GetComponent<HeroIconBehaviour>().HideStamp();
				listItem.GetComponent<UIButton>().controlIsEnabled = false;
			}
			else
			{
				listItem.GetComponent<HeroIconBehaviour>().Display(available, false, "{Troop_Name_" + currentHero.type + "}", 0, ShopStats.Currency.Gems, (int)currentHero.GetHeroType(), currentHero.GetLevel(), (fromAsgardGate == false ? "{hero_available}" : "{hero_on_throne}"), currentHero.GetThroneId() == throneId ? false : available);
				listItem.GetComponent<HeroIconBehaviour>().HideStamp();
				listItem.GetComponent<UIButton>().Data = currentHero;
				listItem.GetComponent<UIButton>().controlIsEnabled = !available;

				if (available == true)
				{
					listItem.GetComponent<UIButton>().RemoveValueChangedDelegate(ItemClicked);
				}
				else
				{
					listItem.GetComponent<UIButton>().SetValueChangedDelegate(ItemClicked);
				}
			}

			// Pauses 0.1 s once, after the hero at index 4 is set up; if that hero was skipped,
			// the loop never pauses.
			if (i == 4)
			{
				yield return new WaitForSeconds(0.1f);
			}

			iconCounter++;
		}
	}

	public void ItemClicked(IUIObject obj)
	{
		SetHeroIconClicked(obj as UIButton);
	}

	public void SetHeroIconClicked(UIButton button)
	{
		// The previous pick loses its highlight and has its enabled state reset from IsOnThrone
		// with the mode flag inverted.
		if (currentHeroButton != null)
		{
			currentHeroButton.controlIsEnabled = (currentHeroButton.Data as Hero).IsOnThrone(!fromAsgardGate);
			currentHeroButton.transform.FindChild("Frame").GetComponent<PackedSprite>().SetFrame(0,0);
		}

		// In gate mode the click picks the hero whose throne receives chosenHero; from a throne it
		// picks chosenHero itself.
		if (fromAsgardGate)
		{
			currentHeroOnThrone = button.Data as Hero;
			throneId = currentHeroOnThrone.GetThroneId();
		}
		else
		{
			chosenHero =  button.Data as Hero;
		}

		currentHeroButton = button;
		currentHeroButton.controlIsEnabled = false;
		currentHeroButton.transform.FindChild("Frame").GetComponent<PackedSprite>().SetFrame(0,1);
		// E.g. a throne holding type A with a picked type B is valid; picking type A is valid only
		// if the chosen hero's throne id is -1.
		heroSelected = (currentHeroOnThrone != null && chosenHero.GetHeroType() != currentHeroOnThrone.GetHeroType()) || chosenHero.GetThroneId() == -1;
	}

	public void OnSummonClicked(IUIObject obj)
	{
		// If the hero cannot be changed yet, the click does nothing and the popup stays open.
		if(GameManager.GetPlayerData().CanChangeHero())
		{
			GameManager.GetPlayerData().ChangeHeroOnThrone(throneId, chosenHero.GetHeroType());
			heroSwitched = true;
			Close();
		}
	}
}
