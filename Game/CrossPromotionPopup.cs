/*
 * Downloads cross-promotion settings and artwork, then uses them to brand the edit UI's
 * cross-promo button and fill this popup. Start launches LoadStats only when WorldStats has no
 * cached settings, and launches the picture loader only when no texture is held. The picture
 * loader polls m_statsDownloading and then reads the settings from WorldStats. Artwork is fetched
 * only while the current UTC time lies between StartDate and EndDate, and the button is styled
 * only when player data exists. Display refuses to show the popup unless the notification screen
 * is empty.
 */
using System;
using System.Collections;
using SOLNOZO.Model;
using UnityEngine;

public class CrossPromotionPopup : GenericPopupBehaviour {
    [SerializeField]
    private PackedSprite m_downloadedPicture;
    [SerializeField]
    private SpriteText m_titleText;
    [SerializeField]
    private SpriteText m_buttonText;

    /// <summary>
    /// m_texture fills the popup picture; m_iconTexture goes on the edit UI button.
    /// </summary>
    private Texture2D m_texture;
    private Texture2D m_iconTexture;
    
	public void Start () 
    {
        if (WorldStats.GetInstance().CrossPromoStats == null)
        {
            // Started before the picture loader, which waits while m_statsDownloading is set.
            MonoBehaviorExt.StartSecureCoroutine(this, LoadStats(), null);
        }

	    if (m_texture == null)
	    {
            MonoBehaviorExt.StartSecureCoroutine(this, LoadPictureFromAssetsBunde(), null);
	    }

	    base.Start();
	}

    public void Display()
    {
        //no popup if there is a chance that it will unwillingly pop in the middle of some inapp purchase
        if (!GameManager.Instance.notificationManager.IsScreenEmpty())
            return;

        base.Display();
        m_downloadedPicture.renderer.material.mainTexture = m_texture;

        if (!string.IsNullOrEmpty(m_stats.ButtonText))
        {
            m_buttonText.Text = m_stats.ButtonText;
        }

        if (!string.IsNullOrEmpty(m_stats.PopupText))
        {
            m_titleText.Text = m_stats.PopupText;
        }
    }

    private bool m_statsDownloading;
    private bool m_picsDownloading;

    private CrossPromoStats m_stats;

    private IEnumerator LoadStats()
    {
        m_statsDownloading = true;

        // The millisecond timestamp in the cb query makes each request URL distinct.
        string path = GameManager.BaseUrl + "static/crosspromo/crosspromo_android.txt?cb=" + GameManager.GetTimeNowInMiliseconds();
        
        WWW www = new WWW(path);

        yield return www;

        if (!String.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("Failed to download crosspromo stats");
            www.Dispose();
            // Clearing the flag on failure lets the waiting picture loader proceed; the settings
            // stay as they were, so with none cached no artwork is fetched.
            m_statsDownloading = false;
            yield break;
        }
        
        string rawString = www.text;
        WorldStats.GetInstance().CrossPromoStats = CrossPromoStats.Load(rawString);

        m_statsDownloading = false;
        www.Dispose();
    }

    private IEnumerator LoadPictureFromAssetsBunde()
    {
        m_picsDownloading = true;

        //waithing for data from server
        while (m_statsDownloading)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Read from WorldStats rather than from LoadStats directly, so settings cached by an
        // earlier instance are used too.
        m_stats = WorldStats.GetInstance().CrossPromoStats;

        if (m_stats != null)
        {
            //offer is still valid
            if (m_stats.StartDate < DateTime.UtcNow && m_stats.EndDate > DateTime.UtcNow)
            {
                bool downloaded = false;
                // Retries once per second until the bundle loads without error; there is no
                // attempt limit.
                while (!downloaded)
                {
                    BundleInfo bundle = WorldStats.GetInstance().GetBundleInfo(BundlesWithoutPlatfoms.CROSSPROMO.ToString());
                    // The bundle version from WorldStats is passed so a cached copy is reused only
                    // for that version.
                    WWW www = WWW.LoadFromCacheOrDownload(GameManager.Instance.resourceManager.ConcatBundleName(BundlesWithoutPlatfoms.CROSSPROMO), bundle.Version);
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
                        if (www.assetBundle.Contains("crosspromo"))
                        {
                            m_texture = www.assetBundle.Load("crosspromo") as Texture2D;
                        }
                        else
                        {
                            Debug.LogError("Cross Promo Error no picture found at path Assets/Textures/crosspromo/crosspromo.png");
                        }
                        if (www.assetBundle.Contains("crosspromo_icon"))
                        {
                            m_iconTexture = www.assetBundle.Load("crosspromo_icon") as Texture2D;
                        }
                        else
                        {
                            Debug.LogError("Cross Promo Error no picture found at path Assets/Textures/crosspromo/crosspromo_icon.png");
                        }

                        // Unload(false) releases the bundle but keeps the textures already loaded
                        // from it.
                        www.assetBundle.Unload(false);
                        www.Dispose();
                        www = null;
                        downloaded = true;
                    }
                }

                if (GameManager.Instance.PlayerData != null)
                {
                    ActivateCrossPromo();
                }
            }
        }

        // Runs whether or not the offer was active, so the bottom-right buttons are rearranged
        // after every load attempt outside the tutorial.
        if (ImportantGameObjectHolder.editUIManager != null && GameManager.Instance.PlayerData != null && !GameManager.Instance.PlayerData.IsInTutorial())
        {
            ImportantGameObjectHolder.editUIManager.Arrange3ButtonRightBottomSide();
        }

        m_picsDownloading = false;
    }  

    public void OnPlayNowButton()
    {
        // Opens the link from the loaded settings.
        Device.OpenUrl(m_stats.Link);
    }

    private void ActivateCrossPromo()
    {
        // Applies the same settings as Display, then styles the edit UI's CrossPromoButton: icon
        // texture, label text and color, shine color and rim color.
        m_downloadedPicture.renderer.material.mainTexture = m_texture;

        if (!string.IsNullOrEmpty(m_stats.ButtonText))
        {
            m_buttonText.Text = m_stats.ButtonText;
        }

        if (!string.IsNullOrEmpty(m_stats.PopupText))
        {
            m_titleText.Text = m_stats.PopupText;
        }

        UIButton crossPromoButton = ImportantGameObjectHolder.editUIManager.CrossPromoButton;
        crossPromoButton.transform.Find("Icon").renderer.material.mainTexture = m_iconTexture;
        crossPromoButton.transform.Find("QuestLabel").GetComponent<SpriteText>().Text = m_stats.Title;
        crossPromoButton.transform.Find("QuestLabel").GetComponent<SpriteText>().SetColor(m_stats.TextColor);
        crossPromoButton.transform.Find("Shine").GetComponent<PackedSprite>().SetColor(m_stats.ShineColor);
        crossPromoButton.transform.Find("Rim").GetComponent<PackedSprite>().SetColor(m_stats.RimColor);

        GameManager.Instance.achievementHelper.HideGreenArrow();

        // Static flag, left set once the promo has been activated.
        EditUIManager.SHOW_PROMO = true;
    }
}
