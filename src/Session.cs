using UnityEngine;

/// <summary>
/// Controls whether our user's session with us is still valid.  
/// All calls to the server happen within a single session (with a timeout).
/// Each call to the cloud keeps the session alive and allows us to continue to talk to the server without throwing a HandshakeError
/// </summary>
public class Session : Singleton<Session>
{
    private const int m_UserSessionTimeout = 570; //9 minutes 30 seconds
    private float m_SessionTime = 0.0f; //The time at which the session will have timed out
    private bool m_SessionActive = false;
    private bool m_TimedOut = false; //Has the session timed out yet?
    private bool m_Suspended = false;
    private bool m_ProcessSuspended = false;
    private bool m_RequestPending = false;
	
	public Session ()
	{
	}

    protected override void Awake()
    {
        base.Awake();
    }

    #region public vars
    public static Session Instance
    {
        get
        {
            return GetInstance("Session");
        }
    }

    public bool IsAlive
    {
        get
        {
            return m_SessionActive && !m_TimedOut;
        }
    }        

    private float TimeOut
    {
        get
        {
            return m_UserSessionTimeout;
        }
    }
    #endregion

    void Update()
    {
        UpdateTimeOut();
    }

    void UpdateTimeOut()
    {
        if (m_Suspended == true)
            return;

		// Expiry is checked only while no request is in flight, so a slow call cannot time the
		// session out mid-request. m_SessionTime of 0 means expired on the first check unless Keep
		// has pushed it forward.
		if (IsAlive && !m_RequestPending && m_SessionTime < VGTime.realtimeSinceStartup)
        {
			// A local server or a level load in progress never times out; the check simply repeats
			// next frame.
			if (!ServerAPI.Get().IsLocalServer() && !LoadLevelUtil.CurrentlyLoading)
			{
	            m_TimedOut = true;

	            // If the app was paused, it restarts at once without a popup; otherwise the popup
	            // is shown and the game paused until the player quits.
	            OnSessionTimeout(m_ProcessSuspended);
			}
        }

        // Cleared every unsuspended frame, so only the first check after resuming sees that the
        // app was paused.
        m_ProcessSuspended = false;
    }

    void OnApplicationPause(bool a_Paused)
    {
        if (a_Paused)
        {
            m_Suspended = true;
            m_ProcessSuspended = true;
        }
        else
        {
            m_Suspended = false;
        }
    }

    /// <summary>
    /// A timed-out session is extended only when the caller allows it; StartSession does, the
    /// public Keep does not. Example: at 100 s real time the new deadline is 670 s.
    /// </summary>
    void Keep(bool a_CanKeepTimedOutSession)
    {
        if (!m_TimedOut || a_CanKeepTimedOutSession)
        {
			m_SessionTime = VGTime.realtimeSinceStartup + TimeOut;
        }
    }

    public void StartSession()
    {
        m_SessionActive = true;
        m_TimedOut = false;
        m_SessionTime = 0.0f;
        m_RequestPending = false;

        // Must follow the resets above, since Keep refuses to extend while m_TimedOut is still
        // true.
        Keep(true);

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }   

    public void EndSession()
    {
        m_SessionActive = false;
        m_TimedOut = false;
        m_SessionTime = 0.0f;        
        m_RequestPending = false;
    }

    public void Keep()
    {
        Keep(false);
    }

    public void RequestPending()
    {
        m_RequestPending = true;
    }

    public void RequestDone()
    {
        m_RequestPending = false;
    }

    private void OnSessionTimeout(bool a_WasSuspended) 
    {
        // Lets the screen sleep again, undoing the NeverSleep set in StartSession.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        if (a_WasSuspended == false)
        {
            ErrorUtils.ShowSessionTimeoutPopup(OnQuitSession);
            if (PauseManager.IsPaused() == false)
                PauseManager.Pause();
        }
        else
        {
            OnQuitSession();
        }
    }

    private void OnQuitSession()
    {
        // Ends the session before restarting so IsAlive is false and no further timeout fires
        // meanwhile.
        EndSession();

        if (PauseManager.IsPaused())
            PauseManager.Unpause();

        LoadLevelUtil.RestartApplication();
    }
}
