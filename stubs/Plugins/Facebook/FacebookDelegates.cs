// Stand-in of the Facebook SDK plugin (see README): its callback delegates, written from src's callers.

/// <summary>
/// Called when FB.Init has finished.
/// </summary>
public delegate void InitDelegate();

/// <summary>
/// Called when the SDK would hide or show the game (never, in the stand-in).
/// </summary>
public delegate void HideUnityDelegate(bool a_IsUnityShown);

/// <summary>
/// Called with the result of FB.Login or FB.API.
/// </summary>
public delegate void FacebookDelegate(FBResult a_Result);
