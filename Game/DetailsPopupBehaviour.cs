using System;
using UnityEngine;

/// <summary>
/// Shows details of objects.
/// DisplayDetails: Main function which takes the body text and the value which controls the fullyUseBlackBackground.
/// DisplayDetails: Overload which takes as well the size the size of the header, size of the body text, and the value of the line space.
/// Close: Check fullyUseBlackBackground value.
/// True - called on release or press outside popup. False - called by hitting X.
/// </summary>
public class DetailsPopupBehaviour : GenericPopupBehaviour
{
    public SpriteText tittleText;
    public SpriteText bodyText;
    public UIButton OkButton;

    float previousBackgroundOpacity;

    bool fullyUseBlackBackground;

    void Start()
    {
        base.Start();
        OkButton.SetValueChangedDelegate(OnClose);
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
    }

    public void Display(string details, bool fullyUseBlackBackground)
    {
        this.fullyUseBlackBackground = fullyUseBlackBackground;

        //Happens when the popup was not completly closed and it was closed because something else was opened.
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        bodyText.Text = details;

        if (fullyUseBlackBackground)
        {
            Display();
        }
        else
        {
            DisplayWithoutAppearing();
        }

        FadingSprite fading = UnityEngine.GameObject.Find("BlackBackground").GetComponent<FadingSprite>();
        previousBackgroundOpacity = fading.transform.position.z;
        MapManager.FadeBlackBackground(-1, -1, -1, -4, -1);
    }

    public static void DisplayDetails(string details, bool fullyUseBlackBackground = true)
    {
        DisplayDetails(details, fullyUseBlackBackground, 32, 1.1f, 1.1f);
    }

    /// <summary> Display details. </summary>
    /// <param name="details">String holding the details.</param>
    /// <param name="fontSize">Size of the body font.</param>
    public static void DisplayDetails(string details, bool fullyUseBlackBackground, int fontSize, float charSpace, float lineSpace, string tittle = "{HELP}")
    {
        DetailsPopupBehaviour tooltipPopup = GenericPopupBehaviour.GetPopup("Details Panel").GetComponent<DetailsPopupBehaviour>();
        tooltipPopup.tittleText.Text = tittle;
        tooltipPopup.bodyText.SetCharacterSize(fontSize);
        tooltipPopup.bodyText.CharacterSpacing = charSpace;
        tooltipPopup.bodyText.SetLineSpacing(lineSpace);
        tooltipPopup.Display(details, fullyUseBlackBackground);
    }

    public void OnClose(IUIObject obj)
    {
        if (fullyUseBlackBackground)
        {
            Close();
        }
        else
        {
            CloseWithoutFading();
            //Returns to default value used both in MapScreen and EditScreen
            MapManager.FadeBlackBackground(-1, -1, -1, previousBackgroundOpacity, -1);
        }
    }
}
