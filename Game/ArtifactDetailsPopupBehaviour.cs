/*
 * Shows one artifact's details and handles selling it. Display does nothing while another panel is
 * on screen or for a new artifact. Otherwise it fills the info view and a sell price, then lays
 * out an OK-only button for the non-Crafting origins or OK plus sell for Crafting. Selling removes
 * the artifact and credits nectar only if the removal succeeded. A special artifact then goes
 * through a server SellItem call behind a fade before FinalizeSell, while others finalize at once.
 * Close returns to the storage, sale or crafting popup according to the origin.
 */
using System.Linq;
using SOLNOZO.Model;
using UnityEngine;

public class ArtifactDetailsPopupBehaviour : GenericPopupBehaviour
{
    public const string orangeColor = "[#ffdd08]";

    // --------------------
    // Private Properties
    // --------------------
    private Origin m_origin;
    public enum Origin
    {
        Crafting,
        Sale,
        CraftingPopup
    }

    [SerializeField]
    private ArtifactInfoBehaviour infoBehaviour;

    public SpriteText SellPrice;

    public UIButton sellButton;
    public UIButton okButton;
    public SpriteText okButtonText;

    private Artifact currentArtifact;

    /// <summary>
    /// The OK button sits centred when alone and shifted left when the sell button shares the row.
    /// </summary>
    private Vector3 okButtonSinglePosition = new Vector3(0f, -5f, -0.1f);
    private Vector3 okButtonDoublePosition = new Vector3(-64f, -5f, -0.1f);

    private Color m_buttonGreen = new Color(0.631f, 0.792f, 0.286f);
    private Color m_buttonDisabled = new Color(0.437f, 0.357f, 0.275f, 1f);

    // ------------------
    // Public Methods
    // ------------------
    public void Display(Artifact artifact, Origin origin = Origin.Crafting)
    {
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
        {
            return;
        }

        if (artifact.IsNew())
        {
            return; // nothing to show anyway
        }

        this.currentArtifact = artifact;

        // prepare the Artifact information
        infoBehaviour.Display(artifact);

        // Display sale price
        this.SellPrice.Text = Mathf.Min(GameManager.GetPlayerData().GetNectarCapacity(),
                                        WorldStats.GetInstance().GetArtifactSellPriceInNectar(artifact)) +
                              " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Nectar);

        if (origin != Origin.Crafting)
        {
            // Non-Crafting origins push the current panel to the background and show no sell
            // button.
            GameManager.Instance.notificationManager.SetActivePanelToBackground();
            this.okButton.transform.localPosition = okButtonSinglePosition;
            this.okButtonText.SetText("{ok}");
            this.sellButton.gameObject.SetActive(false);
        }
        else
        {
            this.okButton.transform.localPosition = okButtonDoublePosition;
            this.okButtonText.SetText("{item_store}");
            this.sellButton.gameObject.SetActive(true);
            this.sellButton.SetValueChangedDelegate(this.OnSellItem);
        }
        m_origin = origin;
        base.Display();
    }

    public void ConfirmSellItem(object obj)
    {
        int sellPrice = WorldStats.GetInstance().GetArtifactSellPriceInNectar(currentArtifact);

        // The price is read before removal, and nectar is stored only if the artifact was actually
        // removed.
        bool hasBeenRemoved = GameManager.GetPlayerData().Artifacts.RemoveArtifact(GameManager.GetPlayerData(), this.currentArtifact);
        if (hasBeenRemoved)
        {
            GameManager.GetPlayerData().StoreCurrency(BuildingStats.BuildingProductionType.Nectar, sellPrice);
        }
        // obj is non-null only when this runs as the confirmation message's delegate, so only then
        // is the message dismissed.
        if (obj != null)
        {
            MessagePopupBehaviour.Dismiss();
        }
        
        if( currentArtifact.IsSpecial() )
        {
            GameManager.Instance.SellItem( FinalizeSell );
            CloseWithoutFading();
            if( GameManager.Instance.notificationManager != null )
            {
                // Keeps the panel registered as on screen until the SellItem reply reaches
                // FinalizeSell.
                GameManager.Instance.notificationManager.SetPanelOnScreen( this.gameObject );
            }
            MapManager.FadeBlackBackground( 0f, 0.6f, 0.2f, -1f, -1f, 1, true, "{artifact_selling}" );
        }
        else
        {
            ImportantGameObjectHolder.editUIManager.UpdatePlayerData();
            FinalizeSell( null );
        }
    }

    private void FinalizeSell( BuyRequest request )
    {
        // Forces the crafting popup as the return target, so after any sale, even one started from
        // storage, Close opens the crafting panel.
        m_origin = Origin.CraftingPopup;
        Close();
    }

    public void CancelSellItem(object obj)
    {
        MessagePopupBehaviour.Dismiss();
    }

    public void OnSellItem(IUIObject obj)
    {
        Player player = GameManager.GetPlayerData();

        // With no free nectar space, the sale waits for confirmation; otherwise it goes through at
        // once.
        if (player.GetNectarCapacity() - player.GetNectar() == 0)
        {
            MessagePopupBehaviour.DisplayMessage("{message_containersfull_title}", "{message_nectarfull_text}", "{yes}", new EZValueChangedDelegate(this.ConfirmSellItem));
        }
        else
        {
            ConfirmSellItem( null );
        }
    }

    public override void Close()
    {
        CloseWithoutFading();

        switch (m_origin)
        {
            case Origin.Crafting:
                GameObject machoo = GetPopup("ArtifactStoragePanel");
                ArtifactStoragePopupBehaviour storage = machoo.GetComponent<ArtifactStoragePopupBehaviour>();
                storage.Display(GameManager.GetPlayerData().Artifacts);
                break;
            case Origin.Sale:
                ImportantGameObjectHolder.editUIManager.DisplaySalePopup();
                break;
            case Origin.CraftingPopup:
                GameObject crafting = GetPopup("Artifact Crafting Panel");
                ArtifactCraftingPopupBehaviour crafter = crafting.GetComponent<ArtifactCraftingPopupBehaviour>();
                crafter.Display(GameManager.GetPlayerData().Artifacts);
                break;
            default:
                GameManager.Instance.notificationManager.SetPanelBackToForeground();
                break;
        }
    }
}
