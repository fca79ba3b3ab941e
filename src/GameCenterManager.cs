/*
 * Wraps sign-in through Unity's Social API. UseGameCenter and IsAuthenticated are fixed to false
 * whatever the sign-in state. Authenticate does nothing if the local user is already signed in;
 * otherwise it requests sign-in and raises AuthenticationChangedEvent with the result.
 */
using UnityEngine;

public static class GameCenterManager
{
  public static bool UseGameCenter
  {
    get
    {
      return false;
    }
  }
  
  public static bool IsAuthenticated
  {
    get
    {
      return false;
    }
  }
  
  public static event System.Action<bool> AuthenticationChangedEvent;
  
  public static void Authenticate()
  {
    if (Social.localUser.authenticated)
    {
      return;
    }
    
    Social.localUser.Authenticate((bool a_Success) => {
      // The null check is needed because invoking an event with no subscribers would throw.
      if (AuthenticationChangedEvent != null) AuthenticationChangedEvent(a_Success);
    });
  }
}
