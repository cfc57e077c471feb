/*
 * Holds inspector-set references to the chat screen's widgets (context menu, message input and
 * list, send, language and channel buttons, selector and frames) for other code to use; it has no
 * behavior of its own.
 */
using UnityEngine;
using SOLNOZO.Model;
using SOLNOZO.Network;
using Object = UnityEngine.Object;

public class AndroidChatScriptHolder : MonoBehaviour
{	
	public UIPanel contextMenu;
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
	public PackedSprite Selector;

	public UIButton GuildChatButton;
	public UIButton WorldChatButton;
	public SpriteText GuildChatButtonLabel;
	public SpriteText WorldChatButtonLabel;
	public PackedSprite Arrow;

	public GameObject ChatFrame;
	
	public PackedSprite TextFrame;
}
