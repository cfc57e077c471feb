/// <summary>
/// Holds Inspector-assigned references to the labels, picture and yes/no buttons of a personal
/// offer popup built on GenericPopupBehaviour, and adds no behaviour of its own.
/// </summary>
public class PersonalOfferPopupBehaviour : GenericPopupBehaviour {
    public SpriteText TitleLabel;
    
    public SpriteText DesctiptionLabel;
    
    public SpriteText MiddleBannerLabel;
    
    public SpriteText Price;
    
    public SpriteText NowLabel;
    
    public SpriteText WasLabel;
    
    public SpriteText ExtraLabel;
    
    public SpriteText ExclamationLabel;
    
    public PackedSprite Picture;
    
    public UIButton YesButton;
    
    public SpriteText YesButtonLabel;
    
    public UIButton NoButton;
    
    public SpriteText NoButtonLabel;
}
