/*
 * Shows one guild donation track (donation size, guild size or guild wars) with its level, stars,
 * icons, progress toward the next level and a cooldown until the next donation. Init picks the
 * track's progress bar and info popup and stores the guild. UpdateValues then fills in numbers
 * from a per-type table of level stats and redraws the icons from the guild's stored level for
 * that track. The donate button and the timer label are shown one at a time:
 * InitDonationExpirationLabels sets them from a timestamp, and
 * UpdateTimestampForDonationExpiration counts down and brings the button back once the time runs
 * out.
 */
using System;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

class ContributionListItem : MonoBehaviour
{
	[SerializeField]
	public UIButton m_button;
	[SerializeField]
	private UIProgressBar m_goldProgressBar;
	[SerializeField]
	private UIProgressBar m_beerProgressBar;
	[SerializeField]
	private SpriteText m_progressBarText;
	[SerializeField]
	private SpriteText m_levelLabel;
	[SerializeField]
	private SpriteText m_valueLabel;
	[SerializeField]
	private SpriteText m_valueSubtextLabel;
	[SerializeField]
	private SpriteText m_timerLabel;
	[SerializeField]
	private SpriteText m_titleLabel;
	[SerializeField]
	private GameObject m_starPrefab;
	[SerializeField]
	private GameObject m_starsParent;
	[SerializeField]
	private PackedSprite m_guildSizeIcon;
	[SerializeField]
	private GameObject[] m_donationSizeIcons;
	[SerializeField]
	private GameObject m_warIconRoot;
	[SerializeField]
	private GameObject m_maxLevelLabel;
	[SerializeField]
	private GameObject m_nextLevelStuff;
	[SerializeField]
	private UIButton m_infoButton;

	/// <summary>
	/// Holds whichever of the gold or beer bars Init chose; UpdateValues writes only to this one.
	/// </summary>
	UIProgressBar m_progressBar;
	public GuildDonationStats.Type m_type;
	Guild m_guild;

	public void Init(GuildDonationStats.Type type, EZValueChangedDelegate del, Guild guild, string title)
	{
		this.m_type = type;
		this.m_button.SetValueChangedDelegate(del);
		this.m_guild = guild;
		this.m_titleLabel.Text = title;

		// Only the donation size track uses the beer bar; the other bar is hidden and its
		// component disabled.
		if (type == GuildDonationStats.Type.DONATION_SIZE)
		{
			this.m_progressBar = this.m_beerProgressBar;
			this.m_goldProgressBar.gameObject.SetActive(false);
			this.m_goldProgressBar.enabled = false;
		}
		else
		{
			this.m_progressBar = this.m_goldProgressBar;
			this.m_beerProgressBar.gameObject.SetActive(false);
			this.m_beerProgressBar.enabled = false;
		}

		if (type == GuildDonationStats.Type.DONATION_SIZE)
		{
			this.m_infoButton.SetValueChangedDelegate(new EZValueChangedDelegate(ShowDonationSizeDetails));
		}
		else if (type == GuildDonationStats.Type.GUILD_SIZE)
		{
			this.m_infoButton.SetValueChangedDelegate(new EZValueChangedDelegate(ShowGuildSizeDetails));
		}
		else
		{
			this.m_infoButton.SetValueChangedDelegate(new EZValueChangedDelegate(ShowGuildTrumpetersDetails));
		}

		this.UpdateIcon();
	}

	/// <summary>
	/// Stars count levels within a tier, while the icon set marks the tier. For donation size level
	/// 7, (7-1)%5+1 gives 2 stars, the second icon shows (7&gt;5) and the third does not; for guild
	/// size level 7 the icon frame is (7-1)/5 = 1.
	/// </summary>
	private void UpdateIcon()
	{
		this.m_guildSizeIcon.gameObject.SetActive(m_type == GuildDonationStats.Type.GUILD_SIZE);
		this.m_donationSizeIcons[0].SetActive(m_type == GuildDonationStats.Type.DONATION_SIZE);
		this.m_donationSizeIcons[1].SetActive(m_type == GuildDonationStats.Type.DONATION_SIZE);
		this.m_donationSizeIcons[2].SetActive(m_type == GuildDonationStats.Type.DONATION_SIZE);
		this.m_warIconRoot.SetActive(m_type == GuildDonationStats.Type.GUILD_WARS);

		if (m_type == GuildDonationStats.Type.DONATION_SIZE)
		{
			m_donationSizeIcons[1].SetActive(m_guild.donationSizeDonationsLevel > 5);
			m_donationSizeIcons[2].SetActive(m_guild.donationSizeDonationsLevel > 10);
			ShowStars((m_guild.donationSizeDonationsLevel - 1) % 5 + 1);
		}
		else if (m_type == GuildDonationStats.Type.GUILD_SIZE)
		{
			this.m_guildSizeIcon.SetFrame(0, (this.m_guild.guildSizeDonationsLevel - 1) / 5);
			ShowStars((m_guild.guildSizeDonationsLevel - 1) % 5 + 1);
		}
		else if (m_type == GuildDonationStats.Type.GUILD_WARS)
		{
			// Wars tiers are three levels wide, so level 5 gives (5-1)%3+1 = 2 stars; the horn
			// icons are placed once the loader hands back their root.
			ShowStars((m_guild.guildWarsDonationsLevel - 1) % 3 + 1);
			this.m_warIconRoot.GetComponent<SpriteLoader>().Load(SetWarhornIcons);
		}
	}

	public void UpdateValues(List<List<GuildDonationStats>> donationStats, string labelText, int donationsLevel, long donations)
	{
		// The table is indexed by the track type's numeric value, and entry donationsLevel-1 holds
		// the current level, so donationsLevel must be at least 1.
		int maxLevel = donationStats[(int)this.m_type].Count;

		this.m_levelLabel.SetText("{guild_donation_page_donation_level}", "$l", donationsLevel.ToString());
		this.m_valueLabel.Text = donationStats[(int)this.m_type][donationsLevel - 1].GetValue().ToString();
		this.m_valueSubtextLabel.Text = labelText;

		this.m_maxLevelLabel.SetActive(donationsLevel >= maxLevel);
		this.m_nextLevelStuff.SetActive(donationsLevel < maxLevel);

		// Progress is measured within the current step: with a current total price of 1000, a
		// next-level total of 1500 (difference 500) and 1200 donated, the bar reads 0.4 and the
		// text shows 300 left.
		if (donationsLevel < maxLevel)
		{
			m_progressBar.Value = (donations - donationStats[(int)this.m_type][donationsLevel - 1].GetTotalPrice()) / (float)donationStats[(int)this.m_type][donationsLevel].GetPriceDiffFromPreviousLevel();
			m_progressBarText.Text = WorldStats.AddSpacesForBigNumbers((donationStats[(int)this.m_type][donationsLevel].GetTotalPrice() - donations).ToString());
		}

		this.UpdateIcon();
	}

	/// <summary>
	/// Expects three horn children under the loaded root. Levels 4 to 6 show two horns side by side
	/// at -25 and 25; at other levels the first horn sits at 0 and the second, shown only above
	/// level 6, sits at 50.
	/// </summary>
	private void SetWarhornIcons(GameObject warhornIconRoot)
	{
		GameObject[] warhornIcons = new GameObject[3] { warhornIconRoot.transform.GetChild(0).gameObject,
			warhornIconRoot.transform.GetChild(1).gameObject,
			warhornIconRoot.transform.GetChild(2).gameObject };

		warhornIcons[1].SetActive(m_guild.guildWarsDonationsLevel > 3);
		warhornIcons[2].SetActive(m_guild.guildWarsDonationsLevel > 6);

		if (m_guild.guildWarsDonationsLevel > 3 && m_guild.guildWarsDonationsLevel <= 6)
		{
			warhornIcons[0].transform.localPosition = new Vector3(-25f, 0, 0);
			warhornIcons[1].transform.localPosition = new Vector3(25, 0, 0);
		}
		else
		{
			warhornIcons[0].transform.localPosition = new Vector3(0f, 0, 0);
			warhornIcons[1].transform.localPosition = new Vector3(50, 0, 0);
		}
	}

	public void UpdateTimestampForDonationExpiration(long expirationTick)
	{
		// The countdown runs only while the button is hidden; once the button is shown again,
		// later calls do nothing.
		if (!m_button.gameObject.activeInHierarchy)
		{
			// Ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds to compare
			// with the game clock, and dividing the difference by 1000 gives whole seconds.
			int secondsLeft = (int)((expirationTick / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L);
			if (secondsLeft <= 0)
			{
				m_button.gameObject.SetActive(true);
				m_timerLabel.gameObject.SetActive(false);
			}
			else
			{
				m_timerLabel.SetText("{guild_donation_next_donation_in}", "$t", WorldStats.ConvertSecondsToString(secondsLeft));
			}
		}
	}

	public void ShowStars(int amount)
	{
		float starXSpacing = 75f;
		// Centres the row on zero: for 3 stars the start is -112.5 + 37.5 = -75, which puts the
		// stars at -75, 0 and 75.
		float starXStartPoint = starXSpacing * amount * -0.5f + starXSpacing * 0.5f;

		// The row is rebuilt only when the child count differs from the requested amount; an equal
		// count leaves the existing stars as they are.
		if (this.m_starsParent.transform.childCount != amount)
		{
			for (int i = 0; i < this.m_starsParent.transform.childCount; i++)
			{
				UnityEngine.Object.Destroy(this.m_starsParent.transform.GetChild(i).gameObject);
			}
			for (int j = 0; j < amount; j++)
			{
				GameObject star = UnityEngine.Object.Instantiate(this.m_starPrefab, Vector3.zero, Quaternion.identity) as GameObject;
				star.transform.parent = m_starsParent.transform;
				star.layer = this.m_starsParent.layer;
				star.transform.localPosition = new Vector3(starXStartPoint + starXSpacing * j, 0f, -0.1f);
				star.transform.localScale = star.transform.localScale * 3f;
			}
		}
	}

	/// <summary>
	/// Returns false if this prefab is already destroyed or its button or timer label is invalid,
	/// so the caller can stop updating it
	/// </summary>
	public bool InitDonationExpirationLabels(string sourceDonationTimestamp, ref long donationTicks)
	{
		// The this == null check relies on Unity's overloaded equality, which reports destroyed
		// components as null.
		if (this == null || this.m_button == null || this.m_timerLabel == null)
		{
			// something's wrong
			return false;
		}

		// A timestamp of "0" means a donation is available now, so the button shows. Any other
		// value is parsed, the countdown label shows instead, and the parsed ticks are written
		// back to the caller.
		this.m_button.gameObject.SetActive(sourceDonationTimestamp == "0");
		this.m_timerLabel.gameObject.SetActive(sourceDonationTimestamp != "0");

		if (sourceDonationTimestamp != "0")
		{
			donationTicks = WorldStats.ParseDateTime(sourceDonationTimestamp).Ticks;
			m_timerLabel.SetText("{guild_donation_next_donation_in}", "$t", WorldStats.ConvertSecondsToString((int)((donationTicks / 10000L - GameManager.GetTimeNowInMiliseconds()) / 1000L)));
		}
		// everything's alright
		return true;
	}

	#region details
	public void ShowDonationSizeDetails(IUIObject obj)
	{
		DetailsPopupBehaviour.DisplayDetails("{DONATION_SIZE_DETAILS}");
	}

	public void ShowGuildSizeDetails(IUIObject obj)
	{
		DetailsPopupBehaviour.DisplayDetails("{GUILD_SIZE_DETAILS}");
	}

	public void ShowGuildTrumpetersDetails(IUIObject obj)
	{
		DetailsPopupBehaviour.DisplayDetails("{GUILD_TRUMPETERS_DETAILS}");
	}
	#endregion
}
