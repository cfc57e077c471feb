/*
 * Country picker shown from the guild creation panel. Display reads the currently chosen country
 * position, aligns the list camera and marks the chosen entry if the list exists. The list itself
 * is built only after the first opening transition ends, a few entries per frame. Buttons carry
 * their list position in Data, OnLanguageButton moves the chosen mark, and OK turns the position
 * into a country id for the creation panel. Closing always reopens the creation panel.
 */
using System.Collections;
using System.Collections.Generic;
using SOLNOZO.Model;
using UnityEngine;

public class GuildCountryPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField]
    private UIButton m_okButton;

    private CreateGuildPanelPopupBehaviour m_createGuildPanel;

    [SerializeField]
    private GameObject m_listPrefab;
    [SerializeField]
    private UIScrollList m_countryItemsList;
    [SerializeField]
    private GameObject m_loadingLabel;

    private List<CountryListEntityBehaviour> m_countryListEntities;
    /// <summary>
    /// A position in the WorldStats country list, not a country id.
    /// </summary>
    private int m_activeCountryIndex;
    /// <summary>
    /// Set once the whole list is built; until then the loading label stays visible.
    /// </summary>
    private bool m_init;
    private bool m_adaptCameras;

    public void Start()
    {
        m_okButton.scriptWithMethodToInvoke = this;

        base.Start();

    }


    public void Display(CreateGuildPanelPopupBehaviour createGuildPanel)
    {
        m_createGuildPanel = createGuildPanel;
        m_activeCountryIndex = m_createGuildPanel.GetCountryOrderIndex();

        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_countryItemsList);
        m_adaptCameras = true;

        // On the first opening the list does not exist yet; entries built later mark themselves
        // chosen from m_activeCountryIndex.
        if (m_init && m_countryListEntities.Count > m_createGuildPanel.GetCountryOrderIndex())
            m_countryListEntities[m_createGuildPanel.GetCountryOrderIndex()].SetChosen(true);

        gameObject.GetComponent<UIPanel>().AddTempTransitionDelegate(PanelTransitionEnd);

        Display();
    }

    /// <summary>
    /// Waits until the panel is active, then continues from the number of entries already built, so
    /// an interrupted build resumes instead of duplicating items. It yields a frame after positions
    /// 0, 5, 10 and so on.
    /// </summary>
    private IEnumerator GenerateLanguageLists()
    {
        while (!gameObject.activeSelf)
        {
            yield return new WaitForSeconds(0.1f);
        }

        if (m_countryListEntities == null)
            m_countryListEntities = new List<CountryListEntityBehaviour>();

        List<CountriesStats> countriesStats = WorldStats.GetInstance().GetCountriesStats();

        for (int i = m_countryListEntities.Count; i < countriesStats.Count; ++i)
        {
            GameObject entity = Instantiate(m_listPrefab) as GameObject;

            CountryListEntityBehaviour behaviour = entity.GetComponent<CountryListEntityBehaviour>();
            behaviour.Button.Data = i;
            behaviour.Button.SetValueChangedDelegate(OnLanguageButton);
            behaviour.Init(countriesStats[i].GetNameShort() + " (" + countriesStats[i].GetName() + ")", i);
            behaviour.SetChosen(m_activeCountryIndex == i);

            m_countryListEntities.Add(behaviour);
            m_countryItemsList.AddItem(entity);
            if (i % 5 == 0)
                yield return null;
        }

        m_init = true;
        m_loadingLabel.SetActive(false);
        yield return null;
    }

    public void Update()
    {
        if (m_adaptCameras)
            Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List), m_countryItemsList);
    }

    /// <summary>
    /// Clears the previous mark when that entry exists, then marks the entry whose position is in
    /// the button's Data.
    /// </summary>
    public void OnLanguageButton(IUIObject obj)
    {

        if (m_countryListEntities.Count > m_activeCountryIndex)
            m_countryListEntities[m_activeCountryIndex].SetChosen(false);
        m_activeCountryIndex = (int)(obj as IEZDragDrop).Data;
        m_countryListEntities[m_activeCountryIndex].SetChosen(true);
    }


    /// <summary>
    /// Clears the chosen mark so a later Display starts clean, then reopens the creation panel.
    /// </summary>
    public override void Close()
    {
        if (m_countryListEntities != null && m_countryListEntities.Count > m_activeCountryIndex)
            m_countryListEntities[m_activeCountryIndex].SetChosen(false);
        base.Close();
        m_createGuildPanel.Display(false);
    }

    public void PanelTransitionEnd(UIPanelBase panel, EZTransition transition)
    {
        var listCamera = Device.GetCamera(Device.Cameras.List);


        m_adaptCameras = false;
        Device.AdjustListCameraToDestination(listCamera, m_countryItemsList);
        // The list is generated only after the first transition; later openings reuse it.
        if (!m_init)
            this.StartSecureCoroutine(GenerateLanguageLists());
    }

    #region Panel events


    private void OnOkButton()
    {
        // Turns the chosen list position into the country id the creation panel stores.
        m_createGuildPanel.SetCountryIndex(WorldStats.GetInstance().GetCountryId(m_activeCountryIndex));
        Close();
    }

    private void OnCancelButton()
    {
        Close();
    }

    #endregion
}
