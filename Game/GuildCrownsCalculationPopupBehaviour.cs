/*
 * Popup explaining how guild crowns come from the player's crowns. Start fills a table of honor
 * rows with each rank's icon, name key and share, and routes the close button to OnClose; Display
 * writes the player's own line of the calculation.
 */
using UnityEngine;
using SOLNOZO.Model;

public class GuildCrownsCalculationPopupBehaviour : GenericPopupBehaviour {

    public SpriteText CalculationLabel;

    public void Start()
    {
        // Clears the named-method target so the button uses only the OnClose delegate.
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
        // Rows are looked up as HonorItem1 to HonorItem16, skipping missing ones; row i shows
        // honor level i-1, and a share of 0.25 is shown as 25%.
        for (int i = 1; i < 17; ++i)
        {
            Transform child = this.transform.FindChild("HonorItem" + i);
            if (child != null)
            {
                child.FindChild("RankIcon").GetComponent<PackedSprite>().SetFrame(0, i - 1);
                child.FindChild("Label").GetComponent<SpriteText>().Text = "{honor_" +
                    WorldStats.GetInstance().GetHonorStats()[i - 1].GetName() +
                    "}";
                child.FindChild("Percent").GetComponent<SpriteText>().Text =
                    Mathf.Round(WorldStats.GetInstance().GetPercentageOfCrownsInUseForGuilds((i - 1)) * 100).ToString() + "%";
            }

        }
        base.Start();
    }

    public void Display()
    {
        DisplayWithoutAppearing();

        int crowns = GameManager.GetPlayerData().GetCrowns();
        // Honor level is 1-based, hence the minus one when indexing. The guild crowns figure is
        // read from player data, not computed from the factors shown.
        string percentageOfCrownsInUseForGuilds = Mathf.Round(WorldStats.GetInstance().GetPercentageOfCrownsInUseForGuilds(GameManager.GetPlayerData().GetHonorLevel() - 1) * 100).ToString() + "%";
        int guildCrowns = GameManager.GetPlayerData().GetGuildCrowns();

        Color color = new Color(205 / 255f, 1, 97 / 255f);

        // The colour value goes before the honor name and white after it.
        CalculationLabel.Text = crowns.ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns) + " x" + percentageOfCrownsInUseForGuilds + " (" + color + "{honor_" + WorldStats.GetInstance().GetHonorStats()[GameManager.GetPlayerData().GetHonorLevel() - 1].GetName() + "}" + Color.white + ") = " + Mathf.Round(guildCrowns).ToString() + " " + WorldStats.GetCurrencyCharacter(ShopStats.Currency.Crowns);
    }

    // UIButton stuff

    public void OnClose(IUIObject obj)
    {
        CloseWithoutFading();
    }
}
