/*
 * Runs the promo-code page of an info panel. It fetches server settings that enable the redeem
 * button and supply the page text and image name, shows the page, sends the entered code, and
 * applies the gift the server returns. MAIN_TEXT and MAIN_IMAGE are static, so settings loaded by
 * one instance hold for all. DisplayPage starts the image download when needed and otherwise shows
 * the page at once; a finished download arranges the layout and shows the page itself. A redeem
 * request closes the page, and OnServerRespons reopens it only for a wrong code.
 */
using System;
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class PromoCodePopupBehaviour : UberInfoPage
{
    [SerializeField]
    private UIButton m_okButton;

    [SerializeField]
    private UITextField InputField;    

    [SerializeField]
    private PackedSprite m_downloadedPicture;
    [SerializeField]
    private GameObject container;

    [SerializeField]
    private SpriteText mainTextLabel;

    static string MAIN_TEXT = "{Promo_code_content_text}";
    static string MAIN_IMAGE = "promocode_Main";

    private Texture2D m_texture;

    public void Start()
    {
        m_okButton.scriptWithMethodToInvoke = this;
        // The redeem button is found if needed, pointed at this page's DisplayPopup, and left
        // inactive.
        if (ImportantGameObjectHolder.editUIManager)
        {
            if (ImportantGameObjectHolder.editUIManager.RedeemCodeButton == null)
                ImportantGameObjectHolder.editUIManager.FindRedeemButton();
            ImportantGameObjectHolder.editUIManager.RedeemCodeButton.gameObject.SetActive(true);
            ImportantGameObjectHolder.editUIManager.RedeemCodeButton.scriptWithMethodToInvoke = this;
            ImportantGameObjectHolder.editUIManager.RedeemCodeButton.methodToInvoke = "DisplayPopup";
            ImportantGameObjectHolder.editUIManager.RedeemCodeButton.gameObject.SetActive(false);
        }
        // Settings are fetched only while EditUIManager.SHOW_REDEEM_CODE is false.
        if (!EditUIManager.SHOW_REDEEM_CODE)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, LoadStats(), null);
        }
    }

    private bool m_statsDownloading;
    private bool m_picsDownloading;

    private IEnumerator LoadStats()
    {
        m_statsDownloading = true;

        string placeOnServer = "static/promocode/promocode_";
		placeOnServer += "android";

        string path = GameManager.BaseUrl + placeOnServer + ".txt?cb=" + GameManager.GetTimeNowInMiliseconds();
        
        WWW www = new WWW(path);

        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Failed to download promocode data");
            // On failure, MAIN_TEXT and MAIN_IMAGE keep their current values.
            m_statsDownloading = false;
            www.Dispose();
            yield break;
        }
        
        string rawString = www.text;
        Load(rawString);

        m_statsDownloading = false;
        www.Dispose();
    }

    private void Load(string promoData)
    {
        // Expects exactly three '|' parts: enable flag, page text and image asset name. For
        // example, "1|{text}|promocode_Main" enables the button in prod or ha. Any other part
        // count changes nothing.
        string[] strings = promoData.Split('|');
        if (strings.Length == 3)
        {
            if (ImportantGameObjectHolder.editUIManager != null)
            {
                // Outside the prod and ha environments the promo code is always turned off,
                // whatever the flag says.
                if (GameManager.Instance.ServerEnviroment != "prod" && GameManager.Instance.ServerEnviroment != "ha")
                {
                    ImportantGameObjectHolder.editUIManager.SetPromoCode(false);
                }
                else
                {
                    ImportantGameObjectHolder.editUIManager.SetPromoCode(strings[0] == "1" ? true : false);
                }
            }

            MAIN_TEXT  = strings[1];
            MAIN_IMAGE = strings[2];
			
			if (ImportantGameObjectHolder.editUIManager != null)
				ImportantGameObjectHolder.editUIManager.Arrange3ButtonRightBottomSide();
        }
    }

	public void DisplayPopup()
	{
		// Used as the redeem button target and after a wrong code; the parent panel shows the
		// PromoCode page.
		m_parentPanel.Display(UberInfoPopupBehaviour.Page.PromoCode);
	}
	
	public override void ClosePage()
	{
        DisableEnablePage(false);
	}
	
	public override void DisplayPage()
	{
        //loads texture form server
        mainTextLabel.SetText(MAIN_TEXT);
        // While a download is running, neither branch runs; the loader calls DisplayPopup(false)
        // itself when it ends.
        if (m_texture == null && !string.IsNullOrEmpty(MAIN_IMAGE) && !m_picsDownloading)
        {
            MonoBehaviorExt.StartSecureCoroutine(this, LoadPictureFromAssetsBunde(), null);
        }
        else if (m_picsDownloading == false)
        {
            DisplayPopup(false);
        }

        ArrangeImage();
	}

    private void ArrangeImage()
    {
        // The OK button is greyed and disabled when board game content is already owned or
        // present.
        if (GameManager.GetPlayerData().BoardGameContent || GameManager.Instance.IsExclusiveBoardgameContentPresent())
        {
            m_okButton.Color = Color.grey;
            m_okButton.controlIsEnabled = false;
        }

        // Without a texture, the picture is hidden and the first child is shifted left.
        if (m_texture == null)
        {
            transform.GetChild(0).localPosition = new Vector3(-327f, 0f, 0f);
            m_downloadedPicture.gameObject.SetActive(false);
        }
        else
        {
            transform.GetChild(0).localPosition = new Vector3(0f, 0f, 0f);
            m_downloadedPicture.gameObject.SetActive(true);
        }
    }
	
	public void DisplayPopup(bool OnScreenEmptyCheck)
	{
        //no popup if there is a chance that it will unwillingly pop in the middle of some inapp purchase
        if (OnScreenEmptyCheck)
        {
            GameManager.Instance.notificationManager.RegisterInQueue(DisplayPage);
        }
        else 
        {
            DisableEnablePage(true);
            MonoBehaviorExt.StartSecureCoroutine(this, AdjustCameras(), null);
        }
	}


    private IEnumerator AdjustCameras()
    {
        // Waits 0.3 s before measuring the input field.
        yield return new WaitForSeconds(0.3f);
        // Centers the List2 camera on the field position plus half its offset, sized by its width
        // and height times world scale.
        Device.AdjustListCameraToDestination(Device.GetCamera(Device.Cameras.List2), InputField.transform.position + InputField.offset / 2, new Vector3(InputField.width * InputField.transform.lossyScale.x, InputField.height * InputField.transform.lossyScale.y, 0));
    }

    private IEnumerator LoadPictureFromAssetsBunde()
    {
        m_picsDownloading = true;
        {
            bool downloaded = false;
            while (!downloaded)
            {
                BundleInfo bundle = WorldStats.GetInstance().GetBundleInfo(BundlesWithoutPlatfoms.PROMO_CODE.ToString());
                WWW www = WWW.LoadFromCacheOrDownload(GameManager.Instance.resourceManager.ConcatBundleName(BundlesWithoutPlatfoms.PROMO_CODE), bundle.Version);
                yield return www;
                if (www.error != null || www.assetBundle == null)
                {
                    www.Dispose();
                    www = null;
                    yield return new WaitForSeconds(1);
                    continue;
                }
                else
                {
                    // The asset name comes from MAIN_IMAGE as it stands when the bundle arrives.
                    if (www.assetBundle.Contains(MAIN_IMAGE))
                    {
                        m_texture = www.assetBundle.Load(MAIN_IMAGE) as Texture2D;
                    }
                    else
                    {
                        Debug.LogError("Promo Code Error no picture found at path Assets/Textures/promocode/" + MAIN_IMAGE + ".png");
                    }

                    www.assetBundle.Unload(false);
                    www.Dispose();
                    www = null;
                    downloaded = true;
                }
            }
            if (m_downloadedPicture)
            {
                m_downloadedPicture.renderer.material.mainTexture = m_texture;
            }
        }

        // Clears the flag before showing the page, so a later DisplayPage shows it directly.
        m_picsDownloading = false;
        ArrangeImage();
        DisplayPopup(false);
        yield return null;
    }

    private void DisableEnablePage(bool enable)
    {
        container.SetActive(enable);
    }

    public void CheckPromoCode()
    {
        RedeemCode();
    }

    private void RedeemCode()
    {
        MapManager.FadeBlackBackground(-1, -1, -1, -1, -1, -1, true, "{PROCESSING_PROMO_CODE}");
        // The code is lowercased before sending; the response goes to OnServerRespons.
        GameManager.Instance.GetNetworkManager().RedeemSpecialCode(InputField.text.ToLower(), OnServerRespons);
        // The page closes right away; the fade with the processing message stays until the
        // response clears it.
        CloseWithoutFading();
    }

    private void OnServerRespons(RedeemCodeRequest request)
    {

        MapManager.FadeBlackBackground(-1f, 0.6f, 0.2f, -1f, -1f, 0, false, string.Empty);
        GameObject notificationObj = GameObject.Find("Notification");
        // Error maps to the too-many-attempts message and leaves the page closed; other
        // non-activated statuses report a wrong code and reopen the page through the parent panel.
        if (request.ActivationStatus != RedeemCodeStatus.Activated)
        {
            if (request.ActivationStatus == RedeemCodeStatus.Error)
            {
                notificationObj.GetComponent<NotificationPanel>().AddText("{too_many_attempts_in_a_short_time}");
            }
            else
            {
                notificationObj.GetComponent<NotificationPanel>().AddText("{wrong_code}");
                DisplayPopup();
            }
            return;
        }

        ProcessGift(request.GiftType);
    }

    private void ProcessGift(int giftType)
    {
        // Only gift type 0 is handled; any other value is logged and reported as a wrong code.
        switch (giftType)
        {
            case 0:
                UnlockBoardGameContent();
                break;
            default:
                GameManager.Instance.SendCustomLog("PromoCodePopupBehaviour error no gift type: " + giftType);
                GameObject notificationObj = GameObject.Find("Notification");
                notificationObj.GetComponent<NotificationPanel>().AddText("{wrong_code}");
                break;
        }
    }


    private void UnlockBoardGameContent()
    {
        var player = GameManager.GetPlayerData();

        // With no player data, or content already owned, the already-redeemed message is shown
        // instead of unlocking.
        if (player != null && player.BoardGameContent == false)
        {
            player.BoardGameContent = true;
            GameManager.Instance.UnlockExclusiveBoardgameContent();
        }
        else
        {
            MessagePopupBehaviour.DisplayMessageAndDismiss("{shopdetail_content_redeemed_title}", "{shopdetail_content_redeemed_msg}",
                                 "{OK}", LayerMask.NameToLayer("Message"), true, true);
        }
    }
}
