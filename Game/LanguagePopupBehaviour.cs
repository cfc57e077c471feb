/*
 * Lets the player pick the game language or the chat language from a scrolling list, then returns
 * to the settings panel. Display sets the state and texts, builds both lists on first use and
 * shows only the list for that state. While the panel's transition runs, Update keeps the list
 * camera fitted to the active list; PanelTransitionEnd stops that and fits it once more. Choosing
 * an entry updates LanguageHelper, moves the chosen mark and closes, and Close calls back into the
 * settings panel remembered by Display.
 */
using UnityEngine;
using System.Collections.Generic;
using SOLNOZO.Model;

public class LanguagePopupBehaviour : GenericPopupBehaviour
{
    private State m_state;

    [SerializeField]
    private UIButton[] m_languageButtons;
    /// <summary>
    /// Parallel to m_languageButtons: entry i holds the language id whose button color
    /// GetLanguageColor returns.
    /// </summary>
    [SerializeField]
    private int[] m_languageId;

    [SerializeField]
    public SpriteText m_titleText;
    [SerializeField]
    public SpriteText m_descriptionText;

    private SettingsPanel m_settingsPanel;
    
    [SerializeField] private GameObject m_listPrefab;
    [SerializeField] private UIScrollList m_gameList;
    [SerializeField] private UIScrollList m_chatList;

    private List<LanguageListEntityBehaviour> m_gameEntities;
    private List<LanguageListEntityBehaviour> m_chatEntities;
    /// <summary>
    /// Index of the entry marked as chosen in each list. It stays 0 when no entry matched the
    /// current language while the lists were built.
    /// </summary>
    private int m_gameActive;
    private int m_chatActive;

    private bool m_init = false;
    private readonly Color CHAT_BACKGROUND = new Color(0.35f, 0.08f, 0.08f);
    private readonly Color GAME_BACKGROUND = new Color(0.0f, 0.16f, 0.21f);
    private bool m_adaptCameras = false;

    public enum State
    {
        GameLanguage,
        ChatLanguage
    }

    private UIScrollList ActiveList
    {
        get { return m_state == State.GameLanguage ? m_gameList : m_chatList; }
    }

    public void Start()
    {

    }

    public void Display(SettingsPanel settings, State state)
    {
        if (state == State.ChatLanguage)
        {
            m_titleText.Text = "{chat_language}";
            m_descriptionText.Text = "{choose_chat_language}";
        }
        else
        {
            m_titleText.Text = "{game_language}";
            m_descriptionText.Text = "{choose_game_language}";
        }
        m_state = state;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), ActiveList);
        m_settingsPanel = settings;
        m_adaptCameras = true;
        panel.AddTempTransitionDelegate(PanelTransitionEnd);

        // The lists are built once and reused on later Display calls.
        if (!m_init)
            GenerateLanguageLists();

        m_gameList.gameObject.SetActive(state == State.GameLanguage);
        m_chatList.gameObject.SetActive(state == State.ChatLanguage);
        Display();
    }

    private void GenerateLanguageLists()
    {
        m_chatEntities = new List<LanguageListEntityBehaviour>();

        for(int i = 0; i < ChatPanel.LANG_SUPPORTED.Count; i++)
        {
            var go = Instantiate(m_listPrefab) as GameObject;
            var behaviour = go.GetComponent<LanguageListEntityBehaviour>();
            // Each entry's button carries its index i as data, which OnLanguageButton reads back
            // as the chat language index.
            behaviour.Button.Data = i;
            behaviour.Button.SetValueChangedDelegate(OnLanguageButton);
            behaviour.Init(ChatPanel.LANG_SUPPORTED[i].ToUpper() + " (" + ChatPanel.LANG_SUPPORTED_NAMES[i] + ")", i, this);
            behaviour.SetChosen(LanguageHelper.Instance.CurrentChatLanguage == i);
            m_chatEntities.Add(behaviour);
            m_chatList.AddItem(go);
            if (LanguageHelper.Instance.CurrentChatLanguage == i)
                m_chatActive = i;
        }

        m_gameEntities = new List<LanguageListEntityBehaviour>();

        for (int i = 0; i < System.Enum.GetNames(typeof(Language)).Length; i++)
        {
            var go = Instantiate(m_listPrefab) as GameObject;
            var behaviour = go.GetComponent<LanguageListEntityBehaviour>();
            // Game entries come from the Language enum by position through (Language)i, and the
            // same i is stored as button data and read back as the Language value.
            var lang = (Language)i;
            behaviour.Button.Data = i;
            behaviour.Button.SetValueChangedDelegate(OnLanguageButton);
            behaviour.Init(LanguageHelper.GetShortFromLanguage(lang) + " (" + LanguageHelper.GetNameFromLanguage(lang) + ")", i, this);
            behaviour.SetChosen(LanguageHelper.Instance.CurrentLanguage == lang);
            m_gameEntities.Add(behaviour);
            m_gameList.AddItem(go);
            if (LanguageHelper.Instance.CurrentLanguage == lang)
                m_gameActive = i;
        }
        m_init = true;
    }

    public void Update()
    {
        if(m_adaptCameras)
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), ActiveList);
    }

    public Color GetLanguageColor(Language language)
    {
        // Walks m_languageId until it finds the language, then returns the button color at the
        // same index; the language must be present in the array.
        int i = 0;

        while (m_languageId[i] != (int)language)
        {
            ++i;
        }
        return m_languageButtons[i].Color;
    }

    public void OnLanguageButton(IUIObject obj)
    {
        if (m_state == State.GameLanguage)
        {
            // Data holds a boxed int, which the cast through object unboxes.
            LanguageHelper.Instance.CurrentLanguage = (Language)(int)(object)obj.Data;
            m_gameEntities[m_gameActive].SetChosen(false);
            m_gameActive = (int)(object)obj.Data;
            m_gameEntities[m_gameActive].SetChosen(true);
        }
        else
        {
            LanguageHelper.Instance.CurrentChatLanguage = (int)(object)obj.Data;
            m_chatEntities[m_chatActive].SetChosen(false);
            m_chatActive = (int)(object)obj.Data;
            m_chatEntities[m_chatActive].SetChosen(true);
        }
        Close();
    }

    public override void Close()
    {
        base.Close();
        // Every close path reopens settings through the stored panel, so Display must have run
        // first.
        m_settingsPanel.OnSettingsButton(null);
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        m_adaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), ActiveList);
    }
}
