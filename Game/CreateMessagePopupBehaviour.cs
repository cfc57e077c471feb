/*
 * Edits a guild's message. Display fills the text field with the guild's current message and wires
 * the OK button, and OnButtonOk sends the field's sprite text through SetGuildMessage. Only a
 * successful reply to the "sgm" method closes the popup and shows the guild panel's Lobby page;
 * any other reply leaves the popup open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SOLNOZO.Model;


public class CreateMessagePopupBehaviour : GenericPopupBehaviour 
{
	public UIButton OKButton;
	
	public UITextField TextField;

    public GuildPanelPopupBehaviour guildPanel;

    public SOLNOZO.Model.Guild guild;
	
	// Use this for initialization
    public void Start ()
    {
		//have to do this, or it would cut off after 300....
		TextField.spriteText.maxWidth = 350;
		TextField.hideInput = true;
        // Show the caret on mobile for the TextField
        TextField.showCaretOnMobile = true;
        TextField.multiline = false;
		
		base.Start ();
	}
	
	public void Display(GuildPanelPopupBehaviour guildPanel, SOLNOZO.Model.Guild guild)
    {
        this.guild = guild;
        this.guildPanel = guildPanel;
		
		TextField.spriteText.Text = guild.guildMessage;
		TextField.Text = guild.guildMessage;
		
		OKButton.SetValueChangedDelegate(OnButtonOk);
		
		TextField.AddValidationDelegate(OnTextChanged);
		
  		Display();
	}

    public void OnButtonOk(IUIObject button)
    {
        GameManager.Instance.GetNetworkManager().SetGuildMessage(guild.Id, TextField.spriteText.Text, OnGuildDataRequestCompleteHandler);
    }


    public void OnGuildDataRequestCompleteHandler(GuildDataRequest req)
    {
        if (req.Result == Request.ResultType.Success && req.Method == "sgm")
        {
            CloseWithoutFading();
            guildPanel.Display(GuildPanelPopupBehaviour.Page.Lobby, true);
        }
    }
	
	/// <summary>
	/// Removes characters outside the allowed set, shortens the text to maxLength when that is
	/// positive, moves the caret to the end and pushes the result to the on-screen keyboard so both
	/// show the same text.
	/// </summary>
	private string OnTextChanged(UITextField field, string text, ref int insertionPoint)
	{
		string ValidCharacters = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890 ,./?;:\'[]{}-_+|()!@";
		
        for(int i = 0; i < text.Length; i++)
        {
            if (ValidCharacters.LastIndexOf(text[i]) == -1)
            {
                text = text.Remove(i, 1);
                i--;
            }
        }
		
		if(field.maxLength > 0 && text.Length > field.maxLength)
		{
			text = text.Substring (0, field.maxLength);
		}
		
		insertionPoint = text.Length;

		//adjust the keyboard text
		UIManager.instance.SetKeyboardText(text);
		
		return text;
	}	
}
