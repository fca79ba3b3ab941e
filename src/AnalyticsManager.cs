/*
 * Routes game analytics events to the Omniata and Zaltebex components, and revenue and a start-up
 * event to Adjust, through one lazily created shared instance. InitialiseAnalytics turns tracking
 * on or off for a user. Enabling builds persistent component GameObjects and reports the first
 * load step; disabling destroys them and clears the per-session state. Track-style calls first
 * check the enabled flag and the blocked event list, stamp the parameters with a "ts" epoch time,
 * then send only to packages whose mask bit is set and whose component exists. User state is
 * compared with the last sent snapshot so only changed values go out, and experiment assignments
 * come back asynchronously through a channel response handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zaltebex;
using omniata;

//////////////////////////////////////////////////////////////////////////////////////////
/// This singleton class integrates the analytics services Omniata, Zaltebex & Adjust
/// No scene script should access the analytics components directly, it should all be
/// touched by the AnalyticsManager.
//////////////////////////////////////////////////////////////////////////////////////////

public class AnalyticsManager
{
    /// <summary>
    /// Event names and parameter values sent to the backends; entries in the blocked-type list must
    /// match these names exactly.
    /// </summary>
    private const string UserStateEventName = "om_user";
    private const string NotificationSettingsEventName = "om_notifications";
    private const string NotifiationEnabledParamName = "Enabled";
    private const string NotifiationDisabledParamName = "Disabled";
    
    /// <summary>
    /// Bits of the load sequence; TrackLoad records each bit in m_LoadStepsMask, so a step is
    /// reported at most once until OnRestartApplication or DisableAnalytics clears the mask.
    /// </summary>
    [Flags]
    public enum ELoadStep
    {
        Analytics_Initialised = 1 << 0,
        User_Logged_In = 1 << 1,
        Session_Start = 1 << 2,
        Localisation_Loaded = 1 << 3,
        Poolscene_Loaded = 1 << 4,
        Level_Loaded = 1 << 5,
        Load_Complete = 1 << 6,
    }
    /// <summary>
    /// One bit per analytics backend, combined in m_AnalyticsPackagesMask; the default enables all
    /// three.
    /// </summary>
    [Flags]
    public enum AnalyticsPackages
    {
        None = 0,
        Omniata = 1 << 0,
        Adjust = 1 << 1,
        Zaltebex = 1 << 2,
    }
    
    /// <summary>
    /// The constructor sets this to false, so tracking stays off until InitialiseAnalytics enables
    /// it.
    /// </summary>
    private bool m_AnalyticsEnabled = true; //< if false, analytics component will do nothing (used during playtest)
    private OmniataComponent m_OmniataComponent = null;
    private ZaltebexComponent m_ZaltebexComponent = null;
    /// <summary>
    /// Channel requested from Omniata in GetExperiments.
    /// </summary>
    private const int ExperimentChannelID = 40;
    /// <summary>
    /// Event names that IsEventTrackingAllowed rejects; null means nothing is blocked.
    /// </summary>
    private string[] m_BlockedEventTypes = null;
    private int m_UserId = 0;
    /// <summary>
    /// Snapshot of the last sent user state, used by TrackCurrentUserState to send only changed
    /// keys; null forces a full send.
    /// </summary>
    private Dictionary<string, string> m_PreviouslySentUserState = null;
    AnalyticsPackages m_AnalyticsPackagesMask = AnalyticsPackages.Omniata | AnalyticsPackages.Adjust | AnalyticsPackages.Zaltebex;
    
    /// <summary>
    /// Shape of the channel JSON that LitJson maps onto: an object with a "content" array of
    /// experiment and experience pairs.
    /// </summary>
    private struct ChannelContent
    {
        public string experiment;
        public string experience;
    }

    private struct ChannelContentWrapper
    {
        public ChannelContent[] content;
    }
    
    /// <summary>
    /// Turns Omniata's network callback into one dictionary of experiment name to experience,
    /// delivered on both success and error.
    /// </summary>
    private class ChannelResponseHandler : omniata.NetworkResponseHandler
    {
        private Action<Dictionary<string, string>> m_ExperimentsRetrieved;

        public ChannelResponseHandler(Action<Dictionary<string, string>> a_ExperimentsRetrieved)
        {
            m_ExperimentsRetrieved = a_ExperimentsRetrieved;
        }

        public void OnSuccess(string a_Content, string a_Url, int a_DurationInMillis)
        {
            var dictionary = new Dictionary<string, string>();

            // A duplicate experiment name makes Add throw, and a missing content array makes the
            // loop throw; either way the catch clears the map, so the callback gets a complete map
            // or an empty one.
            try
            {
                var content = (ChannelContentWrapper) LitJson.JsonMapper.ToObject(a_Content, typeof(ChannelContentWrapper));
            
                foreach(var item in content.content)
                {
                    dictionary.Add(item.experiment, item.experience);
                }
            }
            catch (Exception)
            {
                // junk json - just reset the dictionary
                dictionary.Clear();
            }
            
            if(m_ExperimentsRetrieved != null)
            {
                m_ExperimentsRetrieved.Invoke(dictionary);
            }
        }
        
        /// <summary>
        /// A network failure is reported as an empty map, so callers handle "no experiments" the
        /// same way for errors and bad data.
        /// </summary>
        public void OnError(string a_Content, string a_Url, int a_DurationInMillis)
        {
            if(m_ExperimentsRetrieved != null)
            {
                m_ExperimentsRetrieved.Invoke(new Dictionary<string, string>());
            }
        }
    }


    private static AnalyticsManager m_Instance = null;
    public static bool HasInstance()
    {
        return m_Instance != null;
    }

    /// <summary>
    /// Created lazily on first use; HasInstance lets code check for the instance without creating
    /// it.
    /// </summary>
    public static AnalyticsManager Get()
    {
        if ( m_Instance == null )
        { 
            m_Instance = new AnalyticsManager();
        }
        return m_Instance;
    }

    private AnalyticsManager()
    {
        m_UserId = 0;
        // Starts disabled so the first InitialiseAnalytics call with true runs the full
        // EnableAnalytics setup.
        m_AnalyticsEnabled = false;

        // Adjust (element) must have its response delegate assigned prior the transaction completes or the callback will not be received
        Adjust.setResponseDelegate(onAdjustResult, "Adjust");
    }

    private AnalyticsManager.ELoadStep m_LoadStepsMask = (ELoadStep)0;

    /// <summary>
    /// Component user IDs are fixed when the components are created, so a change of user forces a
    /// disable first. Example: enabled for user 5, then called with (7, true): the ID becomes 7,
    /// DisableAnalytics destroys the old components, and EnableAnalytics rebuilds them for user 7.
    /// With the same user and true, EnableAnalytics does nothing if analytics is already enabled.
    /// </summary>
    public void InitialiseAnalytics( int a_UserID, bool a_AnalyticsEnabled )
    {
        if( a_UserID != m_UserId )
        {
            m_UserId = a_UserID;
            if (a_AnalyticsEnabled)
            {
                DisableAnalytics();
            }
        }

        if (a_AnalyticsEnabled)
        {
            EnableAnalytics();
        }
        else
        {
            DisableAnalytics();
        }
    }

    /// <summary>
    /// Clears only the reported load steps so a restarted app reports its load sequence again; the
    /// components and enabled state stay as they are.
    /// </summary>
    public void OnRestartApplication()
    {
        m_LoadStepsMask = (ELoadStep)0;
    }

    /// <summary>
    /// When Omniata is available the callback fires later from the handler; otherwise it fires
    /// immediately with an empty map, so callers must cope with either timing.
    /// </summary>
    public void GetExperiments(Action<Dictionary<string, string>> a_ExperimentsRetrieved)
    {
        if(m_AnalyticsEnabled == true &&
           IsAnalyticsPackageEnabled(AnalyticsPackages.Omniata) == true &&
           m_OmniataComponent != null)
        {
            m_OmniataComponent.Channel(ExperimentChannelID, new ChannelResponseHandler(a_ExperimentsRetrieved));
        }
        else
        {
            a_ExperimentsRetrieved.Invoke(new Dictionary<string, string>());
        }
    }
    
    /// <summary>
    /// The guard stops repeated calls from creating duplicate component GameObjects. TrackLoad runs
    /// last because it needs m_AnalyticsEnabled set to true and the components in place.
    /// </summary>
    private void EnableAnalytics()
    {
        if (m_AnalyticsEnabled == false)
        {
            m_AnalyticsEnabled = true;
            InitialiseOmniata();
            InitialiseZaltebex();
            InitialiseAdjust();
            TrackLoad(ELoadStep.Analytics_Initialised);
        }
    }

    /// <summary>
    /// Destroying the GameObjects removes the components. Clearing the snapshot and the load mask
    /// means the next enable resends the full user state and every load step.
    /// </summary>
    private void DisableAnalytics()
    {
        if (m_AnalyticsEnabled == true)
        {
            if( m_OmniataComponent != null )
            {
                UnityEngine.Object.Destroy(m_OmniataComponent.gameObject);
                m_OmniataComponent = null;
            }
            
            if( m_ZaltebexComponent != null )
            {
                UnityEngine.Object.Destroy(m_ZaltebexComponent.gameObject);
                m_ZaltebexComponent = null;
            }
            
            m_PreviouslySentUserState = null;
            m_LoadStepsMask = (ELoadStep)0;
            m_AnalyticsEnabled = false;
        }
    }
    
    public void SetBlockedEventTypes(string[] a_BlockedEventTypes)
    {
        m_BlockedEventTypes = a_BlockedEventTypes;
    }

    /// <summary>
    /// Example: with the default mask of all three bits, disabling Adjust leaves Omniata|Zaltebex.
    /// The mask is read at send time, but components are created only in EnableAnalytics, so
    /// turning Omniata or Zaltebex on later sends nothing to it until analytics is enabled again.
    /// </summary>
    public void SetAnalyticsPackageState(AnalyticsPackages package, bool enabled)
    {
        m_AnalyticsPackagesMask = enabled ? m_AnalyticsPackagesMask | package : m_AnalyticsPackagesMask & ~package;
    }

    public bool IsAnalyticsPackageEnabled(AnalyticsPackages package)
    {
        if (package == m_AnalyticsPackagesMask) return true; 

        return (m_AnalyticsPackagesMask & package) != AnalyticsPackages.None;
    }

    /// <summary>
    /// Adds "ts" to the caller's own dictionary, so passing the same dictionary a second time makes
    /// Dictionary.Add throw on the duplicate key.
    /// </summary>
    public void Track( string a_EventName, Dictionary<string, string> a_Parameters )
    {
        if (IsEventTrackingAllowed(a_EventName))
        {
            AddTimestamp(a_Parameters);
            
            if( IsAnalyticsPackageEnabled(AnalyticsPackages.Omniata) == true && m_OmniataComponent != null )
            {
                m_OmniataComponent.Track(a_EventName, a_Parameters);
            }
            
            if (IsAnalyticsPackageEnabled(AnalyticsPackages.Zaltebex) == true && m_ZaltebexComponent != null)
            {
                m_ZaltebexComponent.Track(a_EventName, a_Parameters);
            }
        }
    }

    /// <summary>
    /// The mask bit is set only when the event is allowed, so a load step that was blocked or sent
    /// while disabled can still be reported later.
    /// </summary>
    public void TrackLoad( ELoadStep a_Step )
    {
        if( (m_LoadStepsMask & a_Step) != a_Step && IsEventTrackingAllowed("om_load") )
        {
            m_LoadStepsMask |= a_Step;

            var parameters = new Dictionary<string, string>();
            AddTimestamp(parameters);
            // Step names go out lowercased, e.g. Poolscene_Loaded becomes "poolscene_loaded".
            parameters.Add("step", a_Step.ToString().ToLower());
            parameters.Add("client_version", ApplicationSettings.BundleVersion);
            parameters.Add("version", GameData.GameVersion.ToString());

            if (IsAnalyticsPackageEnabled(AnalyticsPackages.Omniata) == true && m_OmniataComponent != null)
            {
                m_OmniataComponent.TrackLoad(parameters);
            }
            
            if (IsAnalyticsPackageEnabled(AnalyticsPackages.Zaltebex) == true && m_ZaltebexComponent != null)
            {
                m_ZaltebexComponent.TrackLoad(parameters);
            }
        }
    }

    public void TrackEcon(Dictionary<string, string> a_Parameters)
    {
        Track("om_econ", a_Parameters);
    }
    
    /// <summary>
    /// Omniata and Zaltebex get the total and currency as given, gated by IsEventTrackingAllowed.
    /// </summary>
    public void TrackRevenue(decimal a_Total, string a_CurrencyCode, Dictionary<string, string> a_Parameters)
    {
        if (IsEventTrackingAllowed("om_revenue"))
        {
            AddTimestamp(a_Parameters);

            if (IsAnalyticsPackageEnabled(AnalyticsPackages.Omniata) == true && m_OmniataComponent != null)
            {
                m_OmniataComponent.TrackRevenue(a_Total, a_CurrencyCode, a_Parameters);
            }

            if (IsAnalyticsPackageEnabled(AnalyticsPackages.Zaltebex) == true && m_ZaltebexComponent != null)
            {
                m_ZaltebexComponent.TrackRevenue(a_Total, a_CurrencyCode, a_Parameters);
            }
        }
        
        // This Adjust branch checks only the package bit, not the enabled flag or the blocked
        // list. The copy keeps "currency_code" out of the caller's dictionary. The total goes out
        // multiplied by 100, e.g. 4.99 becomes 499.
        if (IsAnalyticsPackageEnabled(AnalyticsPackages.Adjust) == true)
        {
            var adjustParameters = new Dictionary<string, string>(a_Parameters);
            adjustParameters.Add("currency_code", a_CurrencyCode);

            Adjust.trackRevenue(Convert.ToDouble(a_Total * 100), null, adjustParameters);
        }
    }
    
    /// <summary>
    /// The snapshot is replaced only when something changed and was sent. If tracking is not
    /// allowed nothing is updated, so the next allowed call compares against the older snapshot.
    /// </summary>
    public void TrackCurrentUserState()
    {
        if (IsEventTrackingAllowed(UserStateEventName))
        {
            Dictionary<string,string> userState = GetCurrentUserStateParameters();
            
            Dictionary<string, string> filteredList = GetChangedParameters(m_PreviouslySentUserState, userState);
            if (filteredList.Count > 0)
            {
                // On the first send the changed set is the userState dictionary itself, so the
                // "ts" entry that Track adds is also kept in the stored snapshot.
                Track(UserStateEventName, filteredList);
                m_PreviouslySentUserState = userState;
            }
        }
    }
    
    public void TrackPlayerNotificationSettings(Player player)
    {
        var parameters = new Dictionary<string, string>();
        parameters.Add("foundry", player.FoundryNotificationsEnabled ? NotifiationEnabledParamName : NotifiationDisabledParamName);
        parameters.Add("fuel", player.FuelNotificationsEnabled ? NotifiationEnabledParamName : NotifiationDisabledParamName);
        parameters.Add("event", player.EventNotificationsEnabled ? NotifiationEnabledParamName : NotifiationDisabledParamName);
        parameters.Add("social", player.SocialNotificationsEnabled ? NotifiationEnabledParamName : NotifiationDisabledParamName);
        Track(NotificationSettingsEventName, parameters);
    }
    
    /// <summary>
    /// Array.IndexOf compares strings exactly, so blocked names must match including case.
    /// </summary>
    private bool IsEventTrackingAllowed(string a_EventType)
    {
        return m_AnalyticsEnabled &&
               (m_BlockedEventTypes == null || Array.IndexOf(m_BlockedEventTypes, a_EventType) < 0);
    }

    private void AddTimestamp( Dictionary<string, string> a_Parameters )
    {
        var timestamp = ServerDataUtils.ToEpochTime(DateTime.UtcNow);
        a_Parameters.Add("ts", timestamp.ToString());
    }

    /// <summary>
    /// Builds account values plus, for each class and rarity, a unit count and a sum of levels. Key
    /// order does not matter because GetChangedParameters compares by key.
    /// </summary>
    private Dictionary<string, string> GetCurrentUserStateParameters()
    {
        Player localPlayer = Player.Get();

        var parameters = new Dictionary<string, string>();
        // Account state parameters
        parameters.Add("username", localPlayer.Name);
        parameters.Add("rank", localPlayer.Rank.ToString());
        parameters.Add("xp", localPlayer.Experience.ToString());
        parameters.Add("steel", localPlayer.Credits.ToString());
        parameters.Add("gold", localPlayer.Coins.ToString());
        parameters.Add("medals", localPlayer.Trophies.ToString());
        parameters.Add("campaign_progress", localPlayer.Data.m_LastUnlockedMissionID.ToString());
        parameters.Add("districts_unlocked", localPlayer.Districts.Count.ToString());

        // Unit state parameters
        int numClasses = GameData.Classes.Length;
        int numRarities = GameData.GameValues.NumRarities;
        // Each cell holds Key = unit count and Value = summed unit levels for one class and
        // rarity.
        KeyValuePair<int, int>[,] countAndLevelsByClassRarity = new KeyValuePair<int, int>[numClasses, numRarities];
        foreach (AvailableUnit unit in localPlayer.AvailableUnits)
        {
            if (unit != null)
            {
                GameData.UnitDefinition definition = unit.m_UnitDefinition;

                int classIndex = definition.m_Class.m_ClassIndex;
                int rarity = definition.m_Rarity;
                // Rarities are 1-based, so m_Rarity must lie between 1 and NumRarities, and
                // m_ClassIndex must be below the class count, or the array access throws.
                int rarityIndex = rarity - 1;
                KeyValuePair<int, int> currentValue = countAndLevelsByClassRarity[classIndex, rarityIndex];
                int newCount = currentValue.Key + 1;
                int newTotalLevel = currentValue.Value + unit.Level;
                countAndLevelsByClassRarity[classIndex, rarityIndex] = new KeyValuePair<int, int>(newCount, newTotalLevel);
            }
        }

        for (int unitClass = 0; unitClass < numClasses; unitClass++)
        {
            string baseName = GameData.Classes[unitClass].m_Name.ToLower();
            for (int rarity = 0; rarity < numRarities; rarity++)
            {
                KeyValuePair<int, int> category = countAndLevelsByClassRarity[unitClass, rarity];
                if (category.Key > 0)
                {
                    // Names use the lowercased class name and the 1-based rarity; e.g. class
                    // "Tank" at index 1 gives "tank_2_count" and "tank_2_levels". Categories with
                    // no units are left out.
                    string paramName = baseName + "_" + (rarity + 1).ToString() + "_";
                    parameters.Add(paramName + "count", category.Key.ToString());
                    parameters.Add(paramName + "levels", category.Value.ToString());
                }
            }
        }

        return parameters;

    }

    /// <summary>
    /// Returns entries that are new or whose value differs; keys missing from a_New are not
    /// reported. With a null a_Old the new dictionary itself is returned, not a copy.
    /// </summary>
    private Dictionary<string, string> GetChangedParameters(Dictionary<string, string> a_Old, Dictionary<string, string> a_New)
    {
        Dictionary<string, string> filteredList = new Dictionary<string, string>();
        
        if (a_Old == null)
        {
            return a_New;
        }
        
        foreach (KeyValuePair<string, string> entry in a_New)
        {
            if (!a_Old.ContainsKey(entry.Key) || a_Old[entry.Key] != entry.Value)
            {
                filteredList.Add(entry.Key, entry.Value);
            }
        }
        
        return filteredList;
    }
    
    /// <summary>
    /// DontDestroyOnLoad keeps the component alive across scene loads until DisableAnalytics
    /// destroys it.
    /// </summary>
    private void InitialiseOmniata()
    {
        if( IsAnalyticsPackageEnabled(AnalyticsPackages.Omniata) == true )
        {
            GameObject analyticsObject = new GameObject("AnalyticsOmniata");
            UnityEngine.Object.DontDestroyOnLoad(analyticsObject);
            m_OmniataComponent = analyticsObject.AddComponent<OmniataComponent>();
            m_OmniataComponent.LogLevel(omniata.LogLevel.ERROR);
            m_OmniataComponent.InitializeComponent();
            m_OmniataComponent.Initialize("YOUR_OMNIATA_API_KEY", m_UserId.ToString());
        }
    }
    
    private void InitialiseZaltebex()
    {
        if (IsAnalyticsPackageEnabled(AnalyticsPackages.Zaltebex) == true)
        {
            GameObject analyticsObject = new GameObject("AnalyticsZaltebex");
            UnityEngine.Object.DontDestroyOnLoad(analyticsObject);
            m_ZaltebexComponent = analyticsObject.AddComponent<ZaltebexComponent>();
            m_ZaltebexComponent.InitializeComponent();
            m_ZaltebexComponent.Initialize("YOUR_ZALTEBEX_API_KEY", m_UserId.ToString());
        }
    }

    /// <summary>
    /// Sends one Adjust event carrying the user ID when the Adjust bit is set.
    /// </summary>
    private void InitialiseAdjust()
    {
        string eventToken = "YOUR_ADJUST_EVENT_TOKEN";
        
        if (IsAnalyticsPackageEnabled(AnalyticsPackages.Adjust) == true && eventToken != "")
        {
            string eventName = eventToken;
            
            var eventParameters = new Dictionary<string, string>();
            eventParameters.Add("user", m_UserId.ToString());
            eventParameters.Add("api_key", "YOUR_OMNIATA_API_KEY");

            Adjust.trackEvent(eventName, eventParameters);
        }
    }

    /// <summary>
    /// Only Event responses are forwarded, and they go through Track, so they obey the enabled flag
    /// and the blocked list like other events.
    /// </summary>
    private void onAdjustResult(com.adjust.sdk.ResponseData a_ResponseData)
    {
        if (a_ResponseData.activityKind == com.adjust.sdk.ResponseData.ActivityKind.Event)
        {
            string eventName = "om_adjust";
            
            var eventParameters = new Dictionary<string, string>();
            eventParameters.Add("adgroup", a_ResponseData.adgroup);
            eventParameters.Add("campaign", a_ResponseData.campaign);
            eventParameters.Add("creative", a_ResponseData.creative);
            eventParameters.Add("network", a_ResponseData.network);
            eventParameters.Add("tracker_name", a_ResponseData.trackerName);
            eventParameters.Add("tracker_token", a_ResponseData.trackerToken);

            Track(eventName, eventParameters);
        }
    }
}
