/// <summary>
/// Login choice popup offering a social-network login, a local device-based login and a support
/// page. isDisplayed guards Display and Close so repeated calls don't re-run the base behaviour.
/// Each login button closes the popup and then starts the matching GameManager login.
/// </summary>
public class AuthenticationChoicePopupBehaviour : GenericPopupBehaviour
{
    public UIButton FacebookButton;
    public UIButton LocalButton;
    public UIButton SupportButton;
    private bool isDisplayed = false;

    void Start()
    {
        desactivateOnClose = false;
        base.Start();

        // These buttons invoke their handler methods on this script.
        FacebookButton.scriptWithMethodToInvoke = this;
        LocalButton.scriptWithMethodToInvoke = this;
        SupportButton.scriptWithMethodToInvoke = this;

        // For local accounts that connect to the social network, the local button is relabelled
        // with a smaller font.
        if (GameManager.Instance.LocalAccountConnectsToFacebook)
        {
            SpriteText playLabel = LocalButton.transform.FindChild("PlayLocalLabel").GetComponent<SpriteText>();
            playLabel.SetCharacterSize(40f);
            playLabel.Text = "{authentication_play}";
        }
    }

    public void Display()
    {
        if (!isDisplayed)
        {
            isDisplayed = true;
            base.Display();
        }
    }

    public override void Close()
    {
        if (isDisplayed)
        {
            isDisplayed = false;
            base.Close();
        }
    }

    public void CloseWithBackButton()
    {
        // Back asks whether to quit; only the first button quits, the other leaves the popup open.
        SystemAlertPopup.Show("{loading_quit}", "{loading_quit_message}", new string[] { "{yes}", "{no}" },
            delegate(int buttonIndex)
            {
                if (buttonIndex == 0)
                {
                    UnityEngine.Application.Quit();
                }
            });
    }

    public void LoginByDeviceID()
    {
        base.gameObject.GetComponent<AuthenticationChoicePopupBehaviour>().Close();
        GameManager.Instance.MobileLoginWithDeviceId();
    }

    public void LoginByFacebook()
    {
        base.gameObject.GetComponent<AuthenticationChoicePopupBehaviour>().Close();
        GameManager.Instance.LoginByFacebook();
    }

    public void OpenSupportWeb()
    {
        UnityEngine.Application.OpenURL("https://support.example/forum/index.php?board=4.0");
    }
}
