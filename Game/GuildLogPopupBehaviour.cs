/*
 * Popup that shows a guild's log text in a scroll list, filtered by three toggle buttons. Display
 * stores the log, builds the output item once, writes the filtered text, then brings the panel in
 * with the list hidden. A coroutine shows the list two frames later, and Update keeps fitting the
 * list camera until the panel transition ends. Each toggle flips its flag and re-renders the text.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildLogPopupBehaviour : MonoBehaviour
{
    private GuildLog m_guildLog;

    [SerializeField]
    private UIButton[] m_settingsButtons;

    /// <summary>
    /// Each row is one toggle's set of ten log categories; the rows are combined so that a category
    /// shows when any enabled toggle includes it.
    /// </summary>
    private bool[][] m_settingsPresets = new bool[][] {
        new bool[]{true, true, true, true, true, false, false, false, false, false},
        new bool[]{false, false, false, false, false, true, true, false, false, true},
        new bool[]{false, false, false, false, false, false, false, true, true, false}
        };

    private bool[] m_settingsParams = new bool[] { true, true, true };

    private bool m_init = false;
    private bool m_adaptCameras = false;

    [SerializeField]
    private GameObject OutputPrefab;

    [SerializeField]
    private UIScrollList m_scrollList;

    [SerializeField]
    private GuildPanelPopupBehaviour m_parent;

    [SerializeField]
    private GameObject m_noLogsInfo;

    [SerializeField]
    private UIPanel m_panel;

    private SpriteText m_outputField;
    private UIListItemContainer m_outputContainer;

    public void Display(GuildLog log)
    {
        m_guildLog = log;

        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_scrollList);
        m_scrollList.gameObject.SetActive(true);

        int animationDelay = (int)LanguageHelper.Instance.CurrentLanguage;

        m_panel.AddTempTransitionDelegate(PanelTransitionEnd);

        if (!m_init)
        {
            Init();
        }
        // The text is written while the list is active, and the list is hidden again before the
        // panel comes in.
        UpdateLog();
        m_scrollList.gameObject.SetActive(false);

        m_panel.BringIn();
        
        this.StartSecureCoroutine(ShowListAfterADelay());
    }

    private void Init()
    {
        GameObject obj = GameObject.Instantiate(OutputPrefab) as GameObject;

        m_scrollList.AddItem(obj);
        m_outputContainer = obj.GetComponent<UIListItemContainer>();
        m_outputField = obj.transform.GetChild(0).GetComponent<SpriteText>();

        for (int i = 0; i < m_settingsButtons.Length; i++)
        {
            m_settingsButtons[i].AddValueChangedDelegate(OnSettingButton);
            // The button index is stored as Data so OnSettingButton can find its flag.
            m_settingsButtons[i].Data = i;
        }

        m_init = true;
    }

    public void Update()
    {
        if(m_adaptCameras)
        {
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_scrollList);
        }
    }

    private IEnumerator ShowListAfterADelay()
    {
        yield return null;
        yield return null;
        m_adaptCameras = true;
        m_scrollList.gameObject.SetActive(true);
    }

    private void UpdateLog()
    {
        bool logsExist = false;

        if (m_guildLog != null)
        {
            string text = m_guildLog.GetText(XorTables());
            m_outputField.Text = text;
            if (!string.IsNullOrEmpty(text))
            {
                logsExist = true;
            }
        }
        m_noLogsInfo.SetActive(!logsExist);
    }

    private bool[] XorTables()
    {
        // With only the third toggle on, only entries 7 and 8 come back true. The loop runs over
        // the buttons, so there must not be more buttons than preset rows and flags.
        bool[] res = new bool[m_settingsPresets[0].Length];

        for (int i = 0; i < m_settingsButtons.Length; i++)
        {
            if (m_settingsParams[i])
            {
                for (int j = 0; j < m_settingsPresets[i].Length; j++)
                {
                    res[j] |= m_settingsPresets[i][j];
                }
            }
        }
        return res;
    }

    public void OnSettingButton(IUIObject obj)
    {
        // Data is read through IEZDragDrop; the toggle's first child acts as its on/off indicator.
        bool nextState= !m_settingsParams[(int)((IEZDragDrop)obj).Data];
        m_settingsParams[(int)((IEZDragDrop)obj).Data] = nextState;
        obj.transform.GetChild(0).gameObject.SetActive(nextState);

        UpdateLog();
    }

    public void Close()
    {
        m_scrollList.gameObject.SetActive(false);
        // The close delegate refocuses the parent panel after the dismiss transition finishes.
        m_panel.AddTempTransitionDelegate(CloseTransitionEnd);
        m_panel.Dismiss();
    }

    public void CloseTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1.7f, -1f, 1, true, string.Empty);
        m_parent.Focus();
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        // Per-frame camera fitting stops once the panel has arrived, followed by one final fit.
        m_adaptCameras = false;
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_scrollList);
    }
}
