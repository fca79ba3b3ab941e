/*
 * Shows a button that logs in with Facebook and then asks the game server which account the token
 * belongs to. An account that finished the main tutorial restarts the app. Otherwise the server
 * session is closed, and an unknown Facebook user instead gets the token linked to a tokenless
 * login. m_Blocker is shown while a login is in flight and hidden when a path ends without a
 * restart.
 */
using UnityEngine;

public class TutorialFacebookButton : MonoBehaviour
{
    [SerializeField] private GameObject m_Blocker = null;

    private void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnFacebookClicked;
        m_Blocker.SetActive(false);
        // A player already logged in with Facebook never sees the button.
        if(FB.IsLoggedIn)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnFacebookClicked(GameObject a_GameObject)
    {
        m_Blocker.SetActive(true);
        FB.Login( "public_profile", OnLoginDone);
    }

    private void OnLoginDone(FBResult a_Result)
    {
        if(FB.IsLoggedIn)
        {
            gameObject.SetActive(false);
            ServerAPI.Get().LoginPlayer(FB.AccessToken, (PlayerData a_Data, System.DateTime a_ServerLoginUTC) =>
            {
                // The account's guide mask decides: a finished main tutorial restarts the app,
                // otherwise only the server session is ended.
                bool tutorialComplete = Player.IsGuideCompleted(a_Data.m_GuidesMask, Player.EGuides.MainTutorial);
                if (tutorialComplete)
                {
                    PauseManager.Unpause();
                    LoadLevelUtil.RestartApplication();
                }
                else
                {
                    ServerAPI.Get().LogOut();
                    m_Blocker.SetActive(false);
                }
            } , 
            (ServerAPI.EErrorCode logInErrorCode) =>
            {
                if (logInErrorCode == ServerAPI.EErrorCode.UnknownFacebookUserId)
                {

                    // A null token logs in without Facebook, then the Facebook token is linked to
                    // that account; on success or failure the server session is closed, and a
                    // failed link also logs out of Facebook.
                    ServerAPI.Get().LoginPlayer(null, (PlayerData a_Data, System.DateTime a_ServerLoginUTC) =>
                    {
                        ServerAPI.Get().LinkFacebook(FB.AccessToken, () =>
                        {
                            ServerAPI.Get().LogOut();
                            m_Blocker.SetActive(false);
                        },
                        (ServerAPI.EErrorCode linkErrorCode) =>
                        {
                            FB.Logout();
                            ServerAPI.Get().LogOut();
                            m_Blocker.SetActive(false);
                        });
                    }, 
                    (ServerAPI.EErrorCode tokenlessErrorCode) =>
                    {
                        // As on any other login error below, the half-applied Facebook login is
                        // dropped and the app restarts.
                        FB.Logout();
                        PauseManager.Unpause();
                        LoadLevelUtil.RestartApplication();
                    });

                }
                else
                {
                    // Any other login error restarts the app with Facebook still logged in.
                    PauseManager.Unpause();
                    LoadLevelUtil.RestartApplication();
                }

            });
        }
        else
        {
            m_Blocker.SetActive(false);
        }
    }
}
