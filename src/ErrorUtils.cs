/*
 * Turns server errors into localization label keys and shows modal error popups built from
 * Resources prefabs. Only one popup is tracked at a time in m_CurrentPopup: the plain Show methods
 * do nothing while it is set, whereas the version-mismatch, critical and session-timeout paths
 * destroy it first and replace it. The priority flag, set by the version-mismatch and critical
 * popups and cleared in DestroyErrorPopup, stops a session-timeout popup from covering them. Retry
 * and Cancel handlers destroy the popup before running the caller's action so that a repeated
 * failure can open a new one.
 */
using UnityEngine;

internal static class ErrorUtils
{
    const string m_ErrorQuitPopupPrefab                 = "UI/ErrorOkPopup";
    const string m_ErrorRetryQuitPopupPrefab            = "UI/ErrorOkCancelPopup";

    const string m_ConnectionErrorTitleLabel            = "Label_ConnectionError_Title";
    const string m_GenericErrorTitleLabel               = "Label_GenericError_Title";

    const string m_ServerError = "Label_ServerError";
    const string m_CheckNetwork = "Label_CheckNetwork";

    const string m_GoToStore = "Button_OK";

    const string m_CannotValidatePurchaseTitleLabel     = "Label_CannotValidatePurchaseTitle"; 
    const string m_CannotValidatePurchaseLabel          = "Label_CannotValidatePurchase"; 

    const string m_WrongClientVersionTitleLabel         = "Label_WrongClientVersion_Title";
    const string m_WrongClientVersionLabel              = "Label_WrongClientVersion";

    const string m_OutOfDateDLCTitleLabel               = "Label_OutOfDateDLC_Title";
    const string m_OutOfDateDLCLabel                    = "Label_OutOfDateDLC";

    const string m_ServiceUnavailableTitleLabel         = "Label_ServiceUnavailable_Title";
    const string m_ServiceUnavailableLabel              = "Label_ServiceUnavailable";

    const string m_TimeOutTitleLabel                    = "Label_TimeOut_Title";
    const string m_TimeOutMessageLabel                  = "Label_TimeOut_Message";
    const string m_TimeOutOKButtonLabel                 = "Button_Quit";
    
    /// <summary>
    /// Last popup made by the Create methods; Unity's overloaded null check also treats it as
    /// absent once its GameObject has been destroyed.
    /// </summary>
    private static Popup m_CurrentPopup = null;
    /// <summary>
    /// When true, ShowSessionTimeoutPopup leaves the current popup in place.
    /// </summary>
    private static bool m_CurrentPopupHasPriorityOverTimeout = false;

    public static string GetErrorTitle(ServerAPI.ServerError a_ErrorStatus)
    {
        // Service-unavailable status is checked before the reason, so it wins: a
        // ClientVersionMismatch reason with Error_ServiceUnavailable status still yields the
        // service-unavailable title.
        if (a_ErrorStatus.Status == ServerAPI.EErrorStatus.Error_ServiceUnavailable)
        {
            return m_ServiceUnavailableTitleLabel;
        }
        else
        {
            switch(a_ErrorStatus.Reason)
            {
                case ServerAPI.EErrorCode.ClientVersionMismatch:
                    return m_WrongClientVersionTitleLabel;

                case ServerAPI.EErrorCode.InvalidAssetFilesHash:
                    return m_OutOfDateDLCTitleLabel;

                default:
                    if( a_ErrorStatus.IsConnectionError() )
                        return m_ConnectionErrorTitleLabel;
                    return m_GenericErrorTitleLabel;
            }

        }
    }

    /// <summary>
    /// Mirrors GetErrorTitle case for case, so for the same error the title and message come from
    /// the same branch.
    /// </summary>
    public static string GetErrorMessage(ServerAPI.ServerError a_ErrorStatus)
    {
        if (a_ErrorStatus.Status == ServerAPI.EErrorStatus.Error_ServiceUnavailable)
        {
            return m_ServiceUnavailableLabel;
        }
        else
        {
            switch(a_ErrorStatus.Reason)
            {
                case ServerAPI.EErrorCode.ClientVersionMismatch:
                    return m_WrongClientVersionLabel;

                case ServerAPI.EErrorCode.InvalidAssetFilesHash:
                    return m_OutOfDateDLCLabel;

                default:
                    // Connection errors point the player at their network; any other unrecognised
                    // reason gets the generic server-error text.
                    if (a_ErrorStatus.IsConnectionError())
                        return m_CheckNetwork;
                    return m_ServerError;
            }

        }
    }

    /// <summary>
    /// Only an out-of-date asset hash or a client version mismatch shows a popup; every other
    /// reason restarts the application at once, ignoring the message.
    /// </summary>
    public static void ProcessRestartError(ServerAPI.ServerError a_ErrorStatus, string a_OverrideMessage = null)
    {
        string message = a_OverrideMessage == null ? GetErrorMessage(a_ErrorStatus) : a_OverrideMessage;

        switch (a_ErrorStatus.Reason)
        {
            case ServerAPI.EErrorCode.InvalidAssetFilesHash:
                {
                    // Goes through ShowErrorQuitPopup, so nothing is shown if another popup is
                    // already open.
                    ShowErrorQuitPopup(GetErrorTitle(a_ErrorStatus), message );
                }
                break;

            case ServerAPI.EErrorCode.ClientVersionMismatch:
                {
                    DestroyErrorPopup();
                    OkCancelPopup popup = CreateErrorQuitPopup();
                    // Marking priority keeps a later session timeout from replacing this store
                    // prompt.
                    m_CurrentPopupHasPriorityOverTimeout = true;
                    popup.ActivateWithTitle(GetErrorTitle(a_ErrorStatus), message, m_GoToStore, () => 
                    {
                        // Opens the store page for this package, then restarts the application.
                        string packageName = "com.belsalin.basebusters";
                        Application.OpenURL("market://details?id=" + packageName);

                        LoadLevelUtil.RestartApplication();
                    } );
                }
                break;
            default:
                LoadLevelUtil.RestartApplication();
                break;
        }
    }

    public static OkCancelPopup CreateErrorQuitPopup()
    {
        // Creating also makes the new popup the current one by overwriting the reference, so
        // callers that replace a popup call DestroyErrorPopup first.
        GameObject popupObject  = Object.Instantiate( Resources.Load(m_ErrorQuitPopupPrefab)) as GameObject;
        OkCancelPopup popup   = popupObject.GetComponent<OkCancelPopup>();
        m_CurrentPopup          = popup;
        return popup;
    }

    public static void ShowSessionTimeoutPopup( System.Action a_OnOk)
    {
        // Skipped entirely while a priority popup is shown; otherwise any open popup is replaced
        // and OK runs the caller's action.
        if( ! m_CurrentPopupHasPriorityOverTimeout)
        {
            DestroyErrorPopup();
            OkCancelPopup popup = CreateErrorQuitPopup();
            popup.ActivateWithTitle( m_TimeOutTitleLabel, m_TimeOutMessageLabel, m_TimeOutOKButtonLabel, a_OnOk);
        }
    }

    public static OkCancelPopup CreateErrorRetryQuitPopup()
    {
        GameObject popupObject  = Object.Instantiate(Resources.Load(m_ErrorRetryQuitPopupPrefab)) as GameObject;
        OkCancelPopup popup     = popupObject.GetComponent<OkCancelPopup>();
        m_CurrentPopup          = popup;
        return popup;
    }

    static void ShowErrorQuitPopup( string a_Title, string a_Message)
    {
        // Does nothing while any popup is tracked, so the first error shown stays in front of
        // later ones.
        if( m_CurrentPopup == null)
        {
            OkCancelPopup popup = CreateErrorQuitPopup();
            popup.ActivateWithTitle(a_Title, a_Message, m_TimeOutOKButtonLabel, () => { LoadLevelUtil.RestartApplication(); } );
        }
    }

    public static void ShowCriticalErrorQuitPopup(string a_Title, string a_Message)
    {
        DestroyErrorPopup();
        OkCancelPopup popup = CreateErrorQuitPopup();
        // Always replaces the current popup and takes priority, so only DestroyErrorPopup or a
        // restart removes it.
        popup.ActivateWithTitle(a_Title, a_Message, m_TimeOutOKButtonLabel, LoadLevelUtil.RestartApplication );
        m_CurrentPopupHasPriorityOverTimeout = true;
    }

    public static void ShowErrorRetryQuitPopup( string a_TitleLabel, string a_MessageLabel, System.Action a_RetryClicked)
    {
        if( m_CurrentPopup == null)
        {
            OkCancelPopup popup = CreateErrorRetryQuitPopup();
            // Retry closes the popup before calling back so the retried action can show a fresh
            // popup if it fails again; the second button restarts the application.
            popup.ActivateWithTitleNoBackAllowed(   a_TitleLabel,
                                                    a_MessageLabel,
                                                    "Button_Retry",
                                                    m_TimeOutOKButtonLabel,
                                                    () => 
                                                    {
                                                        DestroyErrorPopup();
                                                        if (a_RetryClicked != null)
                                                        {
                                                            a_RetryClicked();
                                                        }
                                                    },
                                                    LoadLevelUtil.RestartApplication,
                                                    true);
        }
    }

    public static void ShowErrorRetryCancelPopup(string a_TitleLabel, string a_MessageLabel, System.Action a_RetryClicked, System.Action a_CancelClicked)
    {
        if (m_CurrentPopup == null)
        {
            OkCancelPopup popup = CreateErrorRetryQuitPopup();
            // Both buttons close the popup before invoking their action, leaving the caller to
            // decide what Cancel means.
            popup.ActivateWithTitle(a_TitleLabel,
                                    a_MessageLabel,
                                    "Button_Retry",
                                    "Button_Cancel",
                                    () =>
                                    {
                                        DestroyErrorPopup();
                                        Utils.SafeCall(a_RetryClicked);
                                    },
                                    () =>
                                    {
                                        DestroyErrorPopup();
                                        Utils.SafeCall(a_CancelClicked);
                                    },
                                    true);
        }
    }

    /// <summary>
    /// Shorthand using the connection-error title and check-network message.
    /// </summary>
    public static void ShowErrorRetryCancelPopup(System.Action a_RetryClicked, System.Action a_CancelClicked)
    {
        ShowErrorRetryCancelPopup(m_ConnectionErrorTitleLabel, m_CheckNetwork, a_RetryClicked, a_CancelClicked);
    }

    public static void ShowErrorCannotValidatePurchasePopup(System.Action a_RetryClicked, System.Action a_CancelClicked)
    {
        ShowErrorRetryCancelPopup(m_CannotValidatePurchaseTitleLabel, m_CannotValidatePurchaseLabel, a_RetryClicked, a_CancelClicked);
    }

    public static void DestroyErrorPopup()
    {
        // Resets the reference and the priority flag together, so the next Show call can create a
        // popup and session timeouts are no longer blocked.
        if (m_CurrentPopup != null)
        {
            Object.Destroy(m_CurrentPopup.gameObject);
            m_CurrentPopup = null;
            m_CurrentPopupHasPriorityOverTimeout = false; 
        }
    }
}
