/*
 * Shared confirmation dialog. The static helpers look up the single ConfirmationPanel popup, and
 * Display fills its texts and wires its buttons before showing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;

// This script must be attached to the ConfirmationPanel
public class ConfirmationPopupBehaviour : GenericPopupBehaviour
{
    public UIButton OKButton;
    public UIButton CancelButton;
    public SpriteText Title;
    public SpriteText Body;
    public SpriteText OKLabel;
    public SpriteText CancelLabel;

    public static void DisplayWindow(string title, string body, string okButton, string cancelButton, EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate, Dictionary<string, string> tags = null, Action OnCloseEvent = null)
    {
        ConfirmationPopupBehaviour confirmationPopup = GenericPopupBehaviour.GetPopup("ConfirmationPanel").GetComponent<ConfirmationPopupBehaviour>();
        confirmationPopup.Display(title, body, okButton, cancelButton, okDelegate, cancelDelegate, tags, OnCloseEvent);
    }

    public static void CloseWindow()
    {
        ConfirmationPopupBehaviour confirmationPopup = GenericPopupBehaviour.GetPopup("ConfirmationPanel").GetComponent<ConfirmationPopupBehaviour>();
        confirmationPopup.Close();
    }

    public void Display(string title, string body, string okButton, string cancelButton, EZValueChangedDelegate okDelegate, EZValueChangedDelegate cancelDelegate, Dictionary<string, string> tags = null, Action OnCloseEvent = null)
    {
        this.CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = null;
        // With tags, each SetText call gets the tag dictionary for substitution; without them, the
        // strings are used as they are.
        if (tags != null)
        {
            this.Title.SetText(title, tags);
            this.Body.SetText(body, tags);
            this.OKLabel.SetText(okButton, tags);
            this.CancelLabel.SetText(cancelButton, tags);
        }
        else
        {
            this.Title.Text = title;
            this.Body.Text = body;
            this.OKLabel.Text = okButton;
            this.CancelLabel.Text = cancelButton;
        }

        // All three buttons first get OnClose through Set, which replaces handlers left from an
        // earlier use of this shared panel. The caller's delegates are then added, so each button
        // both closes the dialog and runs its callback; the X button runs the cancel delegate.
        OKButton.SetValueChangedDelegate(OnClose);
        CancelButton.SetValueChangedDelegate(OnClose);
        this.CloseButton.GetComponent<UIButton>().SetValueChangedDelegate(OnClose);

        this.OKButton.AddValueChangedDelegate(okDelegate);
        this.CancelButton.AddValueChangedDelegate(cancelDelegate);
        this.CloseButton.GetComponent<UIButton>().AddValueChangedDelegate(cancelDelegate);
        this.OnCloseEvent = OnCloseEvent;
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
