/*
 * Offers to recruit missing troops instantly before a battle, paying gems alongside the beer and
 * nectar cost shown. Display retitles the popup for guild-war battles. With troops to recruit, it
 * computes the costs, shows the troop list and opens the popup; with an empty dictionary it skips
 * the popup, stops attack-map coroutines and recruits at zero gem cost. Buying checks for usable
 * troops before spending gems, and any failure shows a message whose OK leaves the battle. Closing
 * cancels the recruitment with the same stored gem cost.
 */
using UnityEngine;
using SOLNOZO.Helpers;
using SOLNOZO.Model;
using System.Collections.Generic;

public class InstantBattlePopupBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private SpriteText m_titleLabel;
    [SerializeField]
    private SpriteText m_buttonLabel;
	public TroopListBehaviour troopList;
	public SpriteText costLabel;
	public UIButton buyButton;
	private Dictionary<int, int> m_troopsToRecruit;
    /// <summary>
    /// It is set only when there are troops to recruit, and both buy and close pass this same
    /// amount on.
    /// </summary>
    private IntProtected m_gemsCost;
	
	public void Display(Dictionary<int, int> troopsToRecruit)
	{
      if (GameManager.GetBattleContext() != null && GameManager.GetBattleContext().isGuildWarBattle)
      {
          m_titleLabel.SetText("{instant_recruit_title}");
          m_buttonLabel.SetText("{instant_recruit_button}");
      }

		if (troopsToRecruit.Count > 0)
		{
			m_troopsToRecruit = troopsToRecruit;
			gameObject.SetActive(true);
			InitComponents();
			int nectarCost = 0;
			int beerCost = 0;
			// Returns the gem cost and fills beer and nectar costs through the ref arguments.
			int cost = GameManager.GetPlayerData().GetInstantBattleCostInGems(troopsToRecruit, ref beerCost, ref nectarCost);
			// The nectar part is left out when its cost is zero or less; 200 beer, 0 nectar and 15
			// gems lists only the beer and gem amounts.
			costLabel.Text = "{instant_battle_cost} " + beerCost +
					" " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Beer) +
					(nectarCost <= 0 ? string.Empty : "   " + nectarCost + " "
						+ WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar)) +
					"   " + cost + " "
						+ WorldStats.GetCurrencyCharacter(ShopStats.Currency.Gems);

            m_gemsCost = new IntProtected(cost);
			PrepareTroopList(troopsToRecruit);
			Display();
		}
		else
		{
			ImportantGameObjectHolder.attackMapManager.StopAllCoroutines();
            GameManager.Instance.RecruitInstantly(0);
		}
	}
	
	private void InitComponents()
	{
		// Routes the buy and close buttons to this popup, so closing goes through
		// CloseInstantBattlePopup and reports the cancellation.
		buyButton.scriptWithMethodToInvoke = this;
		CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
        CloseButton.GetComponent<UIButton>().methodToInvoke = "CloseInstantBattlePopup";
	}
	
	private void PrepareTroopList(Dictionary<int, int> troopsToRecruit)
	{
		troopList.gameObject.SetActive(true);
        // Registers the troop list's TransitionEnd as a temporary transition delegate on the
        // panel.
        panel.AddTempTransitionDelegate(this.troopList.TransitionEnd);
        troopList.ShowForInstantRecruit(troopsToRecruit, 
                                        GameManager.GetPlayerData().HasNectar());
	}
	
	public void BuyInstantBattle()
	{
		Player player = GameManager.GetPlayerData();
		// The troop check runs first, so no gems are spent when the battle could not start anyway.
		if (!HasAnyTroopToStartBattle(player))
		{
			ShowNoTroopMessage();
		}
		else if (player.RecruitInstantBattleTroopsForGems(m_troopsToRecruit))
		{
            // The button is disabled after a successful purchase so a further click cannot buy
            // again.
            buyButton.SetControlState(UIButton.CONTROL_STATE.DISABLED);
            ImportantGameObjectHolder.attackMapManager.StopAllCoroutines();
			GameManager.Instance.RecruitInstantly(m_gemsCost.Get());
		}
		else
		{
			ShowNoHCMessage();
		}
	}
	
	private bool HasAnyTroopToStartBattle(Player player)
	{
		// This flag is set when any troop being recruited is not a nectar tavern unit.
		bool hasAnyNectarTavernTroopToRecruit = false;
		foreach (KeyValuePair<int, int> troopToRecruit in m_troopsToRecruit)
		{
			TroopStats stats = WorldStats.GetInstance().GetTroopStats(troopToRecruit.Key);
			if (!stats.IsNectarTavernUnit())
			{
				hasAnyNectarTavernTroopToRecruit = true;
			}
		}
		// A battle can start if the player already has fighting troops, is recruiting any
		// non-nectar-tavern troop, or has nectar.
		return player.GetTotalTroopsCountThatCanFight() > 0 || hasAnyNectarTavernTroopToRecruit || player.HasNectar();
	}
	
	public void CloseInstantBattlePopup()
	{
        GameManager.Instance.CancelRecruitInstantly(m_gemsCost.Get());
		Close();
	}

	private void ShowNoTroopMessage()
	{
		MessagePopupBehaviour.DisplayMessage("{message_notenoughtroops_title}", 
													"{message_notenoughtroops_text}", 
													"{OK}",
													LeaveBattleScene, LayerMask.NameToLayer("Top"));
	}
	
	private void ShowNoHCMessage()
	{
		MessagePopupBehaviour.DisplayMessage("{message_notenoughgems_title}",
													"{message_notenoughgems_text}", 
													"{OK}",
													LeaveBattleScene, LayerMask.NameToLayer("Top"));
	}
	
	/// <summary>
	/// Used as the OK callback of both failure messages: it dismisses the message and the popup
	/// without fading, then leaves the battle.
	/// </summary>
	public void LeaveBattleScene(IUIObject obj)
	{
		MessagePopupBehaviour.DismissWithoutFading();
		CloseWithoutFading();
		ImportantGameObjectHolder.attackUIManager.LeaveBattle();
	}
}
