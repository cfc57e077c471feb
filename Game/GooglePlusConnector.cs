/// <summary>
/// Wraps SocialAndroidConnector as a social platform. CheckConnection must come first because it
/// sets the logged flag, without which GetID yields null. Authenticate then has the network manager
/// check that ID and reports whether the request succeeded, and Disconnect clears the flag and the
/// connector session.
/// </summary>
public class GooglePlusConnector : ISocialPlatformConnector
{
    public bool logged = false;

    public void Authenticate ( OnAuthFinished onRequestComplete )
    {
        GameManager.Instance.GetNetworkManager ().CheckSocialPlatformAccount ( MobileAccount.googleID,
            GetID (),
            delegate ( MobileAccountModificationRequest req )
            {
                bool isRequestSuccesfull = req.Result == Request.ResultType.Success;
                onRequestComplete.Invoke ( isRequestSuccesfull, req );
            } );
    }

    public void CheckConnection ( OnConnectionFinished onRequestComplete )
    {
        logged = true;
        SocialAndroidConnector.Connect(onRequestComplete);
    }

    public string GetID ()
    {
        if ( logged )
            return SocialAndroidConnector.GetUserID ();
        else
            return null;
    }

    public void Disconnect()
    {
        logged = false;
        SocialAndroidConnector.Disconnect ();
    }
}
