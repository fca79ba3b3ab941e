/*
 * Keeps a device-local table of downloadable asset bundles, fetches and verifies any that are
 * missing, and then starts the player login. An encrypted table in persistent storage maps each
 * file name to its CRC hash and main asset name. An empty hash marks a file that still has to be
 * fetched. Update drives a small state machine that downloads one missing file at a time, checks
 * its CRC header, writes it and reads its main asset name. Once every hash is filled, the table is
 * saved, an asset-name lookup is built, an MD5 of all hashes goes to the server and login begins.
 * Login errors either re-request the server file list, at most once per five seconds, or show
 * popups that retry. A second class packs two building states and a route into one int.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using Facebook.MiniJSON;
using com.nordevia.core;


/// <summary>
/// Scene-persistent singleton. StartUp and GetInstance use whichever instance Awake registered
/// first.
/// </summary>
class DLCManager : MonoBehaviour
{
    /// <summary>
    /// Downloaded files begin with a 4-byte header that must equal the CRC32 of the decrypted
    /// remainder. A CRC32 digest is also 4 bytes, so the two are compared byte for byte.
    /// </summary>
    const int HEADER_SIZE = 4;

    /// <summary>
    /// Only DOWNLOADING_ASSET and START_LOGIN do work in Update. The other states wait for a
    /// callback or coroutine to move them on.
    /// </summary>
    enum EDLCState
    {
        IDLE, DOWNLOADING_ASSET, PROCESSING_ASSET, ENLISTING_ASSETS, START_LOGIN, LOGGING_IN, LOGGED_IN, ERROR
    }

    /// <summary>
    /// An empty hash means the file must be fetched, or reused from disk, before login. mainAsset
    /// is filled in by CalcName once the bundle has been loaded.
    /// </summary>
    class AssetTuple
    {
        public string hash;
        public string mainAsset;

        public AssetTuple(string a_Hash, string a_mainAsset)
        {
            this.hash = a_Hash;
            this.mainAsset = a_mainAsset;
        }
    }

    static DLCManager m_Instance = null;

    EDLCState m_State;

    string m_ServerUrl;
    /// <summary>
    /// Set in Awake from the device id, so the saved table only decrypts on the same device.
    /// Downloads use the separate DLCConstants key instead.
    /// </summary>
    byte[] m_cryptoKey;
    /// <summary>
    /// The same fixed IV is used for every save and load of the table, so both sides must keep
    /// using this field.
    /// </summary>
    readonly byte[] cryptoTableInitializationVector = System.Text.Encoding.ASCII.GetBytes("TESTTESTTESTTEST");
    /// <summary>
    /// Sorted by file name, so CalculateHashAndSetFileNameDictionary concatenates hashes in a
    /// stable order and the digest does not depend on insertion order.
    /// </summary>
    SortedDictionary<string, AssetTuple> m_AssetFiles;
    /// <summary>
    /// Maps main asset name to file name. It is filled only by
    /// CalculateHashAndSetFileNameDictionary and cleared whenever the server list is applied, so
    /// HasDLCAsset finds nothing while downloads are pending.
    /// </summary>
    Dictionary<string, string> m_AssetNameToFileNames;
    string m_AssetTablePath;
    string m_AssetRootPath;

    /// <summary>
    /// The first DelayedPopup appears at once, and every later one waits m_RetryDelayInSeconds
    /// first.
    /// </summary>
    bool m_FirstRetry = true;
    const int m_RetryDelayInSeconds = 15;

    const float m_EnlistAssetsRefreshTime = 5.0f;
    /// <summary>
    /// Starting at float.MinValue lets the first hash or 404 error always re-enlist. For example,
    /// an error at t=100 allows the next one from t=105, and a second error at t=103 goes to ERROR
    /// with a quit popup instead.
    /// </summary>
    float m_EnlistAssetsNextRefreshAllowedTime = float.MinValue;

    //for backwards compatibility, don't want to break translations (for example)...
    const string m_LogInFailedBecauseOfRaidTitleLabel = "Label_Error_LoginFailedBecauseOfRaid_Title";
    const string m_LogInFailedBecauseOfRaidLabel = "Label_Error_LoginFailedBecauseOfRaid";
    const string m_LogInFailedBecauseOfBanTitleLabel = "Label_Error_LoginFailedBecauseOfBan_Title";
    const string m_LogInFailedBecauseOfBanLabel = "Label_Error_LoginFailedBecauseOfBan";
    const string m_InvalidHashTitleLabel = "Label_GenericError_Title";
    const string m_InvalidHashLabel = "Label_ServerError";
    const string m_FileNotPresentTitleLabel = "Label_GenericError_Title";
    const string m_FileNotPresentLabel = "Label_ServerError";
    const string m_GenericErrorTitleLabel = "Label_GenericError_Title";
    const string m_GenericErrorLabel = "Label_ServerError";
    const string m_DeviceStorageErrorTitleLabel = "Label_Error_NotEnoughSpace_Title";
    const string m_DeviceStorageErrorLabel = "Label_Error_NotEnoughSpace";
    const string m_NoProgressErrorTitleLabel = "Label_Error_NoProgressTitle";
    const string m_NoProgressErrorLabel = "Label_Error_NoProgress";

    bool m_CanContinueWithLogin = true; //needs to be true if we disable Facebook SDK

    /// <summary>
    /// Static, so FB.Init runs once per process even if a second manager awakes.
    /// </summary>
    private static bool m_FacebookSDKInitialized = false;

    #region Public events

    public delegate void OnDownloadStartedType(int a_Total);

    public delegate void OnFileDownloadedType(int a_Processed);

    public delegate void OnDownloadEndedType();

    public delegate void OnFinishType();

    public delegate void OnDownloadProgressHaltedType();

    public delegate void OnDownloadProgressResumedType();

    #endregion

	// Events and Delegates.
    public OnDownloadStartedType OnDownloadStarted { private get; set; }
    public OnFileDownloadedType OnFileDownloaded { private get; set; }
    public OnDownloadEndedType OnDownloadEnded { private get; set; }
    public OnFinishType OnFinish { private get; set; }
    public OnDownloadProgressHaltedType OnDownloadProgressHalted { private get; set; }
    public OnDownloadProgressResumedType OnDownloadProgressResumed { private get; set; }

	// Properties.
    public int FilesProcessed { get; private set; }

    /// <summary>
    /// Logs, but still returns the null reference when no instance is registered.
    /// </summary>
    public static DLCManager GetInstance()
    {
        if (!m_Instance)
        {
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCManager Singleton used before be awaken or after been destroyed");
        }

		return m_Instance;
    }
    void Awake()
    {

        // DontDestroyOnLoad only keeps root objects, so the object is detached from its parent
        // first.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);

        //single instance
        if (m_Instance == null)
        {
            m_Instance = this;
        }
        else
        {
            // A duplicate is not registered, but it still runs the rest of Awake.
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCMANAGER: Singleton already created");
        }

		
        m_ServerUrl = string.Empty;
		m_cryptoKey = Encoding.ASCII.GetBytes(CreateKey());
        m_State = EDLCState.IDLE;
        m_AssetFiles = new SortedDictionary<string, AssetTuple>();
        m_AssetNameToFileNames = new Dictionary<string, string>();
		m_AssetRootPath = Application.persistentDataPath + "/";
		m_AssetTablePath = m_AssetRootPath + "AssetTable.bin";

        if (!m_FacebookSDKInitialized)
        {
            m_FacebookSDKInitialized = true;
            // Update holds START_LOGIN until the FB.Init callback sets this back to true.
            m_CanContinueWithLogin = false; //false until we get confirmation from Facebook

            FB.Init(() =>
            {
                m_CanContinueWithLogin = true;
            }, OnFacebookHideUnity);
        }
    }

    void OnDestroy()
    {
        // LOGGED_IN and ERROR are the only resting states. Being destroyed in any other state
        // means work was cut off.
        if (m_State != EDLCState.LOGGED_IN && m_State != EDLCState.ERROR)
        {
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCMANAGER: destroying DLCManager while working");
        }
			
        m_Instance = null;
    }

    /// <summary>
    /// Player must exist before login can be reached. On the non-local path a cached table may
    /// already be complete. If it is not, Update in DOWNLOADING_ASSET finds m_ServerUrl empty and
    /// enlists anyway.
    /// </summary>
    public static void StartUp()
    {
        Player.CreateInstance();

        DLCManager dlcManager = DLCManager.GetInstance();
        dlcManager.LoadAssetFilesTable();
        if (ServerAPI.IsLocal)
        {
            dlcManager.EnlistAssets();
        }
        else
        {
            dlcManager.StartStateMachine();
        }
    }
	
	/// <summary>
	/// True only after CalculateHashAndSetFileNameDictionary has run for the current table.
	/// </summary>
	public bool HasDLCAsset(string a_AssetName)
	{
		string filename = GetAssetFileName(a_AssetName);
		
		return !String.IsNullOrEmpty(filename);
	}

    public void LoadAsset(string a_AssetName, Action<AssetBundle> OnFinished)
    {
        StartCoroutine(LoadAssetCoroutine(a_AssetName, OnFinished));
    }

    /// <summary>
    /// The CRC is checked again before loading. A mismatch deletes the file and clears its hash.
    /// Unknown or corrupt bundles are only logged, and OnFinished is never called for them.
    /// </summary>
    IEnumerator LoadAssetCoroutine(string a_AssetName, Action<AssetBundle> OnFinished)
    {
        string filename = GetAssetFileName(a_AssetName);
        if (!string.IsNullOrEmpty(filename) && CheckAssetBundle(filename))
        {
            string path = m_AssetRootPath + filename;
            using (FileStream stream = File.Open(path, FileMode.OpenOrCreate))
            {
                byte[] assetFile = new byte[(int)stream.Length];
                stream.Read(assetFile, 0, assetFile.Length);
                stream.Close();
                AssetBundleCreateRequest acr = AssetBundle.CreateFromMemory(assetFile);
                yield return acr;
                AssetBundle bundle = acr.assetBundle;
                OnFinished(bundle);
            }
        }
        else
        {
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, string.Format("DLCManager: tried to load an unknown assetbundle '{0}'", a_AssetName));
        }
    }

    /// <summary>
    /// With no empty hashes it goes straight to login. Otherwise the count of missing files is
    /// reported to OnDownloadStarted.
    /// </summary>
    void StartStateMachine()
    {
        int missingAssets = CountInvalid();
        if (missingAssets == 0)
        {
            CalculateHashAndSetFileNameDictionary();
            StartLogin();
        }
        else
        {
            StartDownloadAssets(missingAssets);
        }
    }

	
	/// <summary>
	/// Yields the 16-byte MD5 digest of the device id as a string, which Awake converts back into
	/// bytes for the table key.
	/// </summary>
	string CreateKey()
	{
		string deviceId = SystemInfo.deviceUniqueIdentifier;
        
		MD5 md5Hasher = new MD5CryptoServiceProvider();
		byte[] hashedBytes = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(deviceId));
		string returnValue = Encoding.ASCII.GetString(hashedBytes);
		
		return returnValue;
	}

    /// <summary>
    /// Reconciles the table with the server list. For example, a table holding a and b with a
    /// server list of b and c deletes a, adds c with an empty hash, and keeps b only if its file is
    /// still on disk. The table is then saved and the state machine restarts.
    /// </summary>
    void UpdateAssetFilesTable(List<string> a_Files)
    {
        // Keys are collected first because removing from a SortedDictionary during its foreach
        // would throw.
        List<string> toRemove = new List<string>();
        foreach(KeyValuePair<string, AssetTuple> entry in m_AssetFiles)
        {
            if (!a_Files.Contains(entry.Key))
            {
                toRemove.Add(entry.Key);
            }
        }

        foreach (string filename in toRemove)
        {
            m_AssetFiles.Remove(filename);
            if (IsInsideAssetRoot(filename))
            {
                string filePath = m_AssetRootPath + filename;
                File.Delete(filePath);
            }
        }

        foreach (string filename in a_Files)
        {
            // Names that resolve outside the asset folder are never added, so they are never
            // downloaded or written.
            if (!IsInsideAssetRoot(filename))
            {
                LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, string.Format("DLCManager: ignoring asset file '{0}' outside the asset folder", filename));
                continue;
            }

            if (m_AssetFiles.ContainsKey(filename))
            {
                if (!File.Exists(m_AssetRootPath + filename))
                {
                    m_AssetFiles[filename].hash = string.Empty;
                    m_AssetFiles[filename].mainAsset = string.Empty;
                }
            }
            else
            {
                AssetTuple assetTuple = new AssetTuple(string.Empty, string.Empty);
                m_AssetFiles.Add(filename, assetTuple);
            }
        }

        // Cleared so no lookup points at files that may change. It is rebuilt once every hash is
        // filled again.
        m_AssetNameToFileNames.Clear();
		SaveAssetFilesTable();
		StartStateMachine();
    }

    void LoadAssetFilesTable()
    {
        // Clearing first means a missing file is recreated by SaveAssetFilesTable as an empty
        // table.
        m_AssetFiles.Clear();

        bool exists = File.Exists(m_AssetTablePath);

        if (!exists)
        {
            exists = SaveAssetFilesTable();
        }

        if (exists)
        {
            try
            {
                using (FileStream stream = new FileStream(m_AssetTablePath, FileMode.OpenOrCreate))
                {
                    byte[] buffer = new byte[(int)stream.Length];
                    stream.Read(buffer, 0, buffer.Length);
                    stream.Close();

                    string content = string.Empty;
                    using (SymmetricKeyCryptographerAES cryptographer = new SymmetricKeyCryptographerAES(m_cryptoKey, cryptoTableInitializationVector))
                    {
                        byte[] decryptedContent = cryptographer.DecryptData(buffer);
                        content = Encoding.ASCII.GetString(decryptedContent);
                    }

                    // Each pass reads the first "[file,hash,mainAsset]" tuple and drops everything
                    // up to its ']'. For example, "[a,1f2e3d4c,Hero][b,,]" yields a → (1f2e3d4c,
                    // Hero) and b with both values empty. There is no escaping, so values must not
                    // contain ',', '[' or ']'.
                    while (content.IndexOf('[') != -1)
                    {
                        int startTupleSymbol = content.IndexOf('[');
                        int endTupleSymbol = content.IndexOf(']');
                        int firstSeparator = content.IndexOf(',');
                        int secondSeparator = content.IndexOf(',', firstSeparator + 1);
                        string filename = content.Substring(startTupleSymbol + 1, firstSeparator - startTupleSymbol - 1);
                        string hash = content.Substring(firstSeparator + 1, secondSeparator - firstSeparator - 1);
                        string mainAsset = content.Substring(secondSeparator + 1, endTupleSymbol - secondSeparator - 1);

                        if (IsInsideAssetRoot(filename))
                        {
                            AssetTuple value = new AssetTuple(hash, mainAsset);
                            m_AssetFiles.Add(filename, value);
                        }
                        content = content.Substring(endTupleSymbol + 1);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCManager: " + e.ToString());
                // On any read, decrypt or parse failure the table file is removed, so the next
                // load starts from an empty table.
                File.Delete(m_AssetTablePath);
                m_AssetFiles.Clear();
            }
        }
        else
        {
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCManager: Failed to write AssetFilesTable");
            m_AssetFiles.Clear();
        }
    }

    /// <summary>
    /// Writes the same bracket format in sorted key order, encrypted with the device key. It
    /// returns whatever TryWrite reports, and FileMode.Create truncates any previous table.
    /// </summary>
    bool SaveAssetFilesTable()
    {
        string content = string.Empty;
        foreach(KeyValuePair<string, AssetTuple> kvp in m_AssetFiles)
        {
            content += '[' + kvp.Key + ',' + kvp.Value.hash + ',' + kvp.Value.mainAsset + ']';
        }
        byte[] buffer = Encoding.ASCII.GetBytes(content);
        using (SymmetricKeyCryptographerAES cryptographer = new SymmetricKeyCryptographerAES(m_cryptoKey, cryptoTableInitializationVector))
        {
	        byte[] encryptedContent = cryptographer.EncryptData(buffer);
	        using (FileStream stream = new FileStream(m_AssetTablePath, FileMode.Create, FileAccess.Write))
	        {
                return stream.TryWrite(encryptedContent, 0, encryptedContent.Length);
	        }
       }
    }

    /// <summary>
    /// Every transition is logged with its old and new state.
    /// </summary>
    void SetState(EDLCState a_newState)
    {
        LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "DLCManager : SetState " + m_State + " -> " + a_newState);
        m_State = a_newState;
    }

    void StartDownloadAssets(int a_NumFilesToDownload)
    {
        SetState(EDLCState.DOWNLOADING_ASSET);

        if (OnDownloadStarted != null)
        {
            OnDownloadStarted(a_NumFilesToDownload);
        }
    }


    /// <summary>
    /// One step per frame. An empty server URL triggers enlisting, which leaves DOWNLOADING_ASSET
    /// so it is not repeated. When DownloadManager is idle, the first empty-hash file in sorted
    /// order is started. While it is busy, the halted or resumed handler fires on every frame, not
    /// just on change.
    /// </summary>
    void Update()
    {
        LogManager.Log(LogManager.LMLevel.VERBOSE, LogManager.LMContext.DLC_MANAGER, "DLCManager: updating");

        switch (m_State)
        {
        case EDLCState.DOWNLOADING_ASSET:
            if (string.IsNullOrEmpty(m_ServerUrl))
            {
                EnlistAssets();
            }
            else if (DownloadManager.IsIdle())
            {
                foreach (KeyValuePair<string, AssetTuple> entry in m_AssetFiles)
                {
                    if (string.IsNullOrEmpty(entry.Value.hash))
                    {
                        // The server URL is a base followed by the table key, and
                        // GetFilenameFromUrl later recovers the key from the text after the last
                        // '/'.
                        CheckForOrGetFile(m_ServerUrl + entry.Key);
                        // A file found on disk is processed at once, which sets PROCESSING_ASSET,
                        // so the next frame starts nothing new.
                        break; //just one is enough
                    }
                }
            }
            else
            {
                //Currently downloading
                if (DownloadManager.MakingProgress())
                {
                    if (OnDownloadProgressResumed != null)
                    {
                        OnDownloadProgressResumed();
                    }
                }
                else
                {
                    if (OnDownloadProgressHalted != null)
                    {
                        OnDownloadProgressHalted();
                    }
                }
            }
            break;
        case EDLCState.PROCESSING_ASSET:
            break;
        case EDLCState.ENLISTING_ASSETS:
            break;
        case EDLCState.START_LOGIN:
            if (m_CanContinueWithLogin)
            {
                SetState(EDLCState.LOGGING_IN);
                DoLogin();
            }
            break;
        case EDLCState.LOGGING_IN:
            LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "Logging in");
            break;
        default:
            break;
        }
    }
    /// <summary>
    /// The response supplies both the file list and the base URL. UpdateAssetFilesTable then
    /// restarts the state machine from the new list.
    /// </summary>
    void EnlistAssets()
    {
        SetState(EDLCState.ENLISTING_ASSETS);
        ServerAPI.Get().GetAssetFiles(delegate(List<string> a_Files, string a_ServerUrl)
        {
            m_ServerUrl = a_ServerUrl;
            UpdateAssetFilesTable(a_Files);
        });
    }

    void StartLogin()
    {
        // A repeat login also resets game data and unit creation and evicts every loaded asset
        // before START_LOGIN is set.
        if (m_State != EDLCState.IDLE) //state different to the first time we log in (most likely a session expiration)
        {
            GameData.ResetState();
            UnitCreator.ResetState();
            AssetManager.GetInstance().EvictAll();
        }
        LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "DLCManager: Start Logging Process");
        SetState(EDLCState.START_LOGIN);
    }

    /// <summary>
    /// Counts entries whose hash is null or empty, meaning files not yet verified.
    /// </summary>
    int CountInvalid()
    {
        int quantity = 0;
        foreach(KeyValuePair<string, AssetTuple> entry in m_AssetFiles)
        {
            if (string.IsNullOrEmpty(entry.Value.hash))
            {
                quantity++;
            }
        }
        return quantity;
    }

    /// <summary>
    /// The Facebook access token is sent only when it is allowed and a Facebook session exists.
    /// Otherwise null is passed. The result comes back through OnLoggedIn or OnErrorLogin.
    /// </summary>
    void DoLogin(bool a_AllowFacebook = true)
    {
        string sessionId = (a_AllowFacebook && FB.IsLoggedIn) ? FB.AccessToken : null;
        Player.Get().LogIn(sessionId, OnLoggedIn, OnErrorLogin);
    }

    void OnLoggedIn()
    {
        SetState(EDLCState.LOGGED_IN);
        if (OnFinish != null)
        {
            OnFinish();
        }
    }

    /// <summary>
    /// Checks one file per frame and stops at the first failure. CheckAssetBundle has already
    /// deleted a failing file and cleared its hash by then.
    /// </summary>
    IEnumerator CheckLocalFilesCRC(Action a_Success, Action a_Failure)
    {
        bool retval = true;
        foreach (KeyValuePair<string, AssetTuple> assetFile in m_AssetFiles)
        {
            string filename = assetFile.Key;
            retval = CheckAssetBundle(filename);
            if (!retval)
            {
                a_Failure();
                yield break;
            }
            yield return null;
        }
        a_Success();
    }

    /// <summary>
    /// Compares the lowercase hex CRC32 of the file on disk with the stored hash. A missing file
    /// only returns false. A mismatch also deletes the file, clears its hash and saves the table,
    /// so it is fetched again.
    /// </summary>
    bool CheckAssetBundle(string a_Filename)
    {
        string filename = m_AssetRootPath + a_Filename;
        bool retVal = true;
        if (!File.Exists(filename))
        {
            retVal = false;
        }
        else
        {

            string returnValue = string.Empty;
            using (FileStream stream = File.Open(filename, FileMode.OpenOrCreate))
            {
                using (Crc32 crc = new Crc32())
                {
                    byte[] computedHash = crc.ComputeHash(stream);
                    foreach (byte b in computedHash)
                    {
                        returnValue += b.ToString("x2").ToLower();
                    }
                }
            }
            if (returnValue != m_AssetFiles[a_Filename].hash)
            {
                File.Delete(filename);
                m_AssetFiles[a_Filename].hash = string.Empty;
                retVal = false;
                SaveAssetFilesTable();
            }
        }
        return retVal;
    }

    string GetAssetFileName(string a_AssetName)
    {
        string filename = string.Empty;
		// TryGetValue sets filename to null when the name is absent, so callers see null rather
		// than empty and test with IsNullOrEmpty.
		m_AssetNameToFileNames.TryGetValue(a_AssetName , out filename);
        return filename;
    }

    /// <summary>
    /// Raid, ban and unknown errors show a retry popup through DelayedPopup. A hash mismatch
    /// re-enlists the server list under the 5-second limit. The Facebook cases offer either logging
    /// out and retrying without a token, or retrying with one.
    /// </summary>
    void OnErrorLogin(ServerAPI.EErrorCode a_ErrorCode)
    {
        switch (a_ErrorCode)
        {
            case ServerAPI.EErrorCode.LoginFailedBecauseOfRaid:
            StartCoroutine(DelayedPopup(m_LogInFailedBecauseOfRaidTitleLabel, m_LogInFailedBecauseOfRaidLabel));
            break;
            case ServerAPI.EErrorCode.UserIsBanned:
            StartCoroutine(DelayedPopup(m_LogInFailedBecauseOfBanTitleLabel, m_LogInFailedBecauseOfBanLabel));
            break;
            case ServerAPI.EErrorCode.InvalidAssetFilesHash:
                if (VGTime.realtimeSinceStartup >= m_EnlistAssetsNextRefreshAllowedTime)
                {
                    m_EnlistAssetsNextRefreshAllowedTime = VGTime.realtimeSinceStartup + m_EnlistAssetsRefreshTime;
                    EnlistAssets();
                }
                else
                {
                    SetState(EDLCState.ERROR);
                    InvalidHashOnServerPopup();
                }
            break;
            case ServerAPI.EErrorCode.ClientStorageError:
                NoDiskStorageErrorPopup();
            break;
            case ServerAPI.EErrorCode.UnknownFacebookUserId:
                // Log Out clears the Facebook session and logs in without a token. Retry sends the
                // same login again.
                OkCancelPopup popup = ErrorUtils.CreateErrorRetryQuitPopup();
                popup.ActivateWithTitleNoBackAllowed("Label_UnknownFacebookUserTitle", "Label_UnknownFacebookUser", "Button_LogOut", "Button_Retry", () =>
                {
                    ErrorUtils.DestroyErrorPopup();
                    FB.Logout();
                    DoLogin(false);
                }, () =>
                {
                    ErrorUtils.DestroyErrorPopup();
                    DoLogin();
                }, true);
            break;
            case ServerAPI.EErrorCode.InvalidOrExpiredFacebookAccessToken:
                OkCancelPopup popup2 = ErrorUtils.CreateErrorRetryQuitPopup();
                popup2.ActivateWithTitleNoBackAllowed("Label_FacebookSessionExpiredTitle", "Label_FacebookSessionExpired", "Button_LogOut", "Button_Retry", () =>
                {
                    ErrorUtils.DestroyErrorPopup();
                    FB.Logout();
                    DoLogin(false);
                }, () =>
                {
                    ErrorUtils.DestroyErrorPopup();
                    // The session is renewed with public_profile, then login is retried whatever
                    // the result. Logging out after a denial makes DoLogin send a null token.
                    FB.Login("public_profile", result =>
                    {
                        if (!FB.IsLoggedIn) //user denied permissions!
                        {
                            FB.Logout();
                        }

                        DoLogin();
                    });
                }, true);
            break;
            default:
                StartCoroutine(DelayedPopup(m_GenericErrorTitleLabel, m_GenericErrorLabel));
            break;
        }
    }

    void InvalidHashOnServerPopup()
    {
        OkCancelPopup popup = ErrorUtils.CreateErrorQuitPopup();
        // Quit restarts the application rather than retrying, because this popup follows the ERROR
        // state.
        popup.ActivateWithTitle(m_InvalidHashTitleLabel, m_InvalidHashLabel, "Button_Quit", LoadLevelUtil.RestartApplication);
    }
	
	void InvalidFilenameOnServerPopup()
    {
        OkCancelPopup popup = ErrorUtils.CreateErrorQuitPopup();
        popup.ActivateWithTitle(m_FileNotPresentTitleLabel, m_FileNotPresentLabel, "Button_Quit", LoadLevelUtil.RestartApplication);
    }

    void NoDiskStorageErrorPopup()
    {
        ErrorUtils.ShowCriticalErrorQuitPopup(m_DeviceStorageErrorTitleLabel, m_DeviceStorageErrorLabel);
    }

    /// <summary>
    /// The first error popup is shown at once. Later ones wait 15 seconds, so pressing Retry
    /// repeatedly cannot hammer the server.
    /// </summary>
    IEnumerator DelayedPopup(string a_PopupTitle, string a_PopupLabel)
    {
        if (!m_FirstRetry)
        {
            yield return new WaitForSeconds(m_RetryDelayInSeconds);
        }

        m_FirstRetry = false;
        ErrorPopup(a_PopupTitle, a_PopupLabel);
    }

    /// <summary>
    /// Waits a single frame before showing the popup.
    /// </summary>
    IEnumerator OneFrameDelayErrorPopup(string a_PopupTitle, string a_PopupLabel)
    {
        yield return null;
        ErrorPopup(a_PopupTitle, a_PopupLabel);
    }

    void ErrorPopup(string a_PopupTitle, string a_PopupLabel)
    {
        OkCancelPopup popup = ErrorUtils.CreateErrorQuitPopup();
        // The button is labelled Retry, and OnErrorOk closes the popup and logs in again.
        popup.ActivateWithTitle(a_PopupTitle, a_PopupLabel, "Button_Retry", OnErrorOk);
    }

    void OnErrorOk()
    {
        ErrorUtils.DestroyErrorPopup();
        DoLogin();
    }

    bool AllHashFilled()
    {
        return CountInvalid() == 0;
    }

    /// <summary>
    /// A file already on disk but missing from the table's hash is reused. Its hash is computed
    /// directly because, unlike a download, it carries no header to check against.
    /// </summary>
    void CheckForOrGetFile(string a_URL)
    {
        string urlfilename = GetFilenameFromUrl(a_URL);
        string filename = GetFilePathFromFilename(urlfilename);

        bool onDisk = false;
        if (File.Exists(filename))
        {
            try
            {
                byte[] buffer = File.ReadAllBytes(filename);
                ProcessFile(urlfilename, buffer, GetHash(buffer));
                onDisk = true;
            }
            catch (Exception)
            {
                // Deleting would lead to validation of a currently downloading file
            }
        }

        if (!onDisk)
        {
            // Reached when the file is absent or could not be read.
            DownloadAndSave(a_URL);
        }
    }

    /// <summary>
    /// StartCoroutine runs CalcName only up to its first yield, so the hash below is set before
    /// OnBundleProcessed runs. PROCESSING_ASSET stops Update from starting another file meanwhile.
    /// </summary>
    void ProcessFile(string a_filename, byte[] a_fileBytes, string a_hash)
    {
        m_AssetFiles[a_filename].mainAsset = string.Empty;
        SetState(EDLCState.PROCESSING_ASSET);
        StartCoroutine(CalcName(a_fileBytes, a_filename, OnBundleProcessed));

        m_AssetFiles[a_filename].hash = a_hash;

        if (OnFileDownloaded != null)
        {
            ++FilesProcessed;
            OnFileDownloaded(FilesProcessed);
        }
    }

    void DownloadAndSave(string sURL)
    {
        try
        {
            // The outcome arrives in DownloadAndSaveCallback. If starting the download throws, the
            // state stays DOWNLOADING_ASSET.
            DownloadManager.Download(sURL, DownloadAndSaveCallback);
        }
        catch (Exception e)
        {
            LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DLC_MANAGER, "DLCManager: " + e.ToString());
        }
    }

    string GetFilenameFromUrl(string a_Url)
    {
        // For "dlc/a.bundle" this gives "a.bundle". With no '/', LastIndexOf returns -1, so the
        // whole string is returned.
        return a_Url.Substring(a_Url.LastIndexOf('/') + 1);
    }

    string GetFilePathFromFilename(string a_filename)
    {
        return m_AssetRootPath + a_filename;
    }

    /// <summary>
    /// Both paths are resolved to full form, and the file must lie strictly below the root.
    /// "a.bundle" passes, while "../x", a rooted path, an empty name and the root itself fail. Any
    /// exception from path resolution also counts as outside.
    /// </summary>
    private bool IsInsideAssetRoot(string a_Filename)
    {
        if (string.IsNullOrEmpty(a_Filename))
        {
            return false;
        }
        try
        {
            string root = Path.GetFullPath(m_AssetRootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(m_AssetRootPath, a_Filename));
            return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }

    void DownloadAndSaveCallback(WWW a_WWW)
    {
        // Only a 404 or FileNotFound re-enlists or ends in ERROR. Any other error just logs, and
        // the state stays DOWNLOADING_ASSET so the same file is tried again once DownloadManager
        // is idle.
        if (a_WWW.error != null)
        {
            Debug.Log("DLCManager: " + a_WWW.error);
            if (a_WWW.error.Contains("404") || a_WWW.error.Contains ("FileNotFound"))
            {
                if (VGTime.realtimeSinceStartup >= m_EnlistAssetsNextRefreshAllowedTime)
                {
                    m_EnlistAssetsNextRefreshAllowedTime = VGTime.realtimeSinceStartup + m_EnlistAssetsRefreshTime;
                    EnlistAssets();
                }
                else
                {
                    SetState(EDLCState.ERROR);
                    InvalidFilenameOnServerPopup();
                }
            }
        }
        else if (a_WWW.bytes.Length >= HEADER_SIZE)
        {
            string filename = GetFilenameFromUrl(a_WWW.url);
            bool errorInFile = false;
            string computedHash = string.Empty;
            byte[] decrypted = null;

            errorInFile = HashCheckForErrors(a_WWW.bytes, filename, out computedHash, out decrypted);

            if (errorInFile)
            {
                LogManager.Log(LogManager.LMLevel.WARNING, LogManager.LMContext.DLC_MANAGER, "DLCManager: CRC error on download " + filename);
            }
            else if (decrypted != null && IsInsideAssetRoot(filename))
            {
                string path = GetFilePathFromFilename(filename);

                bool written;
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    written = stream.TryWrite(decrypted, 0, decrypted.Length);
                }
                if (!written)
                {
                    // A partly written file would be taken as whole by CheckForOrGetFile on the next start.
                    File.Delete(path);
                    NoDiskStorageErrorPopup();
                    SetState(EDLCState.ERROR);
                    return;
                }

                ProcessFile(filename, decrypted, computedHash);
            }
        }
    }
	
	/// <summary>
	/// Splits off the 4-byte header, decrypts the rest with the DLCConstants key and IV, then
	/// compares the CRC32 of the plaintext byte by byte with the header. It returns true on a
	/// mismatch. a_hash is complete lowercase hex only when all four bytes match. For example, a
	/// header of 1f 2e 3d 4c with a matching CRC gives "1f2e3d4c".
	/// </summary>
	bool HashCheckForErrors(byte[] a_file, string filename,out string a_hash, out byte[] a_decrypted)
	{
		bool retval = false;
		a_hash = String.Empty;
		byte[] serverHash = new byte[HEADER_SIZE];
		using (MemoryStream stream = new MemoryStream(a_file))
		{
			stream.Read(serverHash, 0, HEADER_SIZE);
		}
		
		// ToArray on this stream copies only the bytes after the header.
		using (MemoryStream stream = new MemoryStream(a_file, HEADER_SIZE, a_file.Length - HEADER_SIZE))
		{
			System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
			
			using (SymmetricKeyCryptographerAES cryptographer = new SymmetricKeyCryptographerAES(DLCConstants.CryptoKey, DLCConstants.CryptoIV))
			{
				stopwatch.Start();
				a_decrypted = cryptographer.DecryptData(stream.ToArray());
				stopwatch.Stop();
			}
			
			LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "DLCManager: Decrypt " + filename + " took "+stopwatch.ElapsedMilliseconds +" ms");
			
			using (Crc32 crc32 = new Crc32())
			{
				byte[] computedHash = crc32.ComputeHash(a_decrypted);
				
				for (int i = 0; i < computedHash.Length; i++)
				{
					if (serverHash[i] != computedHash[i])
					{
						retval = true;
						break;
					}
			
					a_hash += computedHash[i].ToString("x2").ToLower();
				}
			}
		}
		
		return retval;
	}

    /// <summary>
    /// Uses the same lowercase hex form as HashCheckForErrors and CheckAssetBundle, so stored and
    /// computed hashes compare as plain strings.
    /// </summary>
    string GetHash(byte[] a_decrypted)
    {
        string hash = string.Empty;
        using (Crc32 crc32 = new Crc32())
        {
            byte[] computedHash = crc32.ComputeHash(a_decrypted);

            for (int i = 0; i < computedHash.Length; i++)
            {
                hash += computedHash[i].ToString("x2").ToLower();
            }
        }
        return hash;
    }

    /// <summary>
    /// Runs after each bundle. When no hash is empty, the table is saved, the lookup and server
    /// digest are built, and login starts before OnDownloadEnded fires. Otherwise the state returns
    /// to DOWNLOADING_ASSET and Update fetches the next file.
    /// </summary>
    void OnBundleProcessed(string a_Filename)
    {
        if (AllHashFilled())
        {
            LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "##################### Processing bundle " + a_Filename);
            SaveAssetFilesTable();
            CalculateHashAndSetFileNameDictionary();
            StartLogin();

            if (OnDownloadEnded != null)
            {
                OnDownloadEnded();
            }
        }
        else
        {
            SetState(EDLCState.DOWNLOADING_ASSET);
        }
    }

    IEnumerator CalcName(byte[] a_Array, string a_Filename, Action<string> OnFinished)
    {
        // Loads the bundle only to read its main asset name. Unload(true) then frees the bundle
        // along with its loaded objects.
        var acr = AssetBundle.CreateFromMemory(a_Array);
        yield return acr;
        var bundle = acr.assetBundle;

        if (bundle != null)
        {
            m_AssetFiles[a_Filename].mainAsset = bundle.mainAsset.name;
            bundle.Unload(true);
        }
        // Called even when the bundle failed to load, leaving mainAsset empty, so the download
        // sequence still moves on.
        OnFinished(a_Filename);
    }

    /// <summary>
    /// Concatenates every hash in sorted key order, takes the MD5 of the result as 32 lowercase hex
    /// characters, and hands it to ServerAPI. If two files share a main asset name, the later file
    /// in sorted order wins the lookup.
    /// </summary>
    void CalculateHashAndSetFileNameDictionary()
    {
        string hash = string.Empty;
        m_AssetNameToFileNames.Clear();
        foreach (KeyValuePair<string, AssetTuple> kvp in m_AssetFiles)
        {
            hash += kvp.Value.hash;
            string assetName = kvp.Value.mainAsset;
            m_AssetNameToFileNames[assetName] = kvp.Key;
        }

        using (MD5 md5Hasher = new MD5CryptoServiceProvider())
        {
            byte[] hashedBytes = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(hash));

            string returnValue = string.Empty;
            for (int i = 0; i < hashedBytes.Length; i++)
            {
                returnValue += hashedBytes[i].ToString("x2").ToLower();
            }
            LogManager.Log(LogManager.LMLevel.INFORMATION, LogManager.LMContext.DLC_MANAGER, "DLCManager: Hash " + returnValue);
            ServerAPI.Get().SetHashCode(returnValue);
        }
    }

    /// <summary>
    /// Passed to FB.Init as its visibility callback, and it ignores the value.
    /// </summary>
    private void OnFacebookHideUnity(bool a_IsGameShown)
    {
        // Do nothing
    }
}

/// <summary>
/// Packs district attack info into one int as three 2-bit fields: power plant at offset 0, foundry
/// at offset 2 and route at offset 4. Each field holds values 0 to 3. For example, 1, 2 and 3 give
/// 1 + (2&lt;&lt;2) + (3&lt;&lt;4) = 57.
/// </summary>
public class DistrictAttackInfoBitField
{
    #region BIT FIELD SIZES

    private const int bitSizeBuildingState = 2;
    private const int bitSizeRoute = 2;

    #endregion

    #region BIT FIELD OFFSETS

    private const int bitOffsetPowerPlant = 0;
    private const int bitOffsetFoundry = 2;
    private const int bitOffsetRouteTaken = 4;

    #endregion

    /// <summary>
    /// Every member is static, so instances carry no state.
    /// </summary>
    public DistrictAttackInfoBitField()
    {
        //Do nothing;
    }

    public static DistrictAttackInfo.EBuildingState ReadPowerPlantState(int a_BitField)
    {
        return (DistrictAttackInfo.EBuildingState)BitwiseHelpers.GetBitPackValueInBitRange(a_BitField, bitOffsetPowerPlant, bitSizeBuildingState);
    }

    public static int WritePowerPlantState(int a_BitField, DistrictAttackInfo.EBuildingState a_BuildingState)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(a_BitField, bitOffsetPowerPlant, bitSizeBuildingState, (int)a_BuildingState);
    }

    public static DistrictAttackInfo.EBuildingState ReadFoundryState(int a_BitField)
    {
        return (DistrictAttackInfo.EBuildingState)BitwiseHelpers.GetBitPackValueInBitRange(a_BitField, bitOffsetFoundry, bitSizeBuildingState);
    }

    public static int WriteFoundryState(int a_BitField, DistrictAttackInfo.EBuildingState a_BuildingState)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(a_BitField, bitOffsetFoundry, bitSizeBuildingState, (int)a_BuildingState);
    }

    public static DistrictAttackInfo.ERoute ReadRouteTaken(int a_BitField)
    {
        return (DistrictAttackInfo.ERoute)BitwiseHelpers.GetBitPackValueInBitRange(a_BitField, bitOffsetRouteTaken, bitSizeRoute);
    }

    public static int WriteRouteTaken(int a_BitField, DistrictAttackInfo.ERoute a_Route)
    {
        return BitwiseHelpers.SetBitPackValueInBitRange(a_BitField, bitOffsetRouteTaken, bitSizeRoute, (int)a_Route);
    }

    /// <summary>
    /// Starts from zero and writes each field in turn. The ranges do not overlap, so the order of
    /// the writes does not change the result.
    /// </summary>
    public static int CreateBitField(DistrictAttackInfo.EBuildingState a_PowerPlantState, DistrictAttackInfo.EBuildingState a_FoundryState, DistrictAttackInfo.ERoute a_RouteTaken)
    {
        int bitField = 0;

        bitField = WritePowerPlantState(bitField, a_PowerPlantState);
        bitField = WriteFoundryState(bitField, a_FoundryState);
        bitField = WriteRouteTaken(bitField, a_RouteTaken);

        return bitField;
    }
}
