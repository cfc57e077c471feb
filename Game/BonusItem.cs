/*
 * Displays one Bonus as a row. Fill stores the bonus, then calls a fill method for its type, which
 * shows only the matching icon and writes the main, secondary and amount texts. The row also holds
 * a claim toggle that BonusConfirmationPanelBehaviour reads through ShouldClaim. It exposes
 * MainIcon, which that popup may move out of the row for the single-bonus layout. OnDestroy
 * removes that icon explicitly, so it goes away even after being moved elsewhere.
 */
using UnityEngine;

using SOLNOZO.Model;

class BonusItem: MonoBehaviour
{
    private const float ARTIFACT_TEXT_WIDTH = 620.0f;
    private readonly Vector3 ARTIFACT_TEXT_SCALE = new Vector3(0.7f, 0.7f, 0.7f);

    [SerializeField]
    private PackedSprite m_craftIcon = null;
    [SerializeField]
    private PackedSprite m_artifactCraftIcon = null;
    [SerializeField]
    private PackedSprite m_currencyIcon = null;
    [SerializeField]
    private PackedSprite m_heroIcon = null;
    [SerializeField]
    private PackedSprite m_troopIcon = null;
    [SerializeField]
    private PackedSprite m_superCraftIcon = null;
    [SerializeField]
    private PackedSprite m_superArtifactCraftIcon = null;
    [SerializeField]
    private ArtifactIconLoader m_artifactIcon = null;
    [SerializeField]
    private ItemFrameBehaviour m_artifactFrame = null;
    
    [SerializeField]
    private SpriteText m_mainText = null;
    [SerializeField]
    private SpriteText m_secondaryText = null;
    [SerializeField]
    private SpriteText m_amountText = null;
    [SerializeField]
    private Color m_craftingTextColor;

    [SerializeField]
    private UIButton m_claimButton;
    [SerializeField]
    private UIButton m_infoButton;
    
    /// <summary>
    /// This starts as true, so every bonus is claimed unless the player toggles it off.
    /// </summary>
    private bool m_shouldClaim = true;
    public bool ShouldClaim { get { return m_shouldClaim; } }

    private Bonus m_displayedBonus;
    public Bonus DisplayedBonus { get { return m_displayedBonus; } }

    /// <summary>
    /// The type checks run in order and the first match wins. The property returns null for any
    /// other bonus type, or when the matching sprite field is unassigned.
    /// </summary>
    public GameObject MainIcon { get {
            GameObject icon = null;
            if(m_displayedBonus is CurrencyBonus)
            {
                icon = m_currencyIcon == null ? null : m_currencyIcon.gameObject;
            }
            else if(m_displayedBonus is FreeArtifactCraftBonus)
            {
                icon = m_artifactCraftIcon == null ? null : m_artifactCraftIcon.gameObject;
            }
            else if(m_displayedBonus is FreeHeroItemCraftBonus)
            {
                icon = m_craftIcon == null ? null : m_craftIcon.gameObject;
            }
            else if(m_displayedBonus is HeroBonus)
            {
                icon = m_heroIcon == null ? null : m_heroIcon.gameObject;
            }
            else if(m_displayedBonus is TroopBonus)
            {
                icon = m_troopIcon == null ? null : m_troopIcon.gameObject;
            }
            else if(m_displayedBonus is ArtifactBonus)
            {
                icon = m_artifactIcon == null ? null : m_artifactIcon.gameObject;
            }
            else if(m_displayedBonus is SuperArtifactCraftBonus)
            {
                icon = m_superArtifactCraftIcon == null ? null : m_superArtifactCraftIcon.gameObject;
            }
            else if(m_displayedBonus is SuperHeroItemCraftBonus)
            {
                icon = m_superCraftIcon == null ? null : m_superCraftIcon.gameObject;
            }
            return icon;
        }
    }

    public void Fill(Bonus bonus, bool shortenTheCurrency = false) 
    {
        m_displayedBonus = bonus;
        
        if(MainIcon != null)
        {
            // The amount text is parented to the icon so that it moves and scales along with it.
            m_amountText.transform.parent = MainIcon.transform;
        }
        
        if(m_claimButton != null)
        {
            m_claimButton.SetValueChangedDelegate(OnClaimButton);
        }
        
        // Only artifact bonuses keep the info button, which OnBonusInfoClicked relies on.
        if((bonus as ArtifactBonus == null) && (m_infoButton != null))
        {
            m_infoButton.gameObject.SetActive(false);
        }

        // A bonus of none of these types gets no fill method, and its icons and texts keep their
        // prefab state.
        if(bonus as CurrencyBonus != null)
        {
            FillCurrencyBonus(bonus as CurrencyBonus, shortenTheCurrency);
        }
        else if(bonus as MasterCraftingBonus != null)
        {
            FillMasterCraftingBonus(bonus as MasterCraftingBonus);
        }
        else if(bonus as HeroBonus != null)
        {
            FillHeroBonus(bonus as HeroBonus);
        }
        else if(bonus as TroopBonus != null)
        {
            FillTroopBonus(bonus as TroopBonus);
        }
        else if(bonus as ArtifactBonus != null)
        {
            FillArtifactBonus(bonus as ArtifactBonus);
        }
    }

    private void SetupIcons(Bonus bonus)
    {
        m_artifactIcon.gameObject.SetActive(bonus as ArtifactBonus != null);
        m_craftIcon.gameObject.SetActive(bonus as FreeHeroItemCraftBonus != null);
        m_heroIcon.gameObject.SetActive(bonus as HeroBonus != null);
        m_troopIcon.gameObject.SetActive(bonus as TroopBonus != null);
        m_currencyIcon.gameObject.SetActive(bonus as CurrencyBonus != null);
        m_artifactCraftIcon.gameObject.SetActive(bonus as FreeArtifactCraftBonus != null);
        m_superCraftIcon.gameObject.SetActive(bonus as SuperHeroItemCraftBonus != null);
        m_superArtifactCraftIcon.gameObject.SetActive(bonus as SuperArtifactCraftBonus != null);
    }

    private void FillTroopBonus(TroopBonus bonus)
    {
        SetupIcons(bonus);
        
        // Troop ids are offset by one from the frame index, so Troop 3 shows frame 2; the
        // unshifted id builds the name key below.
        m_troopIcon.SetFrame(0, bonus.Troop - 1);
        m_mainText.SetColor(Color.white);
        // Without player data the amount is shown as a question mark instead of bonus.Amount.
        if(GameManager.GetPlayerData() != null)
        {
            int amount = bonus.Amount;
            m_amountText.Text = "x" + amount;
            m_mainText.Text = amount + " x";
        }
        else
        {
            m_amountText.Text = "x ?";
            m_mainText.Text = "?x";
        }
        ShiftMainText();
        m_secondaryText.Text = "{Troop_Name_" + bonus.Troop + "}";
    }

    private void FillHeroBonus(HeroBonus bonus)
    {   
        SetupIcons(bonus);
        m_amountText.gameObject.SetActive(false);
        
        // The hero enum value is used directly as the sprite frame index.
        m_heroIcon.SetFrame(0, (int)bonus.Hero);
        HeroStats heroStats = WorldStats.GetInstance().GetHeroStats(bonus.Hero);
        SpecialAttackStats specialAttackStats = WorldStats.GetInstance().GetSpecialAttackStats(heroStats.GetSpecialAttackId());
        m_mainText.SetColor(specialAttackStats.GetSpecialAttackColor());
        m_mainText.Text = "{Troop_Name_" + heroStats.GetTroopType() + "}";
        
        ShiftMainText();
        m_secondaryText.Text = "{catchphrase_" + heroStats.GetName() + "}";
    }

    private void FillMasterCraftingBonus(MasterCraftingBonus bonus)
    {
        SetupIcons(bonus);
        m_mainText.SetColor(Color.white);
        
        m_mainText.Text = bonus.Amount + "x " + m_craftingTextColor + "{FREE}";
        ShiftMainText();
        // The secondary text depends on the bonus: a FreeHeroItemCraftBonus gets the item token
        // text, and every other craft bonus gets the artifact one.
        m_secondaryText.Text = bonus as FreeHeroItemCraftBonus != null ? "{crafting_token_item}" : "{crafting_token_artifact}";
        m_amountText.Text = "x" + bonus.Amount;
    }

    private void FillCurrencyBonus(CurrencyBonus bonus, bool shortenTheCurrency)
    {
        SetupIcons(bonus);
        m_amountText.gameObject.SetActive(false);
        // The currency enum value selects the icon frame.
        m_currencyIcon.SetFrame(0, (int)bonus.Currency);
        
        // The displayed amount comes from the player data for this bonus, not from a field of the
        // bonus itself.
        int amount = GameManager.GetPlayerData().GetCurrencyAmountFromBonus(bonus); 
        m_mainText.SetColor(Color.white);
        // When shortened, which the popup does whenever it has more than one bonus, the text is "+
        // " plus the spaced number with no currency character. Otherwise it is the spaced number
        // followed by the currency character.
        m_mainText.Text = !shortenTheCurrency ? WorldStats.AddSpacesForBigNumbers(amount.ToString()) + " " + WorldStats.GetCurrencyCharacter(bonus.Currency) : "+ " + WorldStats.AddSpacesForBigNumbers(amount.ToString());
        m_secondaryText.gameObject.SetActive(false);
    }

    private void FillArtifactBonus(ArtifactBonus bonus)
    {
        var artifact = bonus.GetArtifact(GameManager.GetPlayerData().Artifacts);
        SetupIcons(bonus);
        m_amountText.gameObject.SetActive(false);
        
        m_artifactIcon.LoadIcon(artifact, false, true);
        m_artifactFrame.gameObject.SetActive(true);
        m_artifactFrame.SetFrameType(artifact.GetRarity());
        // The colour table is indexed by the rarity value plus one.
        m_mainText.SetColor(Item.TEXT_COLOR[(int)artifact.GetRarity() + 1]);
        m_mainText.SetText(artifact.GetName(), false);
        // Artifact names are drawn smaller and wrap as multiline text at a width of 620.
        m_mainText.transform.localScale = ARTIFACT_TEXT_SCALE;
        m_mainText.maxWidth = ARTIFACT_TEXT_WIDTH;
        m_mainText.multiline = true;
        m_secondaryText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only the y position is changed, set to 20; x and z are kept. Troop, hero and craft rows use
    /// this, while currency and artifact rows do not.
    /// </summary>
    private void ShiftMainText()
    {
        Vector3 position = m_mainText.transform.localPosition;
        position.y = 20.0f;
        m_mainText.transform.localPosition = position;
    }

    public void OnClaimButton(IUIObject obj)
    {
        // The flag and the visibility of the child named "Select" are flipped together, so the
        // checkmark always matches ShouldClaim.
        m_shouldClaim = !m_shouldClaim;
        m_claimButton.transform.FindChild("Select").gameObject.SetActive(m_shouldClaim);
    }
    
    public void OnBonusInfoClicked()
    {
        var artifactBonus = m_displayedBonus as ArtifactBonus;
        if(artifactBonus != null)
        {
            // Whatever popup is on screen is closed before the artifact details open, opened with
            // Origin.Sale.
            var panel = GameManager.Instance.notificationManager.panelOnScreen.GetComponent<GenericPopupBehaviour>();
            panel.Close();
            GenericPopupBehaviour.GetPopup("Artifact Details Panel").GetComponent<ArtifactDetailsPopupBehaviour>().Display(artifactBonus.GetArtifact(GameManager.GetPlayerData().Artifacts), ArtifactDetailsPopupBehaviour.Origin.Sale);
        }
    }

    void OnDestroy()
    {
        // The single-bonus layout moves the icon under the popup, so destroying the row alone
        // would leave the icon behind.
        if(MainIcon != null)
        {
            Destroy(MainIcon.gameObject);
        }
    }
}
