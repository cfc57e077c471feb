/*
 * Signs the player into Facebook through the FB SDK and has the network manager check the
 * resulting user ID. CheckConnection sets m_logged and logs in when needed, and GetID and
 * Disconnect require that flag before they touch the SDK.
 */
using UnityEngine;

public class FacebookConnector : ISocialPlatformConnector
{
    private const string m_permissions = "email,publish_actions,user_friends";

    public bool m_logged = false;

    public void Authenticate ( OnAuthFinished onRequestComplete )
    {
        GameManager.Instance.GetNetworkManager ().CheckFacebookAccount ( GetID (), delegate ( MobileAccountModificationRequest req )
            {
                bool isRequestSuccesfull = req.Result == Request.ResultType.Success;
                onRequestComplete.Invoke ( isRequestSuccesfull, req );
            } );
    }

    public void CheckConnection ( OnConnectionFinished onRequestComplete )
    {
        m_logged = true;
        // An existing SDK session reports success without initializing again.
        if ( FB.IsLoggedIn == true )
        {
            onRequestComplete.Invoke ( true );
        }
        else
        {
            try
            {

                // Login runs only after Init finishes, and the callback reports success from
                // FB.IsLoggedIn, so any attempt that leaves no session gives false.
                FB.Init ( delegate ()
                {
                    FB.Login ( m_permissions, delegate(FBResult result)
                    {
                        if ( FB.IsLoggedIn == true )
                        {
                            onRequestComplete.Invoke ( true );
                        }
                        else
                        {
                            onRequestComplete.Invoke ( false );
                        }
                    } );
                } );
            }
            catch ( System.Exception )
            {
                onRequestComplete.Invoke ( false );
            }
        }
    }

    public string GetID()
    {
        if ( m_logged )
        {
            // The SDK is asked again on each call, so the ID becomes null once the session ends.
            return FB.IsLoggedIn ? FB.UserId : null;
        }
        else
        {
            return null;
        }
    }

    public void Disconnect ()
    {
        // m_logged stays true here, so a later GetID follows the SDK state.
        if ( m_logged == true )
        {
            FB.Logout ();
        }
    }
}
