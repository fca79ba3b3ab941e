/*
 * Shows whether the player is a guest or signed in through Facebook, and lets them log in, log out
 * or reset progress. Logging in runs TryFacebookLogin. It then either links the Facebook token to
 * the current server account or logs the server in with that token, restarting the application
 * whenever the resulting user differs. UpdateUIBasedOnFacebookStatus toggles the two state nodes
 * and, while signed in, requests only the profile fields not yet cached;
 * FacebookUserDetailsCallback and DownloadAvatar fill those fields. Logout and reset both end in a
 * restart.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using UnityEngine;

public class AccountPopup : Popup
{
   [SerializeField]
   private UILabel m_LoggedInAsUILabel;

   /// <summary>
   /// Localization keys assigned to m_LoggedInAsUILabel: this one is used without a Facebook
   /// session, the next one with a session.
   /// </summary>
   [SerializeField]
   private string m_LoggedInAsGuestLabel;

   [SerializeField]
   private string m_LoggedInViaFacebookLabel;

   [SerializeField]
   private UILabel m_CommanderNameUILabel;

   [SerializeField]
   private GameObject m_BackButton;

   [SerializeField]
   private GameObject m_LoggedInNode;

   [SerializeField]
   private GameObject m_NotLoggedInNode;

   [SerializeField]
   private GameObject m_LogInButton;

   [SerializeField]
   private GameObject m_ResetButton;

   [SerializeField]
   private UILabel m_FacebookNameLabel;

   [SerializeField]
   private UITexture m_Avatar;

   [SerializeField]
   private GameObject m_LogOutButton;

   /// <summary>
   /// Profile name and avatar are kept between activations so reopening the popup skips the Graph
   /// request. Both are cleared on each login attempt and on logout.
   /// </summary>
   private string m_FacebookCachedUsername;
   private Texture m_FacebookCachedTexture;

   protected override GameObject BackButton { get { return m_BackButton;} }

   protected override void Awake()
   {
      UIEventListener.Get(m_BackButton).onClick += OnBackClicked;
      UIEventListener.Get(m_LogInButton).onClick += OnLogInClicked;
      UIEventListener.Get(m_ResetButton).onClick += OnResetClicked;
      UIEventListener.Get(m_LogOutButton).onClick += OnLogOutClicked;
      base.Awake();
   }

   public override void Activate()
   {
      base.Activate();
      m_CommanderNameUILabel.localize.ReplacekeyWithString("Replace_PlayerName", Player.Get().Name);
      // Uses the live SDK session, which may start a Graph request for any fields missing from the
      // cache.
      UpdateUIBasedOnFacebookStatus(FB.IsLoggedIn);
   }

   void OnBackClicked(GameObject a_Button)
   {
      OnBackPressed();
   }

   protected override void OnBackPressed()
   {
      Deactivate();
   }

   void OnLogInClicked(GameObject a_Button)
   {
      // The callback runs only once the SDK reports a session. An unlinked server account gets the
      // token linked to it; a linked one is logged in by token instead.
      TryFacebookLogin(() => { 
         // Link if user account not linked
         if (!Player.Get().Data.m_FBLinked)
         {
            PopupManager.Get().ShowWaitingScreen();
            // A successful link only hides the waiting screen. Any failure, whatever its code,
            // goes through OnAccountAlreadyLinked to a token login while the waiting screen is
            // still up.
            ServerAPI.Get().LinkFacebook(FB.AccessToken,
               () => {
                  PopupManager.Get().HideWaitingScreen();
               },
               OnAccountAlreadyLinked);
         }
         else 
         {
            LoginFacebookPlayer();
         }
      });
   }

   void OnAccountAlreadyLinked(ServerAPI.EErrorCode a_LinkErrorCode)
   { 
      LoginFacebookPlayer();
   }

   void LoginFacebookPlayer()
   {         
      PopupManager.Get().ShowWaitingScreen();
      // The current server session is ended first, so the server picks the player from the token
      // alone.
      ServerAPI.Get().LogOut();
      ServerAPI.Get().LoginPlayer(FB.AccessToken,
         (PlayerData a_Data, DateTime a_ServerLoginUTC) =>
            {
               PopupManager.Get().HideWaitingScreen();
               // A different user id means another account's data, which is loaded by restarting
               // the application. The same id needs no reload.
               if (a_Data.m_UserId != Player.Get().Data.m_UserId)
               {
                  LoadLevelUtil.RestartApplication();    
               }
            },
         (ServerAPI.EErrorCode a_ErrorCode) =>
            {
               // The server does not know this Facebook id, so the local Facebook session is
               // dropped and the server is logged in again without a token.
               if (a_ErrorCode == ServerAPI.EErrorCode.UnknownFacebookUserId)
               {
                  LogoutFacebook();
                  ServerAPI.Get().LoginPlayer(null,
                     (PlayerData a_Data, DateTime a_ServerLoginUTC) =>
                        {
                           if (a_Data.m_UserId != Player.Get().Data.m_UserId)
                           {
                              LoadLevelUtil.RestartApplication();    
                           }
                           else
                           {
                              // The tokenless login returned the player already loaded, so the OK
                              // popup is shown instead of restarting.
                              PopupManager.Get().HideWaitingScreen();
                              OkCancelPopup popup = PopupManager.Get().OkPopup;
                              popup.ActivateWithTitle("Label_FacebookAlreadyLinkedTitle", "Label_FacebookAlreadyLinked", string.Empty, (System.Action)null);
                           }
                        },
                     (ServerAPI.EErrorCode a_TokenlessErrorCode) =>
                        {
                           // As on any other error below, the app restarts.
                           LoadLevelUtil.RestartApplication();
                        });
               }
               else
               {
                  LoadLevelUtil.RestartApplication();
               }
            });
   }

   void OnResetClicked(GameObject a_Button)
   {
      OkCancelPopup popup = PopupManager.Get().OkCancelPopup;
      // Opens with the unlinked warning, then swaps the message key for linked players. OnResetOk
      // runs only on confirm.
      popup.ActivateWithTitle("Label_Reset", "Label_ResetWarningUnlinked", string.Empty, string.Empty, OnResetOk, null, true);
      if (Player.Get().Data.m_FBLinked)
      {
         popup.GetMessageLabelText().key = "Label_ResetWarningLinked";
      }
   }

   void OnResetOk()
   {
      ServerAPI.Get().Reset();
      LoadLevelUtil.RestartApplication();
   }

   void OnLogOutClicked(GameObject a_Button)
   {
      LogoutFacebook();
      LoadLevelUtil.RestartApplication();
   }

   private void LogoutFacebook()
   {
      FB.Logout();
      // Clearing the caches before UpdateAvatar hides the avatar, and passing false shows the
      // guest node regardless of SDK state.
      m_FacebookCachedUsername = null;
      m_FacebookCachedTexture = null;
      UpdateAvatar();
      UpdateUIBasedOnFacebookStatus(false);
   }

   private void TryFacebookLogin(System.Action a_Success)
   {
      PopupManager.Get().ShowInvisibleWaitingScreen();
      FB.Login("public_profile", 
         delegate(FBResult result)
         {
            PopupManager.Get().HideInvisibleWaitingScreen();
            // Cleared even when login fails, so the UI refresh below fetches name and picture for
            // whichever account is now signed in.
            m_FacebookCachedUsername = null;
            m_FacebookCachedTexture = null;
            UpdateAvatar ();

            if (FB.IsLoggedIn)
            {
               a_Success();
            }
            UpdateUIBasedOnFacebookStatus(FB.IsLoggedIn);
         });
   }

   private void UpdateUIBasedOnFacebookStatus(bool a_IsLoggedIn)
   {
      m_LoggedInNode.SetActive(a_IsLoggedIn);
      m_NotLoggedInNode.SetActive(!a_IsLoggedIn);

      if (a_IsLoggedIn)
      {
         m_LoggedInAsUILabel.localize.key = m_LoggedInViaFacebookLabel;

         // Collects only the missing fields. A cached name without a texture gives
         // "/me?fields=picture", nothing cached gives "/me?fields=name,picture", and a full cache
         // makes no request.
         System.Collections.Generic.List<string> queryParams = new System.Collections.Generic.List<string>();
         if (string.IsNullOrEmpty(m_FacebookCachedUsername))
         {
            queryParams.Add("name");
            m_FacebookNameLabel.text = string.Empty;
         }
         else
         {
            m_FacebookNameLabel.text = m_FacebookCachedUsername;
         }

         if (m_FacebookCachedTexture == null)
         {
            m_Avatar.enabled = false;
            queryParams.Add("picture");
         }
         else
         {
            m_Avatar.enabled = true;
            m_Avatar.mainTexture = m_FacebookCachedTexture;
         }

         if (queryParams.Count > 0)
         {
            string fb_method = "/me?fields=" + String.Join(",", queryParams.ToArray());
            FB.API(fb_method, Facebook.HttpMethod.GET, FacebookUserDetailsCallback, null);            
         }
      }
      else
      {
         m_LoggedInAsUILabel.localize.key = m_LoggedInAsGuestLabel;
      }
   }

   void FacebookUserDetailsCallback(FBResult result)
   {
      // Results with an error are dropped, leaving the name label empty and the avatar hidden.
      if (result.Error == null)
      {
         Dictionary<string, object> JSONResult = Json.Deserialize(result.Text) as Dictionary<string, object>;
         
         object facebookName = string.Empty;
         // TryGetValue writes null when the key is absent, so a missing name clears the cache
         // while the label keeps its text.
         JSONResult.TryGetValue("name",  out facebookName);
         m_FacebookCachedUsername = facebookName as string;
         if (!string.IsNullOrEmpty(m_FacebookCachedUsername))
         {
            m_FacebookNameLabel.text = m_FacebookCachedUsername;
         }

         object facebookPicture = null;
         // The URL sits at picture.data.url; a wrong type at any level skips the download.
         if (JSONResult.TryGetValue("picture", out facebookPicture))
         {
            Dictionary<string, object> pictureDict = facebookPicture as Dictionary<string, object>;
            if (pictureDict != null)
            {
               object pictureDataObject = null;
               if (pictureDict.TryGetValue("data", out pictureDataObject))
               {
                  Dictionary<string, object> pictureData = pictureDataObject as Dictionary<string, object>;
                  if (pictureData != null)
                  {
                     object pictureUrl = null;
                     if (pictureData.TryGetValue("url", out pictureUrl))
                     {
                        string url = pictureUrl as string;
                        if (!string.IsNullOrEmpty(url))
                        {
                           StartCoroutine(DownloadAvatar(url));
                        }
                     }
                  }
               }
            }
           
         }
      }
   }

   IEnumerator DownloadAvatar(string a_URL)
   {
      WWW avatarRequest = new WWW(a_URL);
      yield return avatarRequest;

      // A failed download leaves the cache empty, so the avatar stays hidden.
      if (string.IsNullOrEmpty(avatarRequest.error))
      {
         m_FacebookCachedTexture = avatarRequest.texture;
         UpdateAvatar();
      }
   }

   private void UpdateAvatar()
   {
      m_Avatar.enabled = m_FacebookCachedTexture != null;
      m_Avatar.mainTexture = m_FacebookCachedTexture;
   }
}
