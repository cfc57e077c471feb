/*
 * Announces a league promotion or relegation. FixedUpdate polls the player data for a new league
 * type, acknowledges it and calls Display. Display prepares the logo, name, shine and buttons and
 * queues the popup with the notification manager. The popup appears only in OnScreenIsEmpty, which
 * also wires whichever OK button is visible and plays a sound; OK closes it and opens the leagues
 * popup.
 */
using UnityEngine;
using SOLNOZO.Model;

public class LeagueChangePopupBehaviour : GenericPopupBehaviour
{
	public UIButton relegationOkButton;
	public UIButton promotionOkButton;
	
	public GameObject[] promotionObjects;
	public GameObject[] relegationObjects;

	public PackedSprite logoSprite;
	public PackedSprite logoShine;

	public SpriteText leagueName;

	private void Awake()
	{
		// Set before base.Awake runs, so the base setup sees the value. FixedUpdate runs only
		// while this GameObject is active.
		desactivateOnClose = false;
		
		base.Awake();
	}

	public void Display (int league, bool promotion)
	{
		if(league < 1)
		{
			return;
		}

		GameManager.Instance.notificationManager.RegisterInQueue(new OnSceenIsEmpty(OnScreenIsEmpty));

		relegationOkButton.gameObject.SetActive(!promotion);
		promotionOkButton.gameObject.SetActive(promotion);

		// Logo frames run in reverse: league 1 uses frame 5, and league 5 uses frame 1.
		logoSprite.SetFrame(0, 6 - league);

		// League stats are indexed from 0, so league 1 reads entry 0.
		leagueName.Text = "{League_" + SOLNOZO.Model.WorldStats.GetInstance().GetLeagueStats()[league-1].GetLeagueType() + "}";

		
		foreach (GameObject go in promotionObjects) {
						go.SetActive (promotion);
				}
		
		foreach (GameObject go in relegationObjects) {
						go.SetActive (!promotion);
				}

		if(promotion)
		{
			logoShine.SetColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
			logoShine.GetComponent<FadingSprite>().enabled = true;
		}
		else
		{
			logoShine.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.4f));
			logoShine.GetComponent<FadingSprite>().enabled = false;
		}

		PackedSprite ps = GetComponent<PackedSprite>();

		if(promotion)
		{
			ps.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.5f));
		}
		else
		{
			ps.SetColor(new Color(1.0f, 1.0f, 1.0f, 0.2f));
		}
	}

	public void OnScreenIsEmpty()
	{
		Display();
		if (relegationOkButton.gameObject.activeSelf) {
				relegationOkButton.SetValueChangedDelegate (OnButtonOk);
		}
		if (promotionOkButton.gameObject.activeSelf) {
				promotionOkButton.SetValueChangedDelegate (OnButtonOk);
		
		}
        SoundManager.Instance.PlaySound(SoundList.SFX_Hero_LeagueUp);
	}

    public void FixedUpdate()
    {
        if (GameManager.GetPlayerData() != null && GameManager.GetPlayerData().HasNewLeagueType() && !GameManager.Instance.isPlayedInAdminTool)
        {
            // It is a relegation only when the previous client league lies between 1 and the new
            // server league. Client 2 to server 3 is a relegation, while client 3 to server 2, or
            // client 0 to any league, is a promotion.
            bool promotion = !(GameManager.GetPlayerData().clientLeagueType > 0 &&
                               GameManager.GetPlayerData().clientLeagueType <= GameManager.GetPlayerData().serverLeagueType);

            GameManager.GetPlayerData().AcknowledgeNewLeagueType();
            Display(GameManager.GetPlayerData().serverLeagueType, promotion);
        }
    }

    public void OnButtonOk(IUIObject button)
    {
        Close();
        ImportantGameObjectHolder.editUIManager.DisplayLeaguesPopup();
    }
}
