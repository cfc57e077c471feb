/*
 * Drives a shared confirmation popup named "ArtifactConfirmationPanel" with a title, one or two
 * body lines, and OK and cancel labels. The static helpers look the popup up and call
 * DisplaySingle or DisplayDouble. Each display rewires the buttons first, so only the newest
 * callbacks run, and any button also closes the popup. When a tag dictionary is given, texts go
 * through SetText with those substitutions; otherwise they are assigned as they are.
 */
using UnityEngine;

public class ArtifactConfirmationPanelBehaviour : GenericPopupBehaviour
{
    public UIButton OKButton;
    public UIButton CancelButton;
    public SpriteText Title;
    public SpriteText SingleText;
    public SpriteText DoubleText1;
    public SpriteText DoubleText2;
    public SpriteText OKLabel;
    public SpriteText CancelLabel;

    public static void DisplayWindow(string title, string singleText, string okButton, string cancelButton,
                                     EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate,
                                     System.Collections.Generic.Dictionary<string, string> tags = null)
    {
        var panel = GetPopup("ArtifactConfirmationPanel").GetComponent<ArtifactConfirmationPanelBehaviour>();

        panel.DisplaySingle(title, singleText, okButton, cancelButton, okDelegate, cancelDelegate, tags);
    }

    public static void DisplayWindow(string title, string doubleText1, string doubleText2, string okButton,
                                     string cancelButton,
                                     EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate,
                                     System.Collections.Generic.Dictionary<string, string> tags = null)
    {
        var panel = GetPopup("ArtifactConfirmationPanel").GetComponent<ArtifactConfirmationPanelBehaviour>();

        panel.DisplayDouble(title, doubleText1, doubleText2, okButton, cancelButton, okDelegate, cancelDelegate, tags);
    }

    public static void CloseWindow()
    {
        var panel = GetPopup("ArtifactConfirmationPanel").GetComponent<ArtifactConfirmationPanelBehaviour>();

        panel.Close();
    }

    public void DisplaySingle(string title, string singleText, string okButton, string cancelButton,
                              EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate,
                              System.Collections.Generic.Dictionary<string, string> tags = null)
    {
        // Clearing the close button's invoke target leaves its delegates as the only response to a
        // click.
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        SingleText.gameObject.SetActive(true);
        DoubleText1.gameObject.SetActive(false);
        DoubleText2.gameObject.SetActive(false);
        if (tags != null)
        {
            Title.SetText(title, tags);
            SingleText.SetText(singleText, tags);
            OKLabel.SetText(okButton, tags);
            CancelLabel.SetText(cancelButton, tags);
        }
        else
        {
            Title.Text = title;
            SingleText.Text = singleText;
            OKLabel.Text = okButton;
            CancelLabel.Text = cancelButton;
        }
        // SetValueChangedDelegate replaces any delegates from an earlier display. OnClose
        // therefore runs first and the caller's callback is added after it, so each click closes
        // the popup and then calls the caller.
        OKButton.SetValueChangedDelegate(OnClose);
        CancelButton.SetValueChangedDelegate(OnClose);
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);

        OKButton.AddValueChangedDelegate(okDelegate);
        CancelButton.AddValueChangedDelegate(cancelDelegate);
        // The corner close button also gets the cancel callback, so dismissing the popup counts as
        // cancelling.
        CloseButton.GetComponent<UIButton>().AddValueChangedDelegate(cancelDelegate);
        Display();
    }

    public void DisplayDouble(string title, string doubleText1, string doubleText2, string okButton,
                              string cancelButton, EZValueChangedDelegate okDelegate,
                              EZValueChangedDelegate cancelDelegate, System.Collections.Generic.Dictionary<string, string> tags = null)
    {
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        SingleText.gameObject.SetActive(false);
        DoubleText1.gameObject.SetActive(true);
        DoubleText2.gameObject.SetActive(true);
        if (tags != null)
        {
            Title.SetText(title, tags);
            DoubleText1.SetText(doubleText1, tags);
            DoubleText2.SetText(doubleText2, tags);
            OKLabel.SetText(okButton, tags);
            CancelLabel.SetText(cancelButton, tags);
        }
        else
        {
            Title.Text = title;
            DoubleText1.Text = doubleText1;
            DoubleText2.Text = doubleText2;
            OKLabel.Text = okButton;
            CancelLabel.Text = cancelButton;
        }
        // Same rewiring as DisplaySingle: OnClose replaces old handlers, then the caller's
        // callbacks are appended.
        OKButton.SetValueChangedDelegate(OnClose);
        CancelButton.SetValueChangedDelegate(OnClose);
        CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);
        OKButton.AddValueChangedDelegate(okDelegate);
        CancelButton.AddValueChangedDelegate(cancelDelegate);
        CloseButton.GetComponent<UIButton>().AddValueChangedDelegate(cancelDelegate);
        Display();
    }

    public void OnClose(IUIObject button)
    {
        Close();
    }
    public override void Close()
    {
        base.Close();
    }


}
