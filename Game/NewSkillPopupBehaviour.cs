/*
 * Announces a newly obtained special attack with its localized name, icon frame and button color.
 * On close it returns to the screen it came from: the item craft menu, or the hero info panel for
 * the same hero.
 */
using SOLNOZO.Model;

public class NewSkillPopupBehaviour : GenericPopupBehaviour
{
    public enum Situation
    {
        FromInventory,
        FromCraft
    }
    public PackedSprite icon;
    public SpriteText skillName;
    public PackedSprite button;
    public UIButton okButton;
    private Situation situation;
    private Hero currentHero;
    // Use this for initialization
    public void Start()
    {
        base.Start();
        okButton.scriptWithMethodToInvoke = this;
    }

    public void Display(int specialAttackID, Hero hero, Situation situation)
    {
        // Situation and hero are stored for Close, which reopens the previous screen.
        this.situation = situation;
        currentHero = hero;
        SpecialAttackStats specialstat = WorldStats.GetInstance().GetSpecialAttackStats(specialAttackID);
        skillName.Text = "{" + specialstat.GetName() + "_nl}";
        button.SetColor(specialstat.GetIconColor());
        icon.SetFrame(0, specialAttackID);


        Display();
    }

    public override void Close()
    {
        CloseWithoutFading();

        if (situation == Situation.FromCraft)
        {
            ItemCraftMenuPopupBehaviour ithb = GenericPopupBehaviour.GetPopup("Item Craft Menu Panel").GetComponent<ItemCraftMenuPopupBehaviour>();
            ithb.Display(currentHero);
        }
        else //from inventory
        {
            HeroInfoPopupBehaviour ithb = GenericPopupBehaviour.GetPopup("Hero Info Panel").GetComponent<HeroInfoPopupBehaviour>();
            ithb.Display(currentHero);

            // Page 1 is selected only if the info panel actually became visible.
            if (ithb.isVisible)
            {
                ithb.ShowPage(1);
            }
        }
    }
}
