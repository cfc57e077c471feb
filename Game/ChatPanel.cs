/*
 * Drives the in-game chat window. It owns a ChatClient connection, keeps three rolling text
 * buffers (world, guild and recruit), and switches the panel between shown (ChatState 0) and
 * hidden (ChatState 1). Incoming messages arrive at the static callbacks, which look the panel up
 * by GameObject name and hand each raw line to a per-channel handler; that handler drops muted
 * senders, formats the line by role, prepends it to a plain buffer and a timed buffer, and records
 * its sender in a parallel list used to resolve taps. Update copies the buffers into the visible
 * fields only while the panel is shown and something changed, and it also runs the flood-ban
 * countdown, keep-alives and keyboard focus. The selected channel is encoded by which tab button
 * has controlIsEnabled false, and sending, tapping and output visibility all read that same state.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using SOLNOZO.Model;

/// <summary>
/// Expects to sit on a GameObject named ChatPanel, because FindChatPanel and every static callback
/// locate the instance by that name; a copy named ChatPanelWeb disables itself in Start.
/// </summary>
public class ChatPanel : MonoBehaviour
{
	// UI
	public UIPanel contextMenu;
	/// <summary>
	/// Holds the sender name picked by tapping a line; the mute and details buttons both read the
	/// target player from this label's Text.
	/// </summary>
	public SpriteText contextMenuName;
	public UIButton contextMenuMuteButton;
	public UIButton contextMenuDetailsButton;
	public UIButton contextMenuCloseButton;

	public UITextField InputField;
	public UIScrollList ScrollList;
	
	public UIButton SendButton;
	public UIButton LanguageButton;
	public UIButton SecondaryLanguageButton;
	public UIButton ArrowButton;
	public GameObject ArrowButtonHolder;
	/// <summary>
	/// Highlight bar that OutputContainerInputDelegate moves to the line under the pointer; it is
	/// hidden on drag, on move-off, or when the pointer misses the text.
	/// </summary>
	public PackedSprite Selector;

	/// <summary>
	/// Taken in Start from children of the instantiated OutputPrefab, so these are null before
	/// Start runs and after OnDestroy.
	/// </summary>
	private SpriteText OutputFieldWorld;
	private SpriteText OutputFieldGuild;
	private SpriteText OutputFieldRecruit;

	/// <summary>
	/// The single scroll-list item that holds all three output fields; its list is repositioned
	/// after text changes so the item's size follows the text.
	/// </summary>
	private UIListItemContainer OutputContainer;

	public UIButton GuildChatButton;
	public UIButton WorldChatButton;
	public UIButton RecruitChatButton;
	public SpriteText GuildChatButtonLabel;
	public SpriteText WorldChatButtonLabel;
	public SpriteText RecruitChatButtonLabel;
	
	/// <summary>
	/// Brought in by Update while an unread message is pending and this panel's GameObject is
	/// active.
	/// </summary>
	public UIPanel StampPanel;
	public UIButton StampButton;
	public SpriteText HideText;
	
	//Account for Hide Chat Panel event
	[SerializeField]
	private float HideFramePositionOffset = -560;
	
	public GameObject ChatFrame;
	public PackedSprite TextFrame;
	public Camera ChatCameraInput;
	public Camera ChatCameraOutput;

	public GameObject OutputPrefab;

	// UI Button to show chat when using decreased UI
	public UIButton showChatButton;

	// State
	private string finalTextWorld = string.Empty;
	/// <summary>
	/// Each channel keeps two parallel buffers, one plain and one with a time prefix on each line.
	/// New lines are prepended, so the newest message is the first line and the oldest is the last.
	/// </summary>
	private string finalTextWorldTime = string.Empty;
	private string finalTextGuild =string.Empty;
	private string finalTextGuildTime = string.Empty;
	private string finalTextRecruit = string.Empty;
	private string finalTextRecruitTime = string.Empty;
	/// <summary>
	/// Null while offline, in the tutorial, banned, or before a nickname is chosen; the sending
	/// paths and Update check it before use.
	/// </summary>
	private ChatClient CC;
	/// <summary>
	/// Set once ConnectGuild asks the client to join the guild room, and cleared by DisconnectGuild
	/// and StopChat; it stops ConnectGuild from joining twice.
	/// </summary>
	private bool guildChatConnected;

	/// <summary>
	/// 0 means shown and 1 means hidden. SetChatStateVisual does nothing for any other value, and
	/// OnStampClicked and ToggleChatWindow flip the state with (state+1)%2.
	/// </summary>
	private int ChatState=1;
	
	/// <summary>
	/// Each buffer keeps at most 50 lines, OnTextChanged cuts input to 100 characters, and Update
	/// sends a keep-alive once more than 5 seconds have passed.
	/// </summary>
	private const int maxLinesCount = 50;
	private const int maxCharsCount = 100;
	private const float KEEP_ALIVE_INTERVAL = 5f;
	
	/// <summary>
	/// Line counts for the three buffers. They must match the real number of lines, because the
	/// trimming step in the OnMessage*Internal(string) methods relies on them.
	/// </summary>
	private int guildLinesCount;
	private int worldLinesCount;
	private int recruitLinesCount;


    /// <summary>
    /// Whitelist used by OnTextChanged: any typed character not found here is deleted. '$' is
    /// allowed, so the separate '$nl' removal is still needed.
    /// </summary>
    private const string ALLOWED_CHARS = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz¿ÀÁÂÃÄÅÆÇÈÉÊËÌÍÎÏÐÑÒÓÔÕÖ×ØÙÚÛÜÝÞßàáâãäåæçèéêëìíîïðñòóôõö÷øùúûüýþÿĀāĂăĄąĆćČčĎďĐđĒēĖėĘęĚěĞğĢģĪīĮįİıĶķĹĺĻļĽľŁłŃńŅņŇňŌōŐőŒœŔŕŖŗŘřŚśŜŝŞşŠšŢţŤťŪūŬŭŮůŰűŲųŸŹźŻżŽžЁЂЃЄЅІЇЈЉЊЋЌЎЏАБВГДЕЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдежзийклмнопрстуфхцчшщъыьэюяёђѓєѕіїјљњћќўџҐґ?!,.'-_=+()%$€£&/\\|<>:;*@ ";
	
	/// <summary>
	/// Sender of each buffered line, oldest first (appended), while the text buffers run newest
	/// first. System notices add an empty string so the indices stay aligned with the lines.
	/// </summary>
	private List<string> messageSendersGuild = new List<string>();
	private List<string> messageSendersWorld = new List<string>();
	private List<string> messageSendersRecruit = new List<string>();

	/// <summary>
	/// Set whenever a buffer changes; Update copies the buffers into the fields only while the
	/// panel is shown, then clears this flag.
	/// </summary>
	private bool newMessage;
	
	//anti flood stuff
	private float antiFloodProtectionTimer;
	/// <summary>
	/// Send times of the last three messages; three sends within 4 seconds start a 60-second ban,
	/// as CheckAntiFlood works out.
	/// </summary>
	private List<float> lastMessagesTimestamps = new List<float>();
	private int banForFloodAt = 3;
	private float banForFloodIn = 4;
	private float banTime = 60;
	
	// chat language
	public static readonly List<string> LANG_SUPPORTED = new List<string>(new string[]
	                                                                      {
		"en", "pt", "tr", "es", "fr", "ar",
		"th", "id", "pl", "de", "it", "ro",
		"sr", "vi", "el", "hu", "nl", "tl",
		"bg", "cs", "lt", "zh", "ru", "hr"
	});
	
	/// <summary>
	/// Display names in the same order as LANG_SUPPORTED; both lists have 24 entries, so one index
	/// selects both a code and its name.
	/// </summary>
	public static readonly List<string> LANG_SUPPORTED_NAMES = new List<string>
	{
		"English",
		"Português",
		"Türkçe",
		"Español",
		"Français",
		"Araabia",
		"Thai",
		"Bahasa",
		"Polski",
		"Deutsch",
		"Italiano",
		"Român",
		"Srpski",
		"Tiêng Viêt",
		"Elliniká",
		"Magyar",
		"Nederlands",
		"Tagalog",
		"Bălgarski",
		"Čeština",
		"Lietuvos",
		"Hànyu",
		"Russkiy",
		"Hrvatski"
	};

	/// <summary>
	/// Fallback channel that the language button switches back to; the other choice is the channel
	/// derived from LanguageHelper's current chat language.
	/// </summary>
	private string defaultChannelId = "en";
	// facebook country and default should be the same
	private string facebookLanguageChannelId
	{
		get
		{
			// CurrentChatLanguage is used directly as an index into LANG_SUPPORTED, so it must lie
			// in 0..23; GetDefaultChatLanguageId produces indexes in that range.
			return LANG_SUPPORTED[LanguageHelper.Instance.CurrentChatLanguage];
		}
	}
	// Main channel id used for localization (default or country or settings)
	private string mainChannelId = string.Empty;

	/// <summary>
	/// Moderator, Developer and Bot equal the indexes of their prefix characters in ROLE_SIGN, and
	/// the four non-None values index ROLE_COLOR. None (4) is never used as an index because every
	/// caller tests for it first.
	/// </summary>
	public enum Role
	{
		Moderator=0,
		Developer,
		Bot, 
		Admin,
		None
	}
	
	/// <summary>
	/// Name colours for the local player and for others, plus notice colours; each is concatenated
	/// into the display string ahead of the text it tints.
	/// </summary>
	private static Color ORANGE = new Color(1f, 203f/255f, 45f/255f);
	private static Color MY_NAME_COLOR = new Color(137f/255f, 237f/255f, 255f/255f);
	private static Color OTHERS_NAME_COLOR = new Color(194f/255f, 255f/255f, 107f/255f);
	private static Color BOT_COLOR = new Color (80f/255f, 183f/255f, 187f/255f);
	private static Color BLUE = new Color (110f/255f, 223f/255f, 237f/255f);
	private static Color WHITE = Color.white;
	
	private static Color[] ROLE_COLOR = new Color[4]
	{
		new Color (252f/255f, 142f/255f, 4f/255f),
		new Color (4f/255f, 252f/255f, 198f/255f),
		new Color (255f/255f, 242f/255f, 0f),
		new Color (252f/255f, 0f, 255f/255f)
	};
	
	/// <summary>
	/// A name whose first character is '.', '#' or '$' has a role; CheckChatRole returns the
	/// matching index cast to Role.
	/// </summary>
	private static char[] ROLE_SIGN = new char[3]
	{
		'.', '#', '$'
	};
	
	//Presence message content
	private static string PRESENCETAG = "[#PT#]";
	
	//Request
	private static string TROOPSREQUESTTAG = "[#TR#]";
	
	//SHout special tag
	public static string SPECIALTAG = "[TS]";
	
	/// <summary>
	/// Makes Start run its setup, delegate registration and prefab instantiation only once, even
	/// when StartChat calls Start directly.
	/// </summary>
	private bool initialized;
	/// <summary>
	/// Set by ShowFull when the player has no guild and architect mode is on; while it is set, the
	/// guild tab stays greyed out and is never treated as the selected channel.
	/// </summary>
	private bool isGuildChatDisabled;
	private float keepAliveTimer;

	/// <summary>
	/// Returns null when no active object named ChatPanel exists, which makes every static callback
	/// drop its message silently.
	/// </summary>
	public static ChatPanel FindChatPanel()
	{
		string name = "ChatPanel";

		if(GameObject.Find(name))
			return ((GameObject)GameObject.Find(name)).GetComponent<ChatPanel>();
		else
			return null;
	}

  // Use this for initialization
  public void Start()
	{
        // A web variant of the panel deactivates itself without registering anything; initialized
        // is set before the body runs, so any later call returns at once.
        if (this.gameObject.name == "ChatPanelWeb") {
			this.gameObject.SetActive(false);
			return;
		}

	    if (initialized)
	    {
	        return;
	    }
        else
        {
            initialized = true;
		}
		
		SecondaryLanguageButton.AddValueChangedDelegate(OnLanguageButton);
		LanguageButton.AddValueChangedDelegate(OnLanguageButton);
		
		// A stored value of 1 means the default channel was chosen last; 0 means the language
		// channel.
		UpdateLanguageButton(PlayerPrefs.GetInt("ChatLanguage", 0) == 1);
		
		// One OutputPrefab instance holds all three channel fields, and each field is nudged 10
		// units left.
		GameObject OutputInstance = Instantiate(OutputPrefab) as GameObject;
		ScrollList.AddItem(OutputInstance);
		
		OutputContainer = OutputInstance.GetComponent<UIListItemContainer>();
		
		OutputFieldWorld = OutputInstance.transform.FindChild("WorldOutput").GetComponent<SpriteText>();
		OutputFieldWorld.transform.localPosition = new Vector3(OutputFieldWorld.transform.localPosition.x - 10, OutputFieldWorld.transform.localPosition.y, OutputFieldWorld.transform.localPosition.z);
		
		OutputFieldGuild = OutputInstance.transform.FindChild("GuildOutput").GetComponent<SpriteText>();
		OutputFieldGuild.transform.localPosition = new Vector3(OutputFieldGuild.transform.localPosition.x - 10, OutputFieldGuild.transform.localPosition.y, OutputFieldGuild.transform.localPosition.z);
		
		OutputFieldRecruit = OutputInstance.transform.FindChild("RecruitOutput").GetComponent<SpriteText>();
		OutputFieldRecruit.transform.localPosition = new Vector3(OutputFieldRecruit.transform.localPosition.x - 10, OutputFieldRecruit.transform.localPosition.y, OutputFieldRecruit.transform.localPosition.z);
		
		// The saved state is read here but only applied by FinalizeInitiation after loading
		// finishes; until then the panel stays hidden.
		int saveSetting = Mathf.Clamp(PlayerPrefs.GetInt("ChatState", 1), 0, 1);
		
		// Set the chat label later as it prevents the chat hover off screen issues
		ChatState = 1;
		SetChatStateVisual();
		
		messageToRead = false;
		
		guildLinesCount = 0;
		worldLinesCount = 0;
		recruitLinesCount = 0;
		
		// Starts with the guild tab selected; ConnectGuild further down then settles on guild or
		// world.
		GuildChatButton.controlIsEnabled = false;
		Selector.Hide(true);
		UpdateOutputVisibility();
		
        if (ImportantGameObjectHolder.editUIManager != null) ImportantGameObjectHolder.editUIManager.GetComponent<ResizeGuard>().OnResize += UpdateCameras;
		LoadingPanel.OnLoadingPanelEvent += OnLoadingPanel;
		
		// Applies the current loading state once, because the subscription above only reports
		// later changes.
		if(GameManager.Instance.resourceManager != null)
			OnLoadingPanel(!GameManager.Instance.resourceManager.IsReady());
		
		SendButton.AddValueChangedDelegate(SendMessageButtonCallback);
		ArrowButton.AddValueChangedDelegate(ToggleChatWindow);
		GuildChatButton.AddValueChangedDelegate(OnGuildChatButton);
		WorldChatButton.AddValueChangedDelegate(OnWorldChatButton);
		RecruitChatButton.AddValueChangedDelegate(OnRecruitChatButton);
		
		// Every edit passes through OnTextChanged, and a commit key sends the text through
		// CommitDelegate.
		InputField.SetValidationDelegate(OnTextChanged);
		InputField.AddCommitDelegate(CommitDelegate);
		InputField.hideInput = true;
		
		//Mute thing
		ScrollList.AddInputDelegate(OutputContainerInputDelegate);
		contextMenuMuteButton.AddValueChangedDelegate(OnMuteButton);
		contextMenuDetailsButton.AddValueChangedDelegate(OnDetailsButton);
		contextMenuCloseButton.AddValueChangedDelegate(OnCloseButton);
		
		
				if(GameManager.GetPlayerData() != null && GameManager.GetPlayerData().IsInTutorial())
		{
			HideChatButton(true);
		}
		
		showChatButton.gameObject.SetActive(false);
		
		InternetConnectionMonitor.AvailabilityChangedEvent += InternetAvailabilityChanged;
		
		// On the mobile layout checked here, the show-chat button invokes ShowFull by method name
		// and the context menu moves to a fixed spot.
		if (Device.IsMobile() && !Device.IsIPad()) {
			showChatButton.scriptWithMethodToInvoke = this;
			showChatButton.methodToInvoke = "ShowFull";
			contextMenu.transform.localPosition = new Vector3(0, 80, -0.35f);
		}
		
		UpdateCameras(true);
		
		// CC is still null at this point, so this call always takes the DisconnectGuild path,
		// which selects the world tab.
		ConnectGuild();
		
		LanguageHelper.Instance.AddChatLanguageChangeCallback(OnChatLanguageChanged);
		MonoBehaviorExt.StartSecureCoroutine(this, FinalizeInitiation(saveSetting));
	}
	
	/// <summary>
	/// Enables the language button only when the language-derived channel is non-empty, supported
	/// and different from the default; otherwise it greys the button out and forces the default
	/// channel. Example: index 1 gives 'pt', so with useDefault false the main channel becomes 'pt'
	/// and the label reads 'PT'.
	/// </summary>
	void UpdateLanguageButton(bool useDefault)
	{
		bool userSelectedLanguageChannel = facebookLanguageChannelId.Length > 0 && IsLanguageSupported(facebookLanguageChannelId) && facebookLanguageChannelId != defaultChannelId;
		if(userSelectedLanguageChannel)
		{
			LanguageButton.controlIsEnabled = true;
			LanguageButton.SetColor(new Color(1.0f, 0.59f, 0.59f, 1.0f));
			if (useDefault)
				mainChannelId = defaultChannelId;
			else
				mainChannelId = facebookLanguageChannelId;
		} 
		else 
		{
			LanguageButton.controlIsEnabled = false;
			LanguageButton.SetColor(new Color(0.4f, 0.4f, 0.4f, 0.8f));
			mainChannelId = defaultChannelId;
		}
		
		LanguageButton.transform.FindChild("Label").GetComponent<SpriteText>().Text = mainChannelId.ToUpper();
		SecondaryLanguageButton.Hide(true);
	}
	
	/// <summary>
	/// Polls every half second until the loading screen is done, then stores and applies the saved
	/// chat state.
	/// </summary>
	IEnumerator FinalizeInitiation(int saveSetting) {
		while (GameManager.Instance.loadinScreenDone == false) {
			yield return new WaitForSeconds(0.5f);
		}
		ChatState = saveSetting;
		SetChatStateVisual();
	}
	
	// create a callback function
  	public void InternetAvailabilityChanged (bool connected)
  	{
  		// Losing the connection drops the client and clears every buffer; regaining it rebuilds
  		// the client through StartChat's checks.
  		if(connected){
  			StartChat();	
  		}else{
  			StopChat();
  		}
	}

	/// <summary>
	/// Toggles between the default channel and the language channel, for example from 'en' to 'de'
	/// and back again.
	/// </summary>
	public void OnLanguageButton(IUIObject obj)
	{
		string toConnect = null;
		
		if(mainChannelId == defaultChannelId)
			toConnect = facebookLanguageChannelId;
		else
			toConnect = defaultChannelId;
		
		SwitchChannel(toConnect);	
	}
	
	void OnChatLanguageChanged()
	{
		UpdateLanguageButton(false);
		SwitchChannel(facebookLanguageChannelId);
	}
	
	/// <summary>
	/// Rejoins the global room under the new id and empties the world and recruit buffers, leaving
	/// guild history alone. The pref stores 1 when the default channel is chosen, which matches how
	/// Start reads it.
	/// </summary>
	void SwitchChannel(string channel)
	{
		mainChannelId = channel;
		
		if(CC != null)
		{
			CC.ConnectGlobal(mainChannelId);
		}
	
		ClearWorldChat();
		ClearRecruitChat();
		
		// Forces Update to redraw the now-empty fields.
		newMessage = true;
		
		PlayerPrefs.SetInt("ChatLanguage", mainChannelId == defaultChannelId ? 1 : 0);
		
		LanguageButton.transform.FindChild("Label").GetComponent<SpriteText>().Text = mainChannelId.ToUpper();
	}
	
	bool IsLanguageSupported(string languageID)
	{
		return LANG_SUPPORTED.Contains(languageID);
	}
    
	public static int GetDefaultChatLanguageId(string shortTag)
	{
		// An unknown tag makes IndexOf return -1, which Max turns into 0, the 'en' entry.
		return Mathf.Max(0, LANG_SUPPORTED.IndexOf(shortTag));
	}
	
	/// <summary>
	/// Builds the client only when the device is online, no client exists, player data is loaded,
	/// the tutorial is over and the player is not banned from chat. A player who has not chosen a
	/// nickname gets the unread marker instead.
	/// </summary>
	public void StartChat()
	{
		if(initialized == false)
			Start();
		if(GameManager.Instance.internetConnectionMonitor.Available != InternetConnectionMonitor.Availability.Connected)
			return;
		
        if (CC == null && GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().IsInTutorial() && !GameManager.Instance.isBannedFromChat)
		{
			if(GameManager.GetPlayerData().pseudoChanged){
				
				CC = new ChatClient();
				
				ConnectWorld();
				
				// Removing the handler before adding it keeps a single subscription across
				// repeated StartChat calls.
				GameManager.GetPlayerData().GuildStatusChangedEvent -= CheckGuildStatus;
				GameManager.GetPlayerData().GuildStatusChangedEvent += CheckGuildStatus;
				
				SetChatStateVisual();
			}else{
				AddUnseenMessage();
			}
		}
	}
	
	public void StopChat()
	{
		if (CC != null)
		{
			CC.Logout();
			
			CC = null;
		}
		
		guildChatConnected = false;
		
		ClearWorldChat();
		ClearGuildChat();
		ClearRecruitChat();

		worldLinesCount = 0;
		guildLinesCount = 0;
		recruitLinesCount = 0;
		
		// The buffers were just cleared, so the fields receive empty text whichever buffer set the
		// time option selects.
		if(GameManager.Instance.PlayerData != null && GameManager.Instance.PlayerData.timeInChat)
		{
			OutputFieldWorld.Text = finalTextWorldTime;
			OutputFieldGuild.Text = finalTextGuildTime;
			OutputFieldRecruit.Text = finalTextRecruitTime;
		}
		else
		{
			OutputFieldWorld.Text = finalTextWorld;
			OutputFieldGuild.Text = finalTextGuild;
			OutputFieldRecruit.Text = finalTextRecruit;
		}
		
		OutputContainer.GetScrollList().RepositionItems();
	}
	/// <summary>
	/// Each Clear method resets the count, both text buffers and the sender list together, so they
	/// stay aligned.
	/// </summary>
	private void ClearRecruitChat()
	{
		recruitLinesCount = 0;
		finalTextRecruit = string.Empty;
		finalTextRecruitTime = string.Empty;
		messageSendersRecruit.Clear();
	}
	private void ClearGuildChat()
	{
		guildLinesCount = 0;
		finalTextGuild = string.Empty;
		finalTextGuildTime = string.Empty;
		messageSendersGuild.Clear();
	}
	private void ClearWorldChat()
	{
		worldLinesCount = 0;
		finalTextWorld = string.Empty;
		finalTextWorldTime = string.Empty;
		messageSendersWorld.Clear();
	}
	
    public void ReconnectChat()
	{
		StopChat();
	
	    StartChat();
	}
	
	/// <summary>
	/// Hides the output and input while the loading panel is shown.
	/// </summary>
	void OnLoadingPanel(bool shown)
	{
		if(OutputContainer != null)
			OutputContainer.gameObject.SetActive(!shown);
		if(InputField != null)
			InputField.gameObject.SetActive(!shown);
	}
	
	/// <summary>
	/// Gives the client this panel, picks the server host from the ChatClient flags, logs in under
	/// the player's nickname into mainChannelId, then tries the guild room.
	/// </summary>
	void ConnectWorld()
  	{
  		if(GameManager.GetPlayerData() != null)
		{
		    string serverName = "chat.example";
		    CC.SetChatPanel(this);
			
			if(ChatClient.ForceProdChat)
			{
                serverName = "chat.example";
			}
			else if(ChatClient.UseBetaChat)
			{
                serverName = "beta.chat.example";
			}
		
			CC.Login(GameManager.GetPlayerData().pseudo, "<chat-password>",
			          mainChannelId, serverName);
			
			ConnectGuild();
		}
	}
	
	/// <summary>
	/// Joins the guild room only when a client exists, the guild id is above 0 and the role is 0 or
	/// more; anything else falls through to DisconnectGuild. On joining, the guild tab becomes the
	/// selected one (its button disabled).
	/// </summary>
	public void ConnectGuild()
	{
		if(CC != null && GameManager.GetPlayerData().gid > 0 && GameManager.GetPlayerData().guildRole >= 0)
		{
			if(guildChatConnected == true)
				return;
				
			CC.ConnectGuild(GameManager.GetPlayerData().gid);
			
			guildChatConnected = true;
			
			WorldChatButton.controlIsEnabled = true;
			GuildChatButton.controlIsEnabled = false;
			RecruitChatButton.controlIsEnabled = true;
			
			UpdateOutputVisibility();
		}
		else
		{
			DisconnectGuild();
		}
	}
	
	/// <summary>
	/// Selects the world tab and keeps the guild button clickable unless guild chat is greyed out,
	/// so a tap can still open the guild popup through OnGuildChatButton. The presence flag is
	/// reset only if a guild room was joined, which lets the next join announce again.
	/// </summary>
	public void DisconnectGuild()
	{
		if(guildChatConnected)
		{
			GameManager.Instance.guildChatPresenceSentInThisSession = false;
		}
		
		WorldChatButton.controlIsEnabled = false;
		
		if(isGuildChatDisabled == false)
			GuildChatButton.controlIsEnabled = true;
		RecruitChatButton.controlIsEnabled = true;
		
		UpdateOutputVisibility();
		
		guildChatConnected = false;
		
		if(CC != null)
			CC.DisconnectGuild();
	}
	
	/// <summary>
	/// Runs on guild status changes: it joins when not yet connected (ConnectGuild itself turns
	/// away players with no guild) and leaves once gid has become 0.
	/// </summary>
	public void CheckGuildStatus()
	{
		if(!guildChatConnected)
		{
			ConnectGuild();
		}
		else if(GameManager.GetPlayerData().gid == 0)
		{	
			DisconnectGuild();	
		}
	}
	
	/// <summary>
	/// Will not open without a chosen nickname (the nickname popup is shown at most once) or for
	/// accounts younger than ten days.
	/// </summary>
	public void ShowFull()
	{
		
		if(GameManager.GetPlayerData() != null && !GameManager.GetPlayerData().pseudoChanged)
        {
			if (CreateNicknamePopupBehaviour.pseudoPopupDisplayed == false)
			{
				CreateNicknamePopupBehaviour.pseudoPopupDisplayed = true;
				CreateNicknamePopupBehaviour.RegisterDisplay();
			}
			
			return;
		}
		
		// Unlock time in milliseconds: creation ticks plus ten days, divided by 10,000 ticks per
		// millisecond; 0 when there is no player data. Example: an account created 3 days ago has
		// 7 days left, a positive difference, so the lock popup opens.
		long userInChatBlocked = GameManager.GetPlayerData() == null ? 0 : ((GameManager.GetPlayerData().creationDateTime.Ticks + TimeSpan.TicksPerDay * 10)/TimeSpan.TicksPerMillisecond);
		if(GameManager.GetPlayerData() != null && (userInChatBlocked - GameManager.GetTimeNowInMiliseconds()) > 0)
		{
			ChatLockBehaviour.m_chatLockLeftInMillis = userInChatBlocked;
			ChatLockBehaviour.RegisterDisplay();
			Hide();
			return;
		}
		
		
		// Saves the shown state and clears the unread marker before the controls are revealed.
		SetChatState(0);
		messageToRead = false;
		
		InputField.Hide(false);
		SendButton.Hide(false);
		OutputContainer.Hide(false);
		WorldChatButton.Hide(false);
		WorldChatButtonLabel.Hide(false);
		GuildChatButton.Hide(false);
		GuildChatButtonLabel.Hide(false);
		RecruitChatButton.Hide(false);
		RecruitChatButtonLabel.Hide(false);
		LanguageButton.Hide(false);
		TextFrame.Hide(false);
		UpdateOutputVisibility();
		
		ChatCameraInput.gameObject.SetActive(true);
		ChatCameraOutput.gameObject.SetActive(true);
		
		ChatFrame.transform.localPosition = new Vector3(0.0f,0.0f,ChatFrame.transform.localPosition.z);
		HideText.Text = "{chat_opened_title}";
		
		Player currentPlayer = GameManager.GetPlayerData();
		
		// The guild tab is greyed out only when the player has no guild and architect mode is on;
		// otherwise any earlier grey-out is undone.
		if((currentPlayer != null && currentPlayer.gid > 0)
			|| ImportantGameObjectHolder.editUIManager.IsArchitectMode() == false)
		{
			if(isGuildChatDisabled == true)
			{
				GuildChatButton.controlIsEnabled = true;
				GuildChatButton.SetColor(new Color(1,1,1,1));
				isGuildChatDisabled = false;
			}
		}
		else
		{
			GuildChatButton.controlIsEnabled = false;
			GuildChatButton.SetColor(new Color(0.4f, 0.4f, 0.4f, 0.8f));
			isGuildChatDisabled = true;
		}
		
		ScrollList.UpdateCamera();
		UpdateCameraPositions();
		
		if (Device.IsMobile() && !Device.IsIPad()) {
		    ChatFrame.SetActive(true);
		    showChatButton.gameObject.SetActive(false);
		}
		
		if (ImportantGameObjectHolder.editMapManager != null) ImportantGameObjectHolder.editMapManager.ReleaseBuilding();
		if (GameManager.GetPlayerData() == null) Hide();
		OutputContainer.GetScrollList().RepositionItems();
	}
	
	/// <summary>
	/// Fits the output camera to the scroll list and the input camera to the text field's
	/// rectangle, scaled by the field's world scale.
	/// </summary>
	void UpdateCameraPositions()
	{
		Device.AdjustListCameraToDestination(ChatCameraOutput, ScrollList);
		Device.AdjustListCameraToDestination(ChatCameraInput, InputField.transform.position + InputField.offset, new Vector3(InputField.width * InputField.transform.lossyScale.x, InputField.height * InputField.transform.lossyScale.y, 0));
	}
	
	/// <summary>
	/// Subscribes the four keyboard handlers only when the keyboard is not already up, so no
	/// handler is added twice; the field's current text seeds the keyboard.
	/// </summary>
	void ShowCustomKeyboard()
	{
		//Only show the keyboard if it is not on screen already
		if (!CustomKeyboard.IsOnScreen) {
			CustomKeyboard.TextChangedHandler += CustomKeyboardTextChanged;
			CustomKeyboard.ReturnKeyPressedHandler += CustomKeyboardReturnKeyPressed;
			CustomKeyboard.KeyboardDidShowHandler += CustomKeyboardDidShow;
			CustomKeyboard.KeyboardWillHideHandler += CustomKeyboardWillHide;
			CustomKeyboard.ShowKeyboard(CustomKeyboard.ReturnKeyType.Send, InputField.Content);
		}
	}
	
	/// <summary>
	/// Removing a delegate that is not subscribed leaves a delegate unchanged, so Hide can call
	/// this every time.
	/// </summary>
	void HideCustomKeyboard()
	{
		CustomKeyboard.TextChangedHandler -= CustomKeyboardTextChanged;
		CustomKeyboard.ReturnKeyPressedHandler -= CustomKeyboardReturnKeyPressed;
		CustomKeyboard.KeyboardDidShowHandler -= CustomKeyboardDidShow;
		CustomKeyboard.KeyboardWillHideHandler -= CustomKeyboardWillHide;
		CustomKeyboard.HideKeyboard();
	}
	
	public void InputFieldFocused (UITextField field) 
	{
		if (!InputField.IsHidden()) ShowCustomKeyboard();
	}
	
	/// <summary>
	/// The panel's first y position is captured once and used as the base for keyboard offsets, so
	/// repeated shows do not stack up.
	/// </summary>
	private bool initialPositionStored = false;
	private float initialYPosition = 0.0f;
	
	void StoreInitialPanelPosition()
	{
		if (false == initialPositionStored)
		{
			initialYPosition = this.transform.position.y;
			initialPositionStored = true;
		}
	}
	/// <summary>
	/// Lifts the panel by the keyboard height in world units: pixels (doubled when Device reports a
	/// high-density display) over screen height, times the orthographic view height. Example: 216
	/// doubles to 432 px on a 1536-px screen, giving 0.28125; with orthographicSize 384 the view is
	/// 768 units tall, so the panel rises 216 units.
	/// </summary>
	void PositionShowedChatPanel()
	{
		StoreInitialPanelPosition();
		
		float keyboardHeightInPixels = CustomKeyboard.dimentions.height * (Device.IsRetinaDisplay() ? 2.0f : 1.0f);
		Camera guiCamera = Device.GetCamera(Device.Cameras.Gui);
		if (guiCamera != null)
		{
			float screenHeightInGameUnits = guiCamera.orthographicSize * 2;
			float yOffsetRatio = (float)keyboardHeightInPixels / Screen.height;
			
			float offset = yOffsetRatio * screenHeightInGameUnits;
			
			int offsetInt = (int)offset; 
			
			this.transform.position = new Vector3 (this.transform.position.x, this.initialYPosition + offsetInt, this.transform.position.z);
			
			this.UpdateCameraPositions();
		}

		// While lifted, the chat cameras render only their own layers; PositionHiddenChatPanel
		// adds the GUI layer back.
		ChatCameraInput.cullingMask = 1 << LayerMask.NameToLayer("ChatInput");
		ChatCameraOutput.cullingMask = 1 << LayerMask.NameToLayer("ChatOutput");
	}
	
	/// <summary>
	/// Restores the stored resting height and refits the cameras.
	/// </summary>
	void PositionHiddenChatPanel()
	{
		StoreInitialPanelPosition();
		
		this.transform.position = new Vector3 (this.transform.position.x, this.initialYPosition, this.transform.position.z);
		
		this.UpdateCameraPositions();
		
		ChatCameraInput.cullingMask = 1 << LayerMask.NameToLayer("ChatInput") | 1 << LayerMask.NameToLayer("GUI");
		ChatCameraOutput.cullingMask = 1 << LayerMask.NameToLayer("ChatOutput") | 1 << LayerMask.NameToLayer("GUI");
	}

	// occurs when the user changes their text
	public void CustomKeyboardTextChanged (string text)
	{
		InputField.Text = text;
	}
	
	// occurs when the user presses the return key while typing
	public void CustomKeyboardReturnKeyPressed ()
	{
		// Ignores a return press once the keyboard has gone; after sending, the keyboard text is
		// cleared.
		if (!CustomKeyboard.IsOnScreen) return;
		
		SendMessageToCorrectChannel();
		
		CustomKeyboard.SetText(string.Empty);
	}
	
	// occurs once the soft keyboard is visible
	public void CustomKeyboardDidShow ()
	{
	}
	
	// catch the notification for when the keyboard has closed.
	// this occurs after the user hides it with the standard keyboard dismiss button
	// or after the user presses the return key
	public void CustomKeyboardWillHide ()
	{
		// Unsubscribes this handler and the other three, then drops the panel back to its resting
		// height.
		CustomKeyboard.TextChangedHandler -= CustomKeyboardTextChanged;
		CustomKeyboard.ReturnKeyPressedHandler -= CustomKeyboardReturnKeyPressed;
		CustomKeyboard.KeyboardDidShowHandler -= CustomKeyboardDidShow;
		CustomKeyboard.KeyboardWillHideHandler -= CustomKeyboardWillHide;
		
		PositionHiddenChatPanel();
	}
	
	/// <summary>
	/// Both overloads only reapply the current shown or hidden layout; the bool is ignored.
	/// </summary>
	public void UpdateCameras (bool isfullScreen)
	{
		SetChatStateVisual ();
	}
	
	public void UpdateCameras()
	{
		SetChatStateVisual();
	}

	/// <summary>
	/// Saves the hidden state, hides every control, resets the stamp panel's scale, slides the
	/// frame to HideFramePositionOffset on x and turns off both chat cameras.
	/// </summary>
	public void Hide()
	{
		SetChatState(1);
		
		InputField.Hide(true);
		SendButton.Hide(true);
		OutputFieldWorld.Hide (true);
		OutputFieldGuild.Hide (true);
		OutputFieldRecruit.Hide (true);
		OutputContainer.Hide (true);
		GuildChatButton.Hide(true);
		WorldChatButton.Hide(true);
		RecruitChatButton.Hide(true);
		GuildChatButtonLabel.Hide(true);
		WorldChatButtonLabel.Hide(true);
		RecruitChatButtonLabel.Hide(true);
		LanguageButton.Hide(true);
		SecondaryLanguageButton.Hide(true);
		TextFrame.Hide(true);
		Selector.Hide(true);
		
		StampPanel.transform.localScale = new Vector3(1,1,1);
		
		ChatFrame.transform.localPosition = new Vector3(HideFramePositionOffset,0.0f,ChatFrame.transform.localPosition.z);
		HideText.Text = "{chat_closed_title}";
		
		HideCustomKeyboard();
		
		ChatCameraInput.gameObject.SetActive(false);
		ChatCameraOutput.gameObject.SetActive(false);
	}
	
	// Used when changing the out field from input
	private string OnTextChanged (UITextField field, string text, ref int insertionPoint)
	{
		// Cleans input in this order: cut to 100 characters, drop characters missing from
		// ALLOWED_CHARS, cut to the field's maxLength when it is set, then strip '$nl'. Example:
		// 'hi~ $nl!' loses '~' and then '$nl', giving 'hi !'. The caret moves to the end, and the
		// result is mirrored to the custom keyboard.
		if(text.Length > maxCharsCount)
			text = text.Remove(maxCharsCount);
		
		for(int i = 0; i < text.Length; i++)
		{
			if(ALLOWED_CHARS.LastIndexOf(text[i]) == -1)
			{
				text = text.Remove(i, 1);
				// Steps back so the character that shifted into position i is checked as well.
				i--;
			}
		}

		if (field.maxLength > 0 && text.Length > field.maxLength)
			text = text.Substring(0, field.maxLength);
		
		//Remove [SPECIAL STRING] from entry
		if(text.IndexOf('$') >= 0)
		{
			text = text.Replace("$nl", "");	
		}
		
		insertionPoint = text.Length;
		
		CustomKeyboard.SetText(text);
		
		return text;
	}
	
	// Invoked when the value submission key is pressed (i.e. a newline or tab)
	public void CommitDelegate (IKeyFocusable control)
	{
		SendMessageToCorrectChannel();
	}
	
	public void OnStampClicked (IUIObject obj)
	{
		// Flips between shown and hidden, then applies the new state.
		SetChatState((ChatState+1) % 2);
		
		SetChatStateVisual();
	}
	
	public void SendMessageButtonCallback (IUIObject obj)
	{
		SendMessageToCorrectChannel();
	}
	
	/// <summary>
	/// Empty input is ignored. During a ban, a notice goes to all three buffers instead of a send,
	/// and the typed text is kept. Otherwise the text, stamped by PrepareMessage, goes to the
	/// selected channel: world if its tab is selected, else recruit, else guild.
	/// </summary>
	public void SendMessageToCorrectChannel()
	{
		if(InputField.Text.Length == 0)
			return;
		
		int insertionPoint = 0;
		OnTextChanged(InputField, InputField.Text, ref insertionPoint);
		
		if(CheckAntiFlood())
		{
			// The empty sender entries keep each sender list aligned with its buffer lines; taps
			// on these lines find no name.
			messageSendersWorld.Add(string.Empty);
			OnMessageWorldInternal(Color.red + "{chat_antiflood_on}" + WHITE);
			messageSendersGuild.Add(string.Empty);
			OnMessageGuildInternal(Color.red + "{chat_antiflood_on}" + WHITE);
			messageSendersRecruit.Add(string.Empty);
			OnMessageRecruitInternal(Color.red + "{chat_antiflood_on}" + WHITE);
			
			return;
		}

		if(CC != null)
		{
			if(!WorldChatButton.controlIsEnabled)
				CC.SendMessageWorld(PrepareMessage(InputField.Text));
			else if(!RecruitChatButton.controlIsEnabled)
				CC.SendMessageRecruit(PrepareMessage(InputField.Text));
			else
				CC.SendMessageGuild(PrepareMessage(InputField.Text));
		}
		// The field is cleared even when no client exists to send to.
		InputField.Text = string.Empty;
	}
	
	/// <summary>
	/// Sends the troop request tag to the guild room; receivers show it as a request line.
	/// </summary>
	public void SendRequestTroopsMessage()
	{
		if(CC == null)
			return;
		CC.SendMessageGuild(PrepareMessage(TROOPSREQUESTTAG));
	}
	
	/// <summary>
	/// When joined, selects guild and scrolls to the top. Otherwise, for a guildless player outside
	/// the tutorial, it closes the chat and opens the guild popup.
	/// </summary>
	public void OnGuildChatButton (IUIObject obj)
	{
		if(guildChatConnected)
		{
			GuildChatButton.controlIsEnabled = false;
			WorldChatButton.controlIsEnabled = true;
			RecruitChatButton.controlIsEnabled = true;
			
			ScrollList.ScrollPosition = 0.0f;
			
			UpdateOutputVisibility();
		}
		else if (GameManager.GetPlayerData().gid <= 0 && GameManager.GetPlayerData().IsInTutorial() == false)
		{
			Hide();
			ImportantGameObjectHolder.editUIManager.DisplayGuildPopup();
		}
	}

	public void OnWorldChatButton (IUIObject obj)
	{
		if(isGuildChatDisabled == false)
			GuildChatButton.controlIsEnabled = true;
		
		WorldChatButton.controlIsEnabled = false;
		RecruitChatButton.controlIsEnabled = true;
		ScrollList.ScrollPosition = 0.0f;
		
		UpdateOutputVisibility();
	}
	
	
	public void OnRecruitChatButton (IUIObject obj)
	{
		if(isGuildChatDisabled == false)
			GuildChatButton.controlIsEnabled = true;
		
		WorldChatButton.controlIsEnabled = true;
		RecruitChatButton.controlIsEnabled = false;
		ScrollList.ScrollPosition = 0.0f;
		
		UpdateOutputVisibility();
	}
	
	/// <summary>
	/// Shows exactly one field, chosen with the same tests as GetOutputSpriteText: guild if its
	/// button is disabled and not greyed out, then world if its button is disabled, else recruit.
	/// </summary>
	public void UpdateOutputVisibility()
	{
		if(GuildChatButton.controlIsEnabled == false && isGuildChatDisabled == false)
		{
			OutputFieldWorld.Hide(true);
			OutputFieldGuild.Hide(false);
			OutputFieldRecruit.Hide(true);
		}
		else if(WorldChatButton.controlIsEnabled == false)
		{
			OutputFieldWorld.Hide(false);
			OutputFieldGuild.Hide(true);
			OutputFieldRecruit.Hide(true);
		}
		else{
			OutputFieldWorld.Hide(true);
			OutputFieldGuild.Hide(true);
			OutputFieldRecruit.Hide(false);
		}
	}

	/// <summary>
	/// Outside the tutorial, a player without a nickname is sent to the nickname popup once;
	/// otherwise the panel toggles only when no notification is on screen.
	/// </summary>
	public void ToggleChatWindow(IUIObject obj)
	{
		if(GameManager.GetPlayerData().IsInTutorial() == false && GameManager.GetPlayerData().pseudoChanged == false && 
			CreateNicknamePopupBehaviour.pseudoPopupDisplayed == false)
		{
			CreateNicknamePopupBehaviour.pseudoPopupDisplayed = true;
			Hide();
			CreateNicknamePopupBehaviour.RegisterDisplay();
		}
		else if(GameManager.Instance.notificationManager.IsScreenEmpty())
		{
			SetChatState((ChatState+1) % 2);
			SetChatStateVisual();
		}
	}
	
	public void SetChatStateVisual()
	{
		switch(ChatState)
		{
			case 0:
				ShowFull();
				break;
			case 1:
				Hide();
				break;
		}
	}
	
	/// <summary>
	/// Stored under 'ChatState', which Start reads back clamped to 0..1.
	/// </summary>
	public void SetChatState(int state)
	{
		ChatState = state;	
		PlayerPrefs.SetInt("ChatState", ChatState);
	}
	
	public bool IsChatVisible()
	{
		return ChatState == 0;
	}

	public void ShowDisableMessage()
	{
		InputField.Text = "{chat_disabled}";
		InputField.controlIsEnabled = false;
	}
	
	/// <summary>
	/// Re-enables input only if the field still shows the disabled text.
	/// </summary>
	public void HideDisableMessage()
	{
		if(InputField.Text == "{chat_disabled}")
		{
			InputField.Text = string.Empty;
			InputField.controlIsEnabled = true;
		}
	}
	
	/// <summary>
	/// Feeds a line into the guild buffer without going through the server, treated as live rather
	/// than history.
	/// </summary>
	public void ShowGuildLocalMessage(string sender, string messageToDisplay)
	{
		OnMessageGuildInternal(sender, messageToDisplay, false);
	}
	
	//ChatClient's callbacks - Used by NotRenamedAttribute. These should stay static
	[NotRenamed]
	public static void	OnMessageWorld(string sender, string message, bool historyMessage)
	{
		// Looks the panel up on every call, so a missing panel simply loses the message.
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.OnMessageWorldInternal(sender, message, historyMessage);
	}
	//Called from ChatClient's callback - Used by NotRenamedAttribute. These should stay static
	[NotRenamed]
	public static void	OnMessageGuild(string sender, string message, bool historyMessage)
	{
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.OnMessageGuildInternal(sender, message, historyMessage);
	}
	[NotRenamed]
	public static void OnMessageRecruit(string sender, string message, bool historyMessage)
	{
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.OnMessageRecruitInternal(sender, message, historyMessage);
	}
	
	/// <summary>
	/// Muted senders are dropped before anything is stored. The unread marker is set only for live
	/// lines while the panel is hidden and world is the selected tab.
	/// </summary>
	public void OnMessageWorldInternal(string sender, string message, bool historyMessage)
	{
		if(GameManager.GetPlayerData().ignoredOnChat.Contains(sender))
			return;
		if((ChatState == 1) && (WorldChatButton.controlIsEnabled == false) && (historyMessage == false))
			AddUnseenMessage();
		messageSendersWorld.Add(sender);
		
		Role role = CheckChatRole(sender);
		bool isAdminStyle = role != Role.None;
		
		// The name loses its role mark and the message takes the role colour. Example: '.Sam' is a
		// moderator shown as 'Sam' in the first ROLE_COLOR, and 'Ann.' is an admin shown as 'Ann'.
		OnMessageWorldInternal(
			(sender == GameManager.GetPlayerData().pseudo ? MY_NAME_COLOR : OTHERS_NAME_COLOR).ToString() +
			(role == Role.Admin ? sender.Substring(0, sender.Length - 1) : (isAdminStyle ? sender.Substring(1) : sender)) + WHITE + ": " + (isAdminStyle ? ROLE_COLOR[(int)role].ToString() : WHITE.ToString()) + message + (isAdminStyle ? WHITE.ToString() : string.Empty)
			);
	}
	
	/// <summary>
	/// Guild lines start with a '#stamp#'. With that stamp removed, the remaining text decides the
	/// kind of line: presence tag, troop request, shout or normal.
	/// </summary>
	public void OnMessageGuildInternal(string sender, string message, bool historyMessage)
	{
		string displayWithTakenOutOfTranslationTags = string.Empty;
		
		Role role = CheckChatRole(sender);
		bool isAdminStyle = role != Role.None;
		
		if(GameManager.GetPlayerData().ignoredOnChat.Contains(sender))
			return;
		
		string[] data = message.Split('#');
		string finalGuildMsg = message;
		
		long messageTimeStamp = 0;
		double parseToDouble = 0;
		// The stamp is parsed as a double first, so a decimal value still counts; the '#stamp#'
		// part is removed whenever the second field parses as a number.
		if(data.Length >= 2 && double.TryParse(data[1], out parseToDouble))
			messageTimeStamp = (long)parseToDouble;
		
		if(data.Length >= 2)
		{
			if(messageTimeStamp > 0 || long.TryParse(data[1], out messageTimeStamp))
				finalGuildMsg = message.Replace("#" + data[1]  + "#", string.Empty);
		}
		
		//Presence tag
		if(finalGuildMsg == PRESENCETAG)
		{
			// The stamp is put back after the name so that SeparateTimeFromMessage can still pull
			// the time out of the formatted line.
			displayWithTakenOutOfTranslationTags = BLUE + sender + (messageTimeStamp > 0 ? "#" + data[1] + "#" : string.Empty) + " {chat_player_joined}." + WHITE;
		}
		//Request troops
		else if(finalGuildMsg == TROOPSREQUESTTAG)
		{
			// The request stamp animation plays only for live requests from other players.
			displayWithTakenOutOfTranslationTags = ORANGE + sender + (messageTimeStamp > 0 ? "#" + data[1] + "#" : string.Empty) + " {chat_player_requested}." + WHITE;
			
			//If the panel is not set to invisible and this not
			//the log print then play the animation troop request
			if(!historyMessage && sender != GameManager.GetPlayerData().pseudo && ImportantGameObjectHolder.editUIManager)
	            ImportantGameObjectHolder.editUIManager.ShowTroopRequestsStamp(true);
			
		}
		//Shout
		else if (data.Length > 3 && data[2] == SPECIALTAG)
		{
			// Example: '#1234#[TS]#Hi' splits into '', '1234', '[TS]', 'Hi'; removing '#1234#' and
			// then '[TS]#' leaves 'Hi', shown in orange with no name.
			finalGuildMsg = finalGuildMsg.Replace(data[2]  + "#", string.Empty);
			displayWithTakenOutOfTranslationTags = ORANGE + (messageTimeStamp > 0 ? "#" + data[1] + "#" : string.Empty) + finalGuildMsg + WHITE;
		}
		else
		{
			//Normal message
			displayWithTakenOutOfTranslationTags = (sender == GameManager.GetPlayerData().pseudo ? MY_NAME_COLOR : OTHERS_NAME_COLOR) +
			(role == Role.Admin ? sender.Substring(0, sender.Length - 1) : (isAdminStyle ? sender.Substring(1) : sender)) + WHITE + ": " + (isAdminStyle ? ROLE_COLOR[(int)role].ToString() : WHITE.ToString()) + message + (isAdminStyle ? WHITE.ToString() : string.Empty);
		}
		
		// Unlike world and recruit, guild lines also need guild chat not to be greyed out before
		// they mark a message as unread.
		if((ChatState == 1) && (GuildChatButton.controlIsEnabled == false) && (isGuildChatDisabled == false) && (historyMessage == false))
			AddUnseenMessage();
		// The sender is recorded for every kind of line, presence and requests included, so
		// tapping those lines can open that player's menu.
		messageSendersGuild.Add(sender);
			
		OnMessageGuildInternal(displayWithTakenOutOfTranslationTags);
	}
	
	/// <summary>
	/// Same filtering, unread rule and formatting as the world handler, applied to the recruit
	/// buffer.
	/// </summary>
	public void OnMessageRecruitInternal(string sender, string message, bool historyMessage)
	{
		if(GameManager.GetPlayerData().ignoredOnChat.Contains(sender))
			return;
		if((ChatState == 1) && (RecruitChatButton.controlIsEnabled == false) && (historyMessage == false))
			AddUnseenMessage();
		messageSendersRecruit.Add(sender);
		Role role = CheckChatRole(sender);
		bool isAdminStyle = role != Role.None;

		OnMessageRecruitInternal(
			(sender == GameManager.GetPlayerData().pseudo ? MY_NAME_COLOR : OTHERS_NAME_COLOR) +
			(role == Role.Admin ? sender.Substring(0, sender.Length - 1) : (isAdminStyle ? sender.Substring(1) : sender)) + WHITE + ": " + (isAdminStyle ? ROLE_COLOR[(int)role].ToString() : WHITE.ToString()) + message + (isAdminStyle ? WHITE.ToString() : string.Empty)
			);
	}
	
	/// <summary>
	/// Adds a formatted line to the front of both world buffers. Example: with 50 lines, a new
	/// message raises the count to 51; the trim brings it to 49, and the prepend returns it to 50,
	/// so the cap holds.
	/// </summary>
	public void OnMessageWorldInternal(string message)
	{
		if(++worldLinesCount > maxLinesCount)
		{
			// LastIndexOf finds the break before the oldest line, because newer lines are
			// prepended; the oldest sender sits at index 0.
			int lastBreak = finalTextWorld.LastIndexOf("\n");
			finalTextWorld = finalTextWorld.Remove(lastBreak, finalTextWorld.Length - lastBreak);
			int lastTimeBreak = finalTextWorldTime.LastIndexOf("\n");
			finalTextWorldTime = finalTextWorldTime.Remove(lastTimeBreak, finalTextWorldTime.Length - lastTimeBreak);
			
			worldLinesCount--;
			messageSendersWorld.RemoveAt(0);
		}
		string timeMessage = message;
		// Builds the timed variant from the same line and strips the stamp from the plain one.
		message = SeparateTimeFromMessage (message, out timeMessage);
		finalTextWorld = message + (finalTextWorld.Length != 0 ? "\n" : string.Empty) + finalTextWorld;
		finalTextWorldTime = timeMessage + (finalTextWorldTime.Length != 0 ? "\n" : string.Empty) + finalTextWorldTime;
		
		newMessage = true;
	}
	
	/// <summary>
	/// Same trimming and prepending as the world buffer, applied to the guild buffers.
	/// </summary>
	public void OnMessageGuildInternal(string message)
	{
		if(++guildLinesCount > maxLinesCount)
		{
			int lastBreak = finalTextGuild.LastIndexOf("\n");
			finalTextGuild = finalTextGuild.Remove(lastBreak, finalTextGuild.Length - lastBreak);
			int lastTimeBreak = finalTextGuildTime.LastIndexOf("\n");
			finalTextGuildTime = finalTextGuildTime.Remove(lastTimeBreak, finalTextGuildTime.Length - lastTimeBreak);
			guildLinesCount--;
			messageSendersGuild.RemoveAt(0);
		}
		string timeMessage = message;
		message = SeparateTimeFromMessage (message, out timeMessage);
		finalTextGuild = message + (finalTextGuild.Length != 0 ? "\n" : string.Empty) + finalTextGuild;
		finalTextGuildTime = timeMessage + (finalTextGuildTime.Length != 0 ? "\n" : string.Empty) + finalTextGuildTime;

		
		newMessage = true;
	}
	
	/// <summary>
	/// Same trimming and prepending as the world buffer, applied to the recruit buffers.
	/// </summary>
	public void OnMessageRecruitInternal(string message)
	{
		if(++recruitLinesCount > maxLinesCount)
		{
			int lastBreak = finalTextRecruit.LastIndexOf("\n");
			finalTextRecruit = finalTextRecruit.Remove(lastBreak, finalTextRecruit.Length - lastBreak);
			int lastTimeBreak = finalTextRecruitTime.LastIndexOf("\n");
			finalTextRecruitTime = finalTextRecruitTime.Remove(lastTimeBreak, finalTextRecruitTime.Length - lastTimeBreak);
			recruitLinesCount--;
			messageSendersRecruit.RemoveAt(0);
		}
		string timeMessage = message;
		message = SeparateTimeFromMessage (message, out timeMessage);
		finalTextRecruit = message + (finalTextRecruit.Length != 0 ? "\n" : string.Empty) + finalTextRecruit;
		finalTextRecruitTime = timeMessage + (finalTextRecruitTime.Length != 0 ? "\n" : string.Empty) + finalTextRecruitTime;
		
		newMessage = true;
	}
	
	
	public void AddUnseenMessage()
	{
		messageToRead = true;
	}
	
	/// <summary>
	/// Unread marker: set by AddUnseenMessage, cleared when the panel starts or opens, and polled
	/// by Update to bring in the stamp panel.
	/// </summary>
	bool messageToRead = false;
	// Update is called once per frame
	public void Update()
	{ 
		// The stamp panel and the flood countdown run even while hidden; everything after the
		// early return needs the panel shown and a client present.
		if(StampPanel.gameObject.activeSelf)
		{
			if(!StampPanel.IsTransitioning && messageToRead)
			{
				StampPanel.BringIn();
			}
		}		
		
		// Counts the ban down in frame time; when it reaches zero, a notice is posted to all three
		// buffers.
		if(antiFloodProtectionTimer > 0)
		{
			antiFloodProtectionTimer -= Time.deltaTime;
			
			if(antiFloodProtectionTimer <= 0)
			{
				antiFloodProtectionTimer = 0;
				
				messageSendersGuild.Add(string.Empty);
				OnMessageGuildInternal(Color.green + "{chat_antiflood_off}" + WHITE);
				messageSendersWorld.Add(string.Empty);
				OnMessageWorldInternal(Color.green + "{chat_antiflood_off}" + WHITE);
				messageSendersRecruit.Add(string.Empty);
				OnMessageRecruitInternal(Color.green + "{chat_antiflood_off}" + WHITE);
			}
		}
		
		if(ChatState == 1 || CC == null)
			return;

		if(newMessage)
		{
			// timeInChat picks which buffer set is displayed; StopChat and ChangeShowTimeInChat
			// make the same choice.
			if(GameManager.Instance.PlayerData != null && GameManager.Instance.PlayerData.timeInChat)
			{
				OutputFieldWorld.Text = finalTextWorldTime;
				OutputFieldGuild.Text = finalTextGuildTime;
				OutputFieldRecruit.Text = finalTextRecruitTime;
			}
			else
			{
				OutputFieldWorld.Text = finalTextWorld;
				OutputFieldGuild.Text = finalTextGuild;
				OutputFieldRecruit.Text = finalTextRecruit;
			}

			OutputContainer.GetScrollList().RepositionItems();

			newMessage = false;
		}
		
		if(CreateNicknamePopupBehaviour.pseudoPopupDisplayed == false)
		{
			// Any key press with nothing focused focuses the input field; releasing Return while
			// it is focused sends the text and clears focus. This is skipped while the nickname
			// popup is up.
			if(Input.anyKeyDown && (UIManager.instance.FocusObject == null))
			{
				UIManager.instance.FocusObject = InputField;
			}
			
			if(Input.GetKeyUp(KeyCode.Return) && (UITextField)UIManager.instance.FocusObject == InputField)
			{
				SendMessageToCorrectChannel();
				UIManager.instance.FocusObject = null;
			}
		}
		
		// Asks the client for user counts on every frame the panel is shown.
		CC.RequestNumberOfUsers();

		if((keepAliveTimer += Time.deltaTime) > KEEP_ALIVE_INTERVAL)
		{
			keepAliveTimer = 0.0f;
			
			// Send keep-alive.  Don't really need to, but the timeout may be causing those random disconnects.
			CC.SendKeepAlive();
		}
		
		// Applies the guild count stored by SetGuildUsersInternal, so the label changes only while
		// the panel is shown and a client exists.
		if(threadSetGuildChatButton)
		{
			GuildChatButtonLabel.Text = "{guild} (" + threadUsers + ")";
			threadSetGuildChatButton = false;
		}
	}

	/// <summary>
	/// Returns true when this send must be blocked. During a ban, each attempt lengthens it by one
	/// second. Otherwise the send time enters a window of three, and if the newest is within 4
	/// seconds of the oldest, a 60-second ban starts and the window empties. Example: sends at
	/// 10.0, 11.5 and 13.0 give 3.0 &lt; 4, so the third is blocked.
	/// </summary>
	private bool CheckAntiFlood()
	{
		if(antiFloodProtectionTimer > 0)
		{
			antiFloodProtectionTimer++;
			return true;
		}

		if(lastMessagesTimestamps.Count == banForFloodAt)
		{
			lastMessagesTimestamps.RemoveAt(0);
			lastMessagesTimestamps.Add(Time.timeSinceLevelLoad);
		}
		else
		{
			lastMessagesTimestamps.Add(Time.timeSinceLevelLoad);
		}
		
		// Index 2 is the newest entry and index 0 the oldest, because the window holds three.
		if(lastMessagesTimestamps.Count == banForFloodAt && (lastMessagesTimestamps[2] - lastMessagesTimestamps[0]) < banForFloodIn)
		{
			lastMessagesTimestamps.Clear();
			antiFloodProtectionTimer = banTime;
			return true;
		}
		
		return false;
	}
	
	[NotRenamed]
	public static void SetGlobalUsers(string message)
	{
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.SetGlobalUsersInternal(message);
	}
	
	[NotRenamed]
	public static void SetGuildUsers(string message)
	{
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.SetGuildUsersInternal(message);
	}
	
	/// <summary>
	/// Replaces the whole world tab label with the localized title and the count.
	/// </summary>
	public void SetGlobalUsersInternal(string users)
	{
		WorldChatButtonLabel.Text = "{chat_world} (" + users + ")";
	}
	
	[NotRenamed]
	public static void SetRecruitUsers(string message)
	{
		ChatPanel chatPanelIstance = FindChatPanel();
		if(chatPanelIstance != null)
			chatPanelIstance.SetRecruitUsersInternal(message);
	}
	
	/// <summary>
	/// Keeps whatever precedes the last ' (' and replaces the count after it. Example: 'Recruit
	/// (4)' with '7' becomes 'Recruit (7)'; a label without ' (' just gets ' (7)' appended.
	/// </summary>
	private void SetRecruitUsersInternal(string users)
	{
		string label = RecruitChatButtonLabel.Text;
		int paren = label.LastIndexOf(" (");
		RecruitChatButtonLabel.Text = (paren >= 0 ? label.Substring(0, paren) : label) + " (" + users + ")";
	}
	private bool threadSetGuildChatButton;
	private string threadUsers = string.Empty;
	
	/// <summary>
	/// Stores the count for Update to show. The first time a nonzero count arrives while the guild
	/// room is joined, it announces presence with the presence tag, once per session.
	/// </summary>
	public void SetGuildUsersInternal(string users)
	{
		
		threadSetGuildChatButton = true;
		threadUsers = users;
		
		if(users != "0" && GameManager.Instance != null && !GameManager.Instance.guildChatPresenceSentInThisSession && guildChatConnected)
		{
			if(CC != null)
				CC.SendMessageGuild(PrepareMessage(PRESENCETAG));
			GameManager.Instance.guildChatPresenceSentInThisSession = true;
		}
	}

	/// <summary>
	/// Closes an open chat, then moves the arrow button holder to y -67 outside architect mode or y
	/// 245 inside it.
	/// </summary>
	public void AdjustToArchitectMode(bool isArchitectMode) {
		if (IsChatVisible()) Hide ();
		if (!isArchitectMode) ArrowButtonHolder.transform.localPosition = new Vector3(ArrowButtonHolder.transform.localPosition.x, -67, ArrowButtonHolder.transform.localPosition.z);
		else ArrowButtonHolder.transform.localPosition = new Vector3(ArrowButtonHolder.transform.localPosition.x, 245, ArrowButtonHolder.transform.localPosition.z);
	}

	/// <summary>
	/// Passing true hides the arrow button, and false shows it.
	/// </summary>
	public void HideChatButton(bool tf)
	{
		ArrowButton.gameObject.SetActive(tf==false);
	}
	
	/// <summary>
	/// An already-muted name just gets a notice. Any other name is held in playerToMute, and a
	/// yes/no confirmation calls OnMute. The menu is dismissed either way.
	/// </summary>
	public void OnMuteButton(IUIObject obj)
	{
		if(GameManager.GetPlayerData().ignoredOnChat.Contains(contextMenuName.Text))
		{
			ImportantGameObjectHolder.notificationPanel.AddText(contextMenuName.Text + " {notification_alreadymuted}");
		}
		else
		{
			playerToMute = contextMenuName.Text;
			ConfirmationPopupBehaviour.DisplayWindow("{chat_player_mute}", "{chat_player_mute_confirmation}", "{Yes}", "{No}", OnMute, null, new Dictionary<string, string>{{"$name", contextMenuName.Text}});
			
			Hide();
		}
		
		contextMenu.Dismiss();
	}
	
	string playerToMute = string.Empty;
	
	/// <summary>
	/// Keeps at most 30 muted names by dropping the oldest first; with 30 muted, the first is
	/// removed before the new name is added. The OnMessage* handlers then drop this name's lines
	/// before storing them.
	/// </summary>
	public void OnMute(IUIObject obj)
	{
		while(GameManager.GetPlayerData().ignoredOnChat.Count >= 30)
		{
			GameManager.GetPlayerData().ignoredOnChat.RemoveAt(0);
		}
		GameManager.GetPlayerData().ignoredOnChat.Add(playerToMute);
		
		ImportantGameObjectHolder.notificationPanel.AddText(playerToMute + " {notification_muted}");
	}
	
	/// <summary>
	/// Closes the menu and the chat before opening the details popup for the tapped name.
	/// </summary>
	public void OnDetailsButton(IUIObject obj)
	{
		contextMenu.Dismiss();
		Hide();
		
		GenericPopupBehaviour.GetPopupWithoutActivation("Player Details Panel").GetComponent<PlayerDetailsPopupBehaviour>().Display(contextMenuName.Text, null);
	}
	
	public void OnCloseButton(IUIObject obj)
	{
		contextMenu.Dismiss();
	}
	
	// Mute
	private void OutputContainerInputDelegate (ref POINTER_INFO pointer)
	{
		// Ignores input and hides the selector while another notification panel owns the screen or
		// the pointer is dragging.
		if(GameManager.Instance.notificationManager.IsScreenEmpty() == false && GameManager.Instance.notificationManager.panelOnScreen != gameObject ||
		pointer.evt == POINTER_INFO.INPUT_EVENT.DRAG)
		{
			Selector.Hide(true);
			return;
		}
		if(pointer.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			// Hovering moves the selector to the line under the pointer in the visible field.
			SpriteText toUse = GetOutputSpriteText();
			
			Vector3 positionFinger = Device.GetCamera(Device.Cameras.ChatOutput).ScreenToWorldPoint(pointer.devicePos);
			
			int insertionPoint = toUse.GetNearestInsertionPoint(positionFinger);
			
			if(insertionPoint == -1)
			{
				Selector.Hide(true);
				return;
			}
			
			int plainsCount = toUse.DisplayIndexToPlainIndex(insertionPoint);
			
			if(plainsCount < toUse.PlainText.Length && plainsCount >= 0)
			{
				int start = plainsCount;
			
				// Walks back to the previous newline and steps past it; only the y of that
				// position is used, so any point on the same line serves.
				for(; start > 0 &&  toUse.PlainText[start] != '\n'; start--) ;
				
				if(start != plainsCount) start++;
				
				Vector3 positionActual = Selector.transform.position;
				
				Vector3 SelectorPos = new Vector3(positionActual.x, toUse.GetInsertionPointPos(start).y + 5, Selector.transform.position.z);
				Selector.transform.position = SelectorPos;
				
				Selector.Hide(false);
			}
		}
		else if(pointer.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF || pointer.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
		{
			Selector.Hide(true);
		}
		else if(pointer.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			// Picks the sender list of the selected tab using the same tests as
			// GetOutputSpriteText.
			List<string> senders = null;
			
			if(GuildChatButton.controlIsEnabled == false && isGuildChatDisabled == false)
				senders = messageSendersGuild;
			else if(RecruitChatButton.controlIsEnabled)
				senders = messageSendersWorld;
			else
				senders = messageSendersRecruit;
			
			SpriteText toUse = GetOutputSpriteText();
			
			Vector3 positionFinger = Device.GetCamera(Device.Cameras.ChatOutput).ScreenToWorldPoint(pointer.devicePos);
			
			int insertionPoint = toUse.GetNearestInsertionPoint(positionFinger);
			int NameIndexRes = toUse.DisplayIndexToPlainIndex(insertionPoint);
			int messageIndex = 0;
			
			//Get the line index
			for(int i = 0; i < toUse.PlainText.Length && i < NameIndexRes; ++i)
			{
				// Counts the newlines before the tapped character, giving the line number counted
				// from the top.
				if(toUse.PlainText[i] == '\n') ++messageIndex;
			}
			
			// an exception may occur if the user taps a chat message as the total number of messages changes.
			// we can't lock the messages, but we can at least try to continue with updated index values and hope for the best.
			if(messageIndex != -1 && senders.Count > messageIndex)
			{
				// Lines run newest first but senders run oldest first, so the number is mirrored.
				// Example: with 5 senders, tapping the top line (0) gives index 4, the newest
				// sender.
				messageIndex = senders.Count - messageIndex - 1;
				
				// The menu opens only for a real sender who is not the local player and has no
				// role mark.
				if(senders[messageIndex].Length > 0 && senders[messageIndex] != GameManager.GetPlayerData().pseudo && CheckChatRole(senders[messageIndex]) == Role.None)
				{
					// A zero x scale is taken to mean the menu is not showing, so it is brought
					// in; otherwise the bring-in transition is replayed.
					if(contextMenu.transform.localScale.x == 0.0f)
						contextMenu.BringIn();
					else
						contextMenu.StartTransition(UIPanelManager.SHOW_MODE.BringInBack);
					
					contextMenuName.Text = senders[messageIndex];
				}
			}
		}
	}
	
	//Utils
	SpriteText GetOutputSpriteText()
	{
		if(GuildChatButton.controlIsEnabled == false && isGuildChatDisabled == false)
			return OutputFieldGuild;
		return RecruitChatButton.controlIsEnabled ? OutputFieldWorld : OutputFieldRecruit;
	}

	

	/// <summary>
	/// Undoes each subscription made in Start and StartChat, stops coroutines, logs out and nulls
	/// the output fields.
	/// </summary>
	public void OnDestroy()
	{
        InternetConnectionMonitor.AvailabilityChangedEvent -= InternetAvailabilityChanged;
		
		StopAllCoroutines();
		
		if (CC != null)
		{
			CC.Logout();
		
			CC = null;
		}
		
		OutputFieldGuild = null;
		OutputFieldWorld = null;
		OutputFieldRecruit = null;
		OutputContainer = null;

		LoadingPanel.OnLoadingPanelEvent -= OnLoadingPanel;
		
		if(ImportantGameObjectHolder.editUIManager)
			ImportantGameObjectHolder.editUIManager.GetComponent<ResizeGuard>().OnResize -= UpdateCameras;
		
		if(GameManager.GetPlayerData() != null)
			GameManager.GetPlayerData().GuildStatusChangedEvent -= CheckGuildStatus;
		
		LanguageHelper.Instance.RemoveChatLanguageChangeCallback(OnChatLanguageChanged);
	}
	
	/// <summary>
	/// Prefix signs are checked before the trailing dot, so '.Bob.' is a Moderator, not an Admin.
	/// Null or empty names are None.
	/// </summary>
	public static Role CheckChatRole(string name)
	{
		if(name != null && name.Length > 0)
		{
			char prefix = name[0];
			for(int i = 0; i < ROLE_SIGN.Length; ++i)
			{
				if(prefix == ROLE_SIGN[i])
					return (Role)i;
			}
			
			if(name.EndsWith(".")) return Role.Admin;
		}
		
		return Role.None;
	}
	
	/// <summary>
	/// Returns the line without its '#stamp#' and outputs a grey clock-time variant; a line with no
	/// '#' comes back unchanged in both. Any fraction after '.' or ',' is dropped before parsing,
	/// and a failed parse leaves 0.
	/// </summary>
	string SeparateTimeFromMessage(string message, out string timeMessage)
	{
		timeMessage = message;
		string[] data = message.Split('#');
		long messageTimeStamp = 0;

		if(data.Length >= 2)
		{
			string dataString = data[1];
			string[] dataTest = data[1].Split ('.', ',');
			if(dataTest.Length > 1)
				dataString = dataTest[0];
			long.TryParse(dataString, out messageTimeStamp);
			
			message = message.Replace("#" + data[1]  + "#", string.Empty);
			
			// Multiplies the millisecond value by 10,000 to get DateTime ticks; for example, 1,000
			// ms becomes 10,000,000 ticks, one second.
			DateTime messageTime = new DateTime (messageTimeStamp * 10000);
			Color timeColor = new Color(176f/255f, 176f/255f, 176f/255f, 255f/255f);
			timeMessage = timeColor.ToString() + WorldStats.GetTimeStringShort (messageTime)+ " " + message;
		}
		
		return message;
	}

	/// <summary>
	/// Switches the displayed buffers as soon as the time option changes, without waiting for a new
	/// line.
	/// </summary>
	public void ChangeShowTimeInChat()
	{
		if(GameManager.Instance.PlayerData != null && GameManager.Instance.PlayerData.timeInChat)
		{
			OutputFieldWorld.Text = finalTextWorldTime;
			OutputFieldGuild.Text = finalTextGuildTime;
			OutputFieldRecruit.Text = finalTextRecruitTime;
		}
		else
		{
			OutputFieldWorld.Text = finalTextWorld;
			OutputFieldGuild.Text = finalTextGuild;
			OutputFieldRecruit.Text = finalTextRecruit;
		}
	}
	
	/// <summary>
	/// Prefixes '#&lt;milliseconds&gt;#' so receivers can split the stamp off with Split('#'); for
	/// example, 'hi' at 5000 ms becomes '#5000#hi'.
	/// </summary>
	string PrepareMessage(string message)
	{
		return "#" + GameManager.GetTimeNowInMiliseconds() + "#" + message;
	
	}
}
