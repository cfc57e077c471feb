/*
 * Sets up one hero slot's sprites and labels. Display fills a regular slot from availability, lock
 * state, price and currency. DisplayForQuest shows only the hero picture. DisplayEmpty turns the
 * slot into a question-mark placeholder. Each method only switches the objects it names, so pieces
 * hidden by DisplayEmpty or DisplayForQuest (icon, name label, banner text, name banner) stay
 * hidden if Display is called later on the same slot.
 */
using UnityEngine;

public class HeroIconBehaviour : MonoBehaviour {
	public PackedSprite frame;
	public PackedSprite background;

	public GameObject Lock;
	public GameObject QuestionMark;
	
	
	public PackedSprite NameBanner;
	public PackedSprite Frame;
	public PackedSprite AvailabilityBanner;
	public SpriteText NameLabel;
	public SpriteText AvailabilityBannerText;
	public PackedSprite heroIcon;
	public GameObject stamp;
	public GameObject newLabel;
	
	public void Display(bool available, bool locked, string NameTag, int price, SOLNOZO.Model.ShopStats.Currency currType, int heroType, int level, string label, bool grayOut) {
		NameLabel.Text = NameTag;
		heroIcon.SetFrame(0, heroType);
		QuestionMark.SetActive(false);
		// Only unavailable heroes can count as new, and the new label and stamp never show
		// together: the stamp appears only for a hero that is not new and that the player data has
		// not recorded as seen.
		bool isNew = !available && SOLNOZO.Model.WorldStats.GetInstance().IsHeroNew((SOLNOZO.Model.HeroStats.Type)heroType);
		newLabel.SetActive(isNew);
		stamp.SetActive(!isNew && !GameManager.GetPlayerData().WasHeroSeen((SOLNOZO.Model.HeroStats.Type)heroType));
		AvailabilityBanner.gameObject.SetActive(true);
		// Reset to 18 on every call, because an earlier call may have shrunk the text for a large
		// price.
		AvailabilityBannerText.SetCharacterSize(18);
		if (available) {
			AvailabilityBannerText.transform.localPosition = new Vector3(0, 2, -0.1f);
			AvailabilityBannerText.Text = "{level} " + level;
		}
		else {
			AvailabilityBannerText.transform.localPosition = new Vector3(0, 12, -0.1f);
			if (currType == SOLNOZO.Model.ShopStats.Currency.Gems) {
				// A zero gem price shows the caller's label instead of a number.
				AvailabilityBannerText.Text = price == 0 ? label : price + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(currType);
			}
			else {
				AvailabilityBannerText.Text = SOLNOZO.Model.WorldStats.AddSpacesForBigNumbers(price.ToString()) + " " + SOLNOZO.Model.WorldStats.GetCurrencyCharacter(currType);
				// Large prices get smaller text, for example 1500000 gives 14, 50000 gives 16 and
				// 9999 keeps 18.
				if (price > 999999) {
					AvailabilityBannerText.SetCharacterSize(14);
				}
				else if (price > 9999) {
					AvailabilityBannerText.SetCharacterSize(16);
				}
			}
			
		}
		// Locked takes precedence over grayOut and makes the icon half-transparent gray.
		heroIcon.SetColor(locked ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : (grayOut ? Color.gray : Color.white));
		Frame.SetColor(grayOut ? Color.gray : Color.white);
		AvailabilityBanner.SetFrame(0, available ? 0 : 1);
		AvailabilityBanner.SetColor(available ? Color.white : SOLNOZO.Model.WorldStats.STANDARD_BLUE_BANNER);
		NameBanner.SetFrame(0, available ? 0 : 1);
		Lock.SetActive(locked);
		// A locked slot hides the banner that was switched on above, but its text is still set.
		AvailabilityBanner.gameObject.SetActive(!locked);
	}
	
	public void DisplayForQuest(int type) {
		newLabel.SetActive(false);
		stamp.SetActive(false);
		AvailabilityBanner.gameObject.SetActive(false);
		NameBanner.gameObject.SetActive(false);
		heroIcon.SetFrame(0, type);
	}
	
	public void DisplayEmpty() {
		newLabel.SetActive(false);
		heroIcon.gameObject.SetActive(false);
		NameLabel.gameObject.SetActive(false);
		AvailabilityBannerText.gameObject.SetActive(false);
		QuestionMark.SetActive(true);
		// Frame 1 and the blue color match the unavailable look that Display uses.
		AvailabilityBanner.SetFrame(0, 1);
		AvailabilityBanner.SetColor(SOLNOZO.Model.WorldStats.STANDARD_BLUE_BANNER);
		HideStamp();
		NameBanner.SetFrame(0, 1);
	}
	
	public void HideStamp() {
		stamp.SetActive(false);
	}
}
