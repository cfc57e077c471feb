/*
 * The left menu of the info popups (news, replays, war log, guild bonus, promo code). ShowStamps puts
 * on each menu entry a stamp with the number of new things on that page (the same counts as the
 * village's notification stamp), hidden when there are none; UnlockPromoCode shows or hides the promo
 * code entry. Its buttons switch the open popup to their pages.
 */
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class PopupLeftMenuBehaviour : MonoBehaviour
{
	[SerializeField]
	private GameObject m_changelogStamp;
	[SerializeField]
	private GameObject m_replaysStamp;
	[SerializeField]
	private GameObject m_warLogStamp;
	[SerializeField]
	private GameObject m_guildBonusStamp;
	[SerializeField]
	private UIButton m_promoCodeButton;

	public void ShowStamps()
	{
		Player player = GameManager.GetPlayerData();
		UberInfoPopupBehaviour uberInfoPopup = ImportantGameObjectHolder.editUIManager.uberInfoPopup;

		int newReplays = 0;
		List<Replay> replays = player != null ? player.GetReplays() : null;
		if (replays != null)
		{
			for (int i = 0; i < replays.Count; i++)
			{
				if (!replays[i].seen)
				{
					++newReplays;
				}
			}
		}

		SetStamp(m_changelogStamp, (player != null && !player.IsChangelogOnCooldown()) ? 1 : 0);
		SetStamp(m_replaysStamp, newReplays);
		SetStamp(m_warLogStamp, uberInfoPopup.WarLogPopup.GetNewWarLogNumber());
		SetStamp(m_guildBonusStamp, uberInfoPopup.GuildBonusPopup.GetNewGiftsNumber());
	}

	public void UnlockPromoCode(bool enable)
	{
		m_promoCodeButton.gameObject.SetActive(enable);
	}

	// the menu's buttons: each shows its page in the open popup
	public void OnGiftsButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.Gifts);
	}

	public void OnNewsButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.Changelog);
	}

	public void OnReplaysButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.Replays);
	}

	public void OnWarLogButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.Wars);
	}

	public void OnGuildBonusButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.GuildBonus);
	}

	public void OnPromoCodeButton()
	{
		SwitchPage(UberInfoPopupBehaviour.Page.PromoCode);
	}

	private void SwitchPage(UberInfoPopupBehaviour.Page page)
	{
		ImportantGameObjectHolder.editUIManager.uberInfoPopup.SwitchPage(page);
	}

	private void SetStamp(GameObject stamp, int number)
	{
		stamp.SetActive(number != 0);
		stamp.transform.Find("Label").GetComponent<SpriteText>().Text = number.ToString();
	}
}
