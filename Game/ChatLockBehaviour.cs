/*
 * Popup that counts down the chat lock time held in the static m_chatLockLeftInMillis and
 * refreshes its text while visible. RegisterDisplay queues it with the notification manager, which
 * shows it through OnScreenIsEmpty; once the time runs out, the full chat panel is shown and the
 * popup closes.
 */
using SOLNOZO.Model;
using Hashtable = System.Collections.Hashtable;
using UnityEngine;

public class ChatLockBehaviour : GenericPopupBehaviour
{

    public SpriteText bodyText;
    public UIButton ForumButton;

    public static long m_chatLockLeftInMillis;

    private int m_LastTime;

    private void Start()
    {
        desactivateOnClose = false;
        base.Start();
        ForumButton.scriptWithMethodToInvoke = this;
        CloseButton.GetComponent<UIButton>().scriptWithMethodToInvoke = this;
    }

    public void Update()
    {
        if (isVisible)
        {
            UpdateText();
        }

        base.Update();
    }

    private void UpdateText()
    {
        // Gives whole seconds left. Integer division truncates toward zero, so 999 ms left gives
        // 0, and the value first becomes -1 once the lock has been over for at least a second.
        int message = (int)((m_chatLockLeftInMillis - GameManager.GetTimeNowInMiliseconds()) / 1000);
        if ((m_LastTime != message) && (m_LastTime >= 0))
        {
            m_LastTime = message;
            this.bodyText.Text = "You need to wait\n" + WorldStats.ConvertSecondsToStringDHM(m_LastTime) + "\nto be able to write in the Chat.\nIf you need help, please visit the forum";
        }
        if (m_LastTime <= -1)
        {
            ChatPanel chat = ChatPanel.FindChatPanel();
            chat.ShowFull();

            this.Close();
        }
    }

    public static void RegisterDisplay()
    {
        ChatLockBehaviour chatBehaviour = GenericPopupBehaviour.GetPopup("Chat Lock Info Panel").GetComponent<ChatLockBehaviour>();
        GameManager.Instance.notificationManager.RegisterInQueue(chatBehaviour.OnScreenIsEmpty);
    }

    public void Forum()
    {
        Application.OpenURL("https://community.example/forum/index.php");
    }

    public void OnScreenIsEmpty()
    {
        // Resetting to 0 lets the refresh check in UpdateText pass on the next Update.
        m_LastTime = 0;
        Display();
        SoundManager.Instance.PlaySound(104);
    }
}
