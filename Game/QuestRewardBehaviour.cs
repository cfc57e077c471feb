/*
 * Draws a list of Bonus rewards as up to three stacked icons and one text label. Display clears
 * the earlier icons, checks once whether any hero bonus is present, counts how many icons fit, and
 * passes each bonus to DisplaySingleItem, which creates the icon for its type and adds a text
 * line. When a hero is present, only hero bonuses get icons and the frame is hidden, while every
 * bonus still adds its text. Placement, scale and tilt come from three tables indexed by icon
 * count and slot. DisplayRewardTaken replaces everything with a single marker for a reward already
 * taken.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

class QuestRewardBehaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject m_heroIconPrefab;
    [SerializeField]
    private GameObject m_troopIconPrefab;
    [SerializeField]
    private GameObject m_currencyIconPrefab;
    [SerializeField]
    private GameObject m_artifactIconPrefab;
    [SerializeField]
    private GameObject m_artifactFramePrefab;
    [SerializeField]
    private SpriteText m_label;
    [SerializeField]
    private GameObject m_frame;
    [SerializeField]
    private PackedSprite m_background;
    /// <summary>
    /// Icons this component created; CleanList destroys them before the next display.
    /// </summary>
    private List<GameObject> m_listOfIconsDisplayed;
    string m_text;
    /// <summary>
    /// Once DisplayBigIcon sets this flag, it stays set, so every later Display on this instance
    /// also enlarges its icons by 1.4.
    /// </summary>
    bool m_bigIcon = false;

    /// <summary>
    /// The row is the icon count minus one and the column is the slot; for example, two icons use
    /// row 1 with slots 0 and 1. Later slots sit slightly back on z.
    /// </summary>
    private Vector3[][] m_positionOffsets = new Vector3[][]{
        new Vector3[]{new Vector3(0,0,0)}, // 1
        new Vector3[]{new Vector3(25f, -7.5f, 0), new Vector3(-66.5f, 46f, 0.01f)}, //2
        new Vector3[]{new Vector3(2f, -15f, 0), new Vector3(-63.5f, 40f, 0.01f), new Vector3(57f, 70f, 0.01f)} //3
    };
    private Vector3[][] m_scaleOffsets = new Vector3[][]{
        new Vector3[]{new Vector3(1f, 1f, 0.01f)},
        new Vector3[]{new Vector3(0.92f, 0.92f, 0.01f), new Vector3(0.84f, 0.84f, 0.01f)},
        new Vector3[]{new Vector3(0.88f, 0.88f, 0.01f), new Vector3(0.76f, 0.76f, 0.01f), new Vector3(0.64f, 0.64f, 0.01f)}
    };
    private Vector3[][] m_rotationOffsets = new Vector3[][]{
        new Vector3[]{new Vector3(0,0,0)},
        new Vector3[]{new Vector3(0,0,-10f), new Vector3(0,0,10f)},
        new Vector3[]{new Vector3(0,0,0), new Vector3(0,0,15f), new Vector3(0,0,-15f)}
    };

    /// <summary>
    /// Base scale for each icon type, later multiplied by the scale table entry for its slot.
    /// </summary>
    private const float HERO_REWARD_SCALE = 2.4f;
    private const float TROOP_REWARD_SCALE = 0.8f;
    private const float CURRENCY_REWARD_SCALE = 1.1f;
    private const float ARTIFACT_REWARD_SCALE = 0.7f;
    private const float ARTIFACT_FRAME_SCALE = 2.77f;
    private const int MAX_REWARDS_SHOWN = 3;

    private void CleanList()
    {
        if (m_listOfIconsDisplayed != null)
        {
            // The loop runs backwards so RemoveAt does not shift entries it has not visited yet.
            // Entries that already compare null are left in the list.
            for (int i = m_listOfIconsDisplayed.Count-1; i >= 0; i--)
            {
                if (m_listOfIconsDisplayed[i] != null)
                {
                    Destroy(m_listOfIconsDisplayed[i]);
                    m_listOfIconsDisplayed.RemoveAt(i);
                }
            }
        }
        else
        {
            // The list is created on the first call, which must happen before DisplaySingleItem or
            // DisplayRewardTaken adds to it.
            m_listOfIconsDisplayed = new List<GameObject>();
        }
    }

    private void ResetChildTransform(GameObject obj, float scale, float zorder = 0f)
    {
        // Keeps z scale at 1 while x and y take the given scale; zorder puts children, such as the
        // artifact frame, in front of or behind their parent.
        obj.transform.localPosition = new Vector3(0, 0, zorder);
        obj.transform.localScale = new Vector3(scale, scale, 1);
    }

    /// <summary>
    /// Display passes j both as position and by ref, so position equals the number of icons placed
    /// so far, and j advances only when an icon is kept.
    /// </summary>
    private void DisplaySingleItem(int position, int totalAmount, Bonus item, bool isHeroPresent, ref int j)
    {
        GameObject tempIcon = null;
        int amount;

        // Instantiate given icon's prefab
        if (item is HeroBonus)
        {
            // Hero icons are created whether or not isHeroPresent is set. In the text, the first
            // line gets the new-hero heading, and the name appears in the quest banner color.
            tempIcon = (GameObject)Instantiate(m_heroIconPrefab);
            tempIcon.transform.parent = transform;
            ResetChildTransform(tempIcon, HERO_REWARD_SCALE);

            Destroy(tempIcon.GetComponent<UIButton>());
            tempIcon.GetComponent<HeroIconBehaviour>().DisplayForQuest((int)((HeroBonus)item).Hero);
                
            // Text modification
            m_text += ((m_text != string.Empty) ? "\n" : "{Quest_New_Hero}:\n") + WorldStats.GetInstance().CurrentQuest.BannerColor + 
                LanguageDictionary.Instance.GetText("Troop_Name_" + HeroStats.HeroTroopId[(int)((HeroBonus)item).Hero]).ToUpper() + " !" + Color.white;

        }
        else if (item is FixedTroopBonus)
        {
            // With a hero in the list, other bonuses get no icon but still add their text line.
            if (!isHeroPresent)
            {
                tempIcon = (GameObject)Instantiate(m_troopIconPrefab);
                tempIcon.transform.parent = transform;
                ResetChildTransform(tempIcon, TROOP_REWARD_SCALE);

                // Search troop frame as the sprite holder and show only the troop frame required
                foreach (Transform child in tempIcon.transform)
                {
                    if (child.name != "SmallThumbTroop")
                    {
                        child.gameObject.SetActive(false);
                    }
                    else
                    {
                        // Only the SmallThumbTroop child stays visible, and its frame is the troop
                        // id minus one; for example, troop 3 uses frame 2.
                        child.GetComponent<PackedSprite>().SetFrame(0, (((FixedTroopBonus)item).Troop - 1));
                    }
                }
            }

            // Text modification
            m_text += ((m_text != string.Empty) ? "\n" : string.Empty) + ((FixedTroopBonus)item).Amount + " x {Troop_Name_" + ((FixedTroopBonus)item).Troop + "}";
        }
        else if (item is CurrencyBonus)
        {
            if (!isHeroPresent)
            {
                tempIcon = (GameObject)Instantiate(m_currencyIconPrefab);
                tempIcon.transform.parent = transform;
                ResetChildTransform(tempIcon, CURRENCY_REWARD_SCALE);

                // Change currency sprite, the order for current currency (gold, cash, blood, nectar) to sprite is (0,1,3,2)
                tempIcon.GetComponent<PackedSprite>().SetFrame(0, ((((CurrencyBonus)item).Currency == ShopStats.Currency.Nectar) ? 3 : (int)((CurrencyBonus)item).Currency));
            }

            // Calculate correct amount to show the player
            amount = GameManager.GetPlayerData().GetCurrencyAmountFromBonus(item as CurrencyBonus);
            // The amount shown comes from player data for this bonus, not from the bonus directly.
            m_text += ((m_text != string.Empty) ? "\n" : string.Empty) + amount + " " + WorldStats.GetCurrencyCharacter(((CurrencyBonus)item).Currency);
        }
        else if (item is MasterCraftingBonus)
        {
            // A FreeHeroItemCraftBonus uses frame 4 and the item token text, and any other master
            // crafting bonus uses frame 5 and the artifact token text.
            bool isItemToken = (item as MasterCraftingBonus) is FreeHeroItemCraftBonus;
            if (!isHeroPresent)
            {
                tempIcon = (GameObject)Instantiate(m_currencyIconPrefab);
                tempIcon.transform.parent = transform;
                ResetChildTransform(tempIcon, CURRENCY_REWARD_SCALE);

                tempIcon.GetComponent<PackedSprite>().SetFrame(0, ((!isItemToken) ? 5 : 4));
            }

            MasterCraftingBonus craftToken = item as MasterCraftingBonus;
            m_text += ((m_text != string.Empty) ? "\n" : string.Empty) + craftToken.Amount + "x " + ((!isItemToken) ? "{crafting_token_artifact}" : "{crafting_token_item}");
        }
        else if (item is ArtifactBonus)
        {
            // The artifact is resolved against the player's artifacts, because both the icon and
            // the colored name need it.
            Artifact newArtifact = (item as ArtifactBonus).GetArtifact(GameManager.GetPlayerData().Artifacts);

            if (!isHeroPresent)
            {
                tempIcon = (GameObject)Instantiate(m_artifactIconPrefab);
                tempIcon.transform.parent = transform;
                ResetChildTransform(tempIcon, ARTIFACT_REWARD_SCALE);

                tempIcon.GetComponent<ArtifactIconLoader>().LoadIcon(newArtifact, false, true);

                // Add artifact frame as child
                GameObject itemFrame = (GameObject)Instantiate(m_artifactFramePrefab);
                itemFrame.transform.parent = tempIcon.transform;
                itemFrame.GetComponent<ItemFrameBehaviour>().SetFrameType(newArtifact.GetRarity());
                Destroy(itemFrame.GetComponent<UIButton>());

                // The frame is reset after being parented to the artifact icon, so it sits at that
                // icon's local origin with z 0.2 and scale 2.77.
                ResetChildTransform(itemFrame, ARTIFACT_FRAME_SCALE, 0.2f);
            }

            // Append text
            m_text += ((m_text != string.Empty) ? "\n" : string.Empty) + Item.TEXT_COLOR[(int)newArtifact.GetRarity() + 1] + LanguageDictionary.Instance.ConvertText(newArtifact.GetName()) + Color.white;
        }

        // Icons for slots beyond the limit are dropped while their text is kept. For example, with
        // four currency bonuses and a limit of 3, the fourth arrives at position 3 and is
        // destroyed.
        if (tempIcon != null && position >= totalAmount)
        {
            Destroy(tempIcon);
            tempIcon = null;
        }

        if (tempIcon != null)
        {
            // Add parent to display list
            tempIcon.transform.localPosition = m_positionOffsets[totalAmount - 1][position];
            // For example, the second of two currency icons gets 1.1 × 0.84 = 0.924, or 1.2936 in
            // big-icon mode.
            tempIcon.transform.localScale = Vector3.Scale(tempIcon.transform.localScale, m_scaleOffsets[totalAmount - 1][position]) * (!m_bigIcon ? 1f: 1.4f);
            tempIcon.transform.localEulerAngles = m_rotationOffsets[totalAmount - 1][position];
            m_listOfIconsDisplayed.Add(tempIcon);
            tempIcon.transform.parent = transform;
            // The icon takes this object's layer so it renders with the rest of the reward.
            tempIcon.SetLayerRecursively(gameObject.layer);
            j++;
        }
    }

    /// <summary>
    /// Without a hero, this is the bonus count capped at MAX_REWARDS_SHOWN; with a hero, it counts
    /// only the hero bonuses, under the same cap.
    /// </summary>
    private int CountAmount(List<Bonus> rewards, bool isHeroPresent)
    {
        int result = 0;
        // No heroes are contained in the rewards list
        if (!isHeroPresent)
        {
            result = Mathf.Min(rewards.Count, MAX_REWARDS_SHOWN);
        }
        else
        {
            for (int i = 0; i < rewards.Count; i++)
            {
                if (rewards[i] is HeroBonus)
                {
                    // Show only this bonus
                    if (isHeroPresent)
                    {
                        result++;
                    }
                }
            }
        }
        // For example, 5 bonuses with 2 heroes give 2, and 5 bonuses without a hero give 3.
        return Mathf.Min(result, MAX_REWARDS_SHOWN);
    }

    /// <summary>
    /// Display a single icon in the middle that shows the whole list
    /// in a scrollable way on click.
    /// </summary>
    /// <param name="rewards">Rewards.</param>
    public void DisplayBigIcon(List<Bonus> rewards)
    {
        m_bigIcon = true;
        Display(rewards);
    }

    public void Display(List<Bonus> rewards, string title = null)
    {
        CleanList();
        m_text = string.Empty;
        // Computed once and passed down, so every item follows the same hero-or-not layout.
        bool heroPresent = Bonus.IsHeroBonusPresent(rewards);

        int amount = CountAmount(rewards, heroPresent);
        int j = 0;

        for (int i = 0; i < rewards.Count; i++)
        {
            DisplaySingleItem(j, amount, rewards[i], heroPresent, ref j);
        }

        // The frame shows only when no hero bonus is in the list.
        m_frame.SetActive(!heroPresent);
        // A given title replaces the built text, though the text is still built in full.
        m_label.Text = title != null?title:m_text;
    }

    public void UpdateTitle(string title)
    {
        m_label.Text = title;
    }

    /// <summary>
    /// Shows a single icon from frame 6 of the currency sprite in the one-icon slot, plus the taken
    /// label. m_text and m_frame are left unchanged.
    /// </summary>
    public void DisplayRewardTaken()
    {
        CleanList();

        GameObject tempIcon = (GameObject)Instantiate(m_currencyIconPrefab);
        tempIcon.transform.parent = transform;
        ResetChildTransform(tempIcon, 1f);

        tempIcon.GetComponent<PackedSprite>().SetFrame(0, 6);

        tempIcon.transform.localPosition = m_positionOffsets[0][0];
        tempIcon.transform.localScale = Vector3.Scale(tempIcon.transform.localScale, m_scaleOffsets[0][0]);
        tempIcon.transform.localEulerAngles = m_rotationOffsets[0][0];
        m_listOfIconsDisplayed.Add(tempIcon);
        tempIcon.transform.parent = transform;
        tempIcon.SetLayerRecursively(gameObject.layer);

        m_label.Text = "{Quest_Reward_Taken}";
    }

    public void ShowBackground(Color bgColor, float shineScale)
    {
        m_background.gameObject.SetActive(true);
        m_background.SetColor(bgColor);
        // Needs a child named Glow on this object, scaled uniformly in x and y.
        transform.FindChild("Glow").localScale = new Vector3(shineScale, shineScale, 1);
    }
}
