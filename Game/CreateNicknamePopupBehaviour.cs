/*
 * Asks the player for a nickname, checks it locally, sends it to the server and reacts to the
 * answer. Display wires the buttons and text field, and it must run before any suggestion is
 * generated because it creates the random source used for digit padding. ConfirmNick sends only
 * names of 3 to 12 characters. OnSetPseudoResponse either saves the accepted name and closes, or
 * switches to the pageNickTaken page with two generated suggestions. FixedUpdate keeps the hint
 * text in step with the current input, using previousName and nameIsOffending from the last
 * rejection.
 */
using SOLNOZO.Model;
using UnityEngine;
using System.Collections.Generic;
using System;



public class CreateNicknamePopupBehaviour : GenericPopupBehaviour
{
	private const int MIN_NICK_LENGTH = 3;
	private const int MAX_NICK_LENGTH = 12;

	public UIButton OKButton;
	public UIButton Proposition1Button;
	public UIButton Proposition2Button;
	public UITextField TextField;
	public SpriteText ErrorField;
    public GameObject pageCheck;
    public GameObject pageNickTaken;

	private MarkovNameGenerator nameGenerator;

    /// <summary>
    /// Static flag; Close resets it to false.
    /// </summary>
    public static bool pseudoPopupDisplayed;

    private string previousName;
    private bool nameIsOffending;

    public void Awake()
	{
		// Set before base.Awake so it is already in place during the base class's setup.
		desactivateOnClose = false;
		base.Awake();
	}

	public void Display()
	{
		// Created here because RandomStringOfDigits, reached through GenerateSuggestedNames, reads
		// rand.
		rand = new System.Random();

        pageCheck.SetActive(true);
        pageNickTaken.SetActive(false);

		// Change OK button click
		OKButton.SetValueChangedDelegate(OnButtonOk);
		Proposition1Button.SetValueChangedDelegate(OnPropositionButton);
		Proposition1Button.Data = 1;
		Proposition2Button.SetValueChangedDelegate(OnPropositionButton);
		Proposition2Button.Data = 2;
		// Change keyboard ok
		TextField.AddValidationDelegate(OnTextChanged);
		TextField.Text = string.Empty;
        // Clearing previousName lets FixedUpdate show the fresh prompt instead of a rejection
        // message.
        previousName = String.Empty;
		TextField.AddCommitDelegate(ConfirmNick);
		
		// Hide typed nick
		TextField.hideInput = true;
		TextField.showCaretOnMobile = true;

		Device.AdjustListCameraToDestinationOnlyWidth(Device.GetCamera(Device.Cameras.List), TextField);

		base.Display();
		MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, "{fade_please_wait}");
	}

	public static void RegisterDisplay()
	{
		CreateNicknamePopupBehaviour popup = GetPopup("CreateNickname").GetComponent<CreateNicknamePopupBehaviour>();
		// The popup appears through OnScreenIsEmpty once the notification queue reaches it.
		GameManager.Instance.notificationManager.RegisterInQueue(popup.OnScreenIsEmpty);
	}

	public void OnPropositionButton(IUIObject button)
	{
		// Data holds 1 or 2, set in Display, and selects which Proposition child label is copied
		// into the text field.
		int prop = (int)button.Data;
		if (prop == 1 || prop == 2)
		{
			TextField.Text = button.transform.FindChild("Proposition" + prop).GetComponent<SpriteText>().Text;
		}
	}

	public void OnButtonOk(IUIObject button)
	{
		ConfirmNick(TextField);
	}
    public void ConfirmNick(IKeyFocusable control)
    {
        // Normalizes case before the length check, e.g. "bJORN" becomes "Bjorn".
        TextField.Text = UppercaseFirst(TextField.Text.ToLower());
        if (TextField.Text.Length >= CreateNicknamePopupBehaviour.MIN_NICK_LENGTH && TextField.Text.Length <= CreateNicknamePopupBehaviour.MAX_NICK_LENGTH)
        {
            GameManager.Instance.GetNetworkManager().SetPseudo(TextField.Text, OnSetPseudoResponse);

            // OK stays disabled until a rejection re-enables it, so the name cannot be submitted
            // again while the request is pending.
            OKButton.controlIsEnabled = false;

            CloseWithoutFading();
        }
        else
        {
            GenerateSuggestedNames();

            pageCheck.SetActive(false);
            pageNickTaken.SetActive(true);

            ErrorField.Text = "{create_nickname_taken}";

            OKButton.controlIsEnabled = true;
        }
    }

	public string UppercaseFirst(string s)
	{
		if (string.IsNullOrEmpty(s))
		{
			return string.Empty;
		}
		char[] a = s.ToCharArray();
		a[0] = char.ToUpper(a[0]);
		return new string(a);
	}
	
	public void OnSetPseudoResponse(PlayerDataRequest req)
	{
		if (req.isPseudoAccepted)
		{
			GameManager.GetPlayerData().pseudo = TextField.Text;
			GameManager.GetPlayerData().pseudoChanged = true;
			GameManager.Instance.SavePlayerData();
            GameManager.Instance.ResumePlayerDataAutosave();
			
			ChatPanel chatPanel = ChatPanel.FindChatPanel();
			if (chatPanel != null)
			{
				chatPanel.StartChat();
			}

            DestroyNameGenerator();

			base.Close();
		}
        else
        {
            GenerateSuggestedNames();

            // Remembered so FixedUpdate keeps showing the rejection reason until the player edits
            // the text.
            previousName = TextField.Text;
            pageCheck.SetActive(false);
            pageNickTaken.SetActive(true);
            if (req.isPseudoOffending)
            {
                ErrorField.Text = "{create_nickname_offensive}";
                nameIsOffending = true;
            }
            else
            {
                ErrorField.Text = "{create_nickname_taken}";
                nameIsOffending = false;
            }

            OKButton.controlIsEnabled = true;

            // Re-shows the popup after ConfirmNick closed it, with the rejection page active.
            this.DisplayWithoutAppearing();
        }
	}

	public void OnScreenIsEmpty()
	{
		this.Display();
		UIManager.instance.FocusObject = TextField;
        SoundManager.Instance.PlaySound(104);
	}
	
	public void FixedUpdate()
	{
		// Fix position
		if (UIManager.instance.FocusObject != null && this.isVisible)
		{
			this.transform.position = new Vector3(this.transform.position.x, 136f, this.transform.position.z);
		}
		else if (this.isVisible)
		{
			this.transform.position = new Vector3(this.transform.position.x, 9.702271f, this.transform.position.z);
			AndroidNativeNotivication.HideAndroidNavigations();
		}

		// Skips input handling once player data is missing or the nickname was already accepted.
		if (GameManager.GetPlayerData() == null || GameManager.GetPlayerData().pseudoChanged)
		{
			// Control cases
			return;
		}

		// On non-mobile devices any key press moves focus back to the text field.
		if (!Device.IsMobile() && Input.anyKeyDown && UIManager.instance.FocusObject != TextField)
		{
			UIManager.instance.FocusObject = TextField;
		}

        if (TextField.Text.Length >= CreateNicknamePopupBehaviour.MIN_NICK_LENGTH && TextField.Text.Length <= CreateNicknamePopupBehaviour.MAX_NICK_LENGTH)
        {
            // Text equal to the last rejected name keeps its taken or offensive message; any edit
            // switches back to the try prompt.
            if (previousName == TextField.Text)
            {
                if (nameIsOffending)
                {
                    ErrorField.Text = "{create_nickname_offensive}";
                }
                else
                {
                    ErrorField.Text = "{create_nickname_taken}";
                }
            }
            else
            {
                ErrorField.Text = "{create_nickname_try}";
            }
        }
		else
		{
			ErrorField.Text = "{create_nickname_too_short}";
		}
	}

	private void CreateNameGenerator()
	{
		if (nameGenerator == null)
		{
			Debug.Log("Creating name generator");
			List<String> vikingNames = new List<string>();
			// The generator is built from a single list entry holding the names for the current
			// gender, and is reused until DestroyNameGenerator clears it after acceptance.
			vikingNames.Add(WorldStats.GetInstance().GetVikingNames(GameManager.Instance.gender));
			nameGenerator = new MarkovNameGenerator(vikingNames, 1, 3);
		}
	}

	private void DestroyNameGenerator()
	{
		Debug.Log("Destroying name generator");
		nameGenerator = null;
	}

	public void GenerateSuggestedNames()
	{
		CreateNameGenerator();
		
		if (nameGenerator != null)
		{
			string name = nameGenerator.NextName();

			// Pads the name with digits up to MAX_NICK_LENGTH: a 6-letter name gets 6 digits for
			// 12 characters in total, while a name of 12 or more gets none.
			Proposition1Button.transform.FindChild("Proposition1").GetComponent<SpriteText>().Text = name + RandomStringOfDigits(MAX_NICK_LENGTH - name.Length);
		
			name = nameGenerator.NextName();

			Proposition2Button.transform.FindChild("Proposition2").GetComponent<SpriteText>().Text = name + RandomStringOfDigits(MAX_NICK_LENGTH - name.Length);
		}
	}

	private String OnTextChanged(UITextField field,String text,ref int insertionPoint)
	{
		//Only allows text to have valid characters
		string allowedCharacters = "qwertyuiopasdfghjklzxcvbnmQWERTYUIOPASDFGHJKLZXCVBNM1234567890";
		
		// Removes each character outside the allowed set; i-- rechecks the character that shifts
		// into position i, so "a--b" becomes "ab".
		for (int i = 0; i < text.Length; i++)
		{
			if (allowedCharacters.LastIndexOf(text[i]) == -1)
			{
				text = text.Remove(i, 1);
				i--;
			}
		}
		
		//adjust length if above the max length
		if (field.maxLength > 0 && text.Length > field.maxLength)
		{
			text = text.Substring(0, field.maxLength);
		}
		
		// The caret goes to the end, and the on-screen keyboard text is synced with the filtered
		// value.
		insertionPoint = text.Length;

        UIManager.instance.SetKeyboardText(text);

		return text;
	}

    private string RandomStringOfDigits(int length)
    {
        string ret = string.Empty;
        for (int i = 0; i < length; i++)
        {
            // rand.Next(9) yields 0 to 8, appended as one digit per pass.
            ret += rand.Next(9);
        }
        return ret;
    }

    public override void Close()
    {
        pseudoPopupDisplayed = false;
        base.Close();
    }

    private System.Random rand;
}
