/*
 * Client for the game's remote server. Almost every call builds a JSON dictionary, posts it
 * through the one ASFRequestHandler, and turns the typed reply into game objects for the caller's
 * callbacks. Login is a chain of nested callbacks: it reads the stored client record, creates a
 * client if there is none, signs an interim token, decrypts the session secret and opens a
 * session, then loads game data and the player record. Calls sent with an operation index treat
 * OperationAlreadyProcessed as success. They rebuild the lost reply by fetching the player again
 * with GetUserForSync and comparing it with the local Player data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class RemoteServerAPI : ServerAPI
{
    #region Constants

    /// <summary>
    /// Joined to the server URI in the constructor to form the base Uri the request handler is
    /// built with; every route string below is posted through that handler.
    /// </summary>
    const string s_ServicePath = "GunstormService.svc/";

    /// <summary>
    /// Sent as "Version" in every input built by CreateGenericInput and returned by the Version
    /// property.
    /// </summary>
    const int m_ClientVersion = 267128;

    /// <summary>
    /// Key for the SHA-1 request signatures made in GenerateInterimTokenInput and
    /// GetClientChallengeInput, before any session exists.
    /// </summary>
    readonly byte[] s_ClientSignatureKey =
    {
        0x00,
        0x00,
        0x00,
        0x00,
        0x00,
        0x00,
        0x00,
        0x00,
    };

    /// <summary>
    /// Layout of the RSA-decrypted session secret: bytes 0-19 are the session key, 20-51 the
    /// AES-256 key and 52-67 the AES IV, for 20 + 32 + 16 = 68 bytes in all.
    /// </summary>
    const int SessionKeyLength = 20;
    const int SessionAES256KeyLength = 32;
    const int SessionAES256IVLength = 16;

    const int SessionKeyOffset = 0;
    /// <summary>
    /// Each offset is the previous offset plus the previous length, so changing one length moves
    /// every later slice; here the AES key starts at 0 + 20 = 20 and the IV at 20 + 32 = 52.
    /// </summary>
    const int SessionAES256KeyOffset = SessionKeyOffset + SessionKeyLength;
    const int SessionAES256IVOffset = SessionAES256KeyOffset + SessionAES256KeyLength;

    #endregion

    #region Members

    /// <summary>
    /// Raw URI as passed in; only the URI property reads it, while requests use the Uri given to
    /// the handler in the constructor.
    /// </summary>
    string m_ServerURI = string.Empty;
    /// <summary>
    /// Storage key for this server's client record, also exposed as ServerID.
    /// </summary>
    string m_ServerURIHash = string.Empty;
    /// <summary>
    /// Null until InitialiseAnalytics fetches the experiments; until then "Experiments" is sent as
    /// null in session inputs and in GetAssetFiles. Once set it is kept for the rest of the
    /// object's life.
    /// </summary>
    Dictionary<string, string> m_AnalyticsExperiments = null;
    /// <summary>
    /// The single channel for every request; the session is opened on it by LoginClient and ended
    /// by LogOut or a failed session login.
    /// </summary>
    ASFRequestHandler m_RequestWrapper = null;
    /// <summary>
    /// Client RSA private key, restored from stored client data in LoginPlayer or generated in
    /// CreateClient; LoginClient uses it both to sign the login request and to decrypt the session
    /// secret.
    /// </summary>
    System.Security.Cryptography.RSAParameters m_RSAParameters;
    /// <summary>
    /// Sent as "Hash" in every session input; replies rejecting it with InvalidAssetFilesHash end
    /// in a restart error.
    /// </summary>
    string m_AssetFilesHash = string.Empty;
    /// <summary>
    /// Persisted per ServerID through ClientStorage; holds the client ID, the RSA key and the
    /// analytics user ID and flag, and is rewritten whenever any of these change.
    /// </summary>
    ClientData m_ClientData = new ClientData();
    /// <summary>
    /// Supplied from outside; reply handlers call it without a null check to refresh news and
    /// energy.
    /// </summary>
    PlayerUpdateCache m_PlayerUpdateCache = null;
    /// <summary>
    /// Null until LoginClient decrypts a session secret; CreateFacebookAccessTokenInput encrypts
    /// with this key and the IV below, so Facebook calls need a completed client login first.
    /// </summary>
    byte[] m_SessionAES256Key = null;
    byte[] m_SessionAES256IV = null;

    #endregion

    #region UnityComponent

    /// <summary>
    /// Only stores state and builds the request handler; nothing is sent until a caller starts
    /// login.
    /// </summary>
    public RemoteServerAPI(string a_URI, string a_ServerIdentifier)
    {
        m_ServerURI = a_URI;
        // The server identifier's hash (MD5, stable across runs), taken as an unsigned number, names
        // this server's client storage record.
        m_ServerURIHash = BitConverter.ToUInt32(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(a_ServerIdentifier)), 0).ToString();
        // Replies are decoded by the LitJSON codec, which fills the result types below by member
        // name, so their field names must match the reply keys.
        m_RequestWrapper = new ASFRequestHandler(new LitJSONCodec(), new Uri(a_URI + s_ServicePath));
    }

    /// <summary>
    /// Stops and clears the handler's pending requests when the component goes away.
    /// </summary>
    protected override void OnDestroy()
    {
        if (m_RequestWrapper != null)
        {
            m_RequestWrapper.StopAndClearAllRequests();
        }
    }

    public override bool IsLocalServer()
    {
        return false;
    }

    #endregion

    #region Properties

    public string URI
    {
        get
        {
            return m_ServerURI;
        }
    }

    /// <summary>
    /// The hash computed from the server identifier in the constructor, used as the ClientStorage
    /// key for this server.
    /// </summary>
    public override string ServerID
    {
        get
        {
            return m_ServerURIHash;
        }
    }

    public override int Version
    {
        get { return m_ClientVersion; }
    }

    #endregion

    #region ServerAPI Methods

    /// <summary>
    /// Must be set before any call whose reply refreshes news or energy, because those handlers
    /// dereference the cache directly.
    /// </summary>
    public override void SetPlayerUpdateCache(PlayerUpdateCache a_Cache)
    {
        m_PlayerUpdateCache = a_Cache;
    }

    /// <summary>
    /// Stored and sent as "Hash" with every later session request.
    /// </summary>
    public override void SetHashCode(string a_AssetfilesHash)
    {
        m_AssetFilesHash = a_AssetfilesHash;
    }

    struct GetAssetFilesResult
    {
        public string BaseURL;
        public string[] Files;
    }

    /// <summary>
    /// Posted without a session, so it can run before login; there is no error handler and
    /// connection errors use RetryRestart. The callback gets the file list and the base URL they
    /// are relative to.
    /// </summary>
    public override void GetAssetFiles(Action<List<string>, string> a_Success)
    {
        Dictionary<string, object> input = CreateGenericInput();
        // Experiments are sent as they stand, which is null if analytics has not been initialised
        // yet.
        input.Add("Experiments", m_AnalyticsExperiments);

        m_RequestWrapper.PostJSON<GetAssetFilesResult>
            ("Client/GetAssetFiles", (result) => {
                a_Success(new List<string>(result.Files), result.BaseURL);
            }, null, ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input);
    }


    /// <summary>
    /// Entry point of the login chain; the caller's callback receives the player data and login
    /// time only after client creation or analytics, client login, session login, game data load
    /// and GetUser have all completed.
    /// </summary>
    public override void LoginPlayer(string a_FacebookAccessToken, Action<PlayerData, DateTime> a_Callback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
    {

        // Clears the key and client data first, so nothing from an earlier login leaks into this
        // one if the stored read fails.
        m_RSAParameters = default(System.Security.Cryptography.RSAParameters);
        m_ClientData.Reset();

        ClientStorage.CheckKeychainStatus("KeychainTestString", m_ClientData.ToByteArray());

        // On success the out parameter replaces m_ClientData with the stored record and the RSA
        // key is rebuilt from it.
        ClientStorage.ReadStatus status = ClientStorage.Read<ClientData>(ServerID, out m_ClientData);
        if (status == ClientStorage.ReadStatus.Succeeded)
        {
            m_RSAParameters = m_ClientData.rsaKey.CreateRSAParameters();
        }
        else
        {
            // Only NotFound is recoverable: the freshly reset data is written as the new record.
            // Any other read status, or a failed write, reports ClientStorageError and returns
            // without sending a request.
            bool storageError = true;
            if (status == ClientStorage.ReadStatus.NotFound)
            {
                if (ClientStorage.Write<ClientData>(ServerID, m_ClientData))
                {
                    storageError = false;
                }
            }
            if (storageError)
            {
                if (a_ErrorCallback != null)
                {
                    a_ErrorCallback(EErrorCode.ClientStorageError);
                }

                return;
            }
        }

        // Wraps the caller's error callback: every server error except ClientVersionMismatch is
        // accepted and passed on by reason. ClientVersionMismatch is left unaccepted, and with a
        // null caller callback nothing is accepted.
        ServerErrorHandler errorCallback = (a_ServerError) =>
        {
            if (a_ErrorCallback != null && a_ServerError.Reason != EErrorCode.ClientVersionMismatch)
            {
                a_ServerError.Accept();
                a_ErrorCallback(a_ServerError.Reason);
            }
        };

        // A record without a client ID, including the one just written after NotFound, means this
        // device has not yet registered with this server.
        var isNewUser = !m_ClientData.HasClientID();
        Action loginUser = () => LoginUser(isNewUser, a_FacebookAccessToken, a_Callback, errorCallback);

        if (isNewUser)
        {
            // CreateClient generates the key pair, registers, stores the returned client ID and
            // only then runs the same login.
            CreateClient(loginUser, errorCallback);
        }
        else
        {
            // A known client first initialises analytics from the stored analytics ID, which also
            // fetches experiments so they are sent with the login requests.
            InitialiseAnalytics(loginUser);
        }
    }

    public override void LinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
    {
        // Encrypts the token with the session AES key and adds an operation index.
        Dictionary<string, object> input = CreateFacebookAccessTokenInput(a_FacebookAccessToken, true);

        m_RequestWrapper.PostJSONSessionRequest("Session/LinkFacebook", a_Success,
            (a_ServerError) =>
            {
                // OperationAlreadyProcessed counts as success and calls a_Success;
                // IncompatibleParameters goes to the error callback; any other reason stays
                // unaccepted.
                if (!AcceptAlreadyProcessedOperation(a_ServerError, a_Success))
                {
                    if (a_ServerError.Reason == ServerAPI.EErrorCode.IncompatibleParameters)
                    {
                        a_ServerError.Accept();
                        a_ErrorCallback(a_ServerError.Reason);
                    }
                }
            }, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    public override void UnlinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
    {
        // Sends the same encrypted-token input as LinkFacebook, with the same error rules.
        Dictionary<string, object> input = CreateFacebookAccessTokenInput(a_FacebookAccessToken, true);

        m_RequestWrapper.PostJSONSessionRequest("Session/UnlinkFacebook", a_Success,
            (a_ServerError) =>
            {
                if (!AcceptAlreadyProcessedOperation(a_ServerError, a_Success))
                {
                    if (a_ServerError.Reason == ServerAPI.EErrorCode.IncompatibleParameters)
                    {
                        a_ServerError.Accept();
                        a_ErrorCallback(a_ServerError.Reason);
                    }
                }
            }, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    public override void SetDisabledNotifications(Player a_Player)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();
        // The disabled-notification flags are sent as a long.
        input.Add("DN", (long)a_Player.Data.m_DisabledNotifications);

        // Nothing is reported back: there is no success callback, the Continue action is used, and
        // connection errors are accepted so they are dropped silently.
        m_RequestWrapper.PostJSONSessionRequest
            ("Session/SetDisabledNotifications", null, 
            (a_ServerError) =>
            {
                if (a_ServerError.IsConnectionError())
                {
                    a_ServerError.Accept();
                }
            }, ASFRequestHandler.EConnectionErrorAction.Continue, input);
    }

    public override void LogOut()
    {
        // Only the handler's session ends; the stored client record stays, so the next LoginPlayer
        // reuses the same client ID and key.
        m_RequestWrapper.EndSession();
    }

    #endregion

    #region ServerAPI Player Methods

    public override void Rename(string a_Name, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // Plain session input without an operation index, so there is no already-processed
        // handling here.
        Dictionary<string, object> input = CreateGenericSessionInput();
        input.Add("Name", a_Name);
        m_RequestWrapper.PostJSONSessionRequest<GenericChallengeUpdatesResult>
            ("Session/Rename", (result) => { a_Success(result.CU); }, 
            (a_ServerError) =>
            {
                // Only the two name errors reach a_Failure; other errors are left unaccepted.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.NameAlreadyUsed
                    || a_ServerError.Reason == ServerAPI.EErrorCode.NameIsProfane)
                {
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    /// <summary>
    /// Debug calls share one shape: session input with one amount, RetryCancel and no error
    /// handler, so a_Success is the only callback they can reach.
    /// </summary>
    public override void DebugAddCredits(int a_Amount, Action a_Success)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();
        input.Add("Credits", a_Amount);

        m_RequestWrapper.PostJSONSessionRequest("Debug/AddCredits", a_Success, 
            null, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    public override void DebugAddCoins(int a_Amount, Action a_Success)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();
        input.Add("Coins", a_Amount);

        m_RequestWrapper.PostJSONSessionRequest("Debug/AddCoins", a_Success, 
            null, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    public override void DebugAddRank(int a_Amount, Action a_Success)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();
        input.Add("Rank", a_Amount);

        m_RequestWrapper.PostJSONSessionRequest("Debug/AddRank", a_Success, 
            null, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    /// <summary>
    /// Same shape as the debug add calls but with no amount.
    /// </summary>
    public override void DebugResetAllChallenges(Action a_Success)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();

        m_RequestWrapper.PostJSONSessionRequest("Debug/ResetChallenges", a_Success, 
            null, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    public override void DebugCompleteAllChallenges(Action a_Success)
    {
        Dictionary<string, object> input = CreateGenericSessionInput();

        m_RequestWrapper.PostJSONSessionRequest("Debug/FillChallenges", a_Success, 
            null, ASFRequestHandler.EConnectionErrorAction.RetryCancel, input);
    }

    /// <summary>
    /// Forwards to the request handler.
    /// </summary>
    public override void AddBlockToRequestQueue()
    {
        m_RequestWrapper.AddBlockToRequestQueue();
    }

    /// <summary>
    /// Gifts and Names are parallel arrays: Names[i] is the sender of Gifts[i].
    /// </summary>
    struct GetNewsResult
    {
        public bool News;
        public RewardResult[] Daily;
        public RewardResult[] Gifts;
        public string[] Names;
        public int Invites;
        public EmbeddedAllyInfo[] Allies;
        public ChallengeUpdates CU;
    }

    /// <summary>
    /// Classes rather than structs so the reply types below can inherit News and CU.
    /// </summary>
    class GenericResult
    {
        public bool News;
    }

    class GenericChallengeUpdatesResult : GenericResult
    {
        public ChallengeUpdates CU;
    }

    public override void GetNews(int[] a_FreeUnitIndices, Action<GetNewsData> a_Callback, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // Operation input: an OP index is added, which is why OperationAlreadyProcessed is handled
        // below.
        var input = CreateGenericOperationInput();
        input.Add("FreeIndexes", a_FreeUnitIndices);

        m_RequestWrapper.PostJSONSessionRequest<GetNewsResult>("Session/GetNews",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                // One cursor into a_FreeUnitIndices shared across daily rewards and gifts, so each
                // unit reward takes the next free slot in reply order; with slots {4, 9}, a daily
                // unit gets slot 4 and a gifted unit slot 9.
                var currentFreeUnitPosition = 0;

                var newsData = new GetNewsData();
                if (a_Result.Daily != null)
                {
                    ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Daily);
                    foreach (var reward in a_Result.Daily)
                    {
                        newsData.m_DailyItems.Add(GetItemFromReward(reward, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource));
                    }
                }

                if (a_Result.Gifts != null)
                {
                    // Indexes Names with the gift index, relying on the two arrays being the same
                    // length.
                    for (int i = 0; i != a_Result.Gifts.Length; ++i)
                    {
                        string allyName = a_Result.Names[i];

                        // The ally name is used as both arguments of the gift source.
                        ItemSourceGift itemSource = new ItemSourceGift(allyName, allyName);
                        newsData.m_AllyGifts.Add(GetItemFromReward(a_Result.Gifts[i], a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource));
                    }
                }

                if (a_Result.Allies != null)
                {
                    // Allies are converted only when present; otherwise m_NewAllies keeps whatever
                    // GetNewsData starts with.
                    ProcessEmbeddedAllyInfos(a_Result.Allies, out newsData.m_NewAllies);
                }

                newsData.m_NewInvites = a_Result.Invites;
                newsData.m_ChallengeUpdates = a_Result.CU;

                a_Callback(newsData);
            },
            (a_Error) =>
            {
                // GiftQueueInUse is reported directly; it is checked before the already-processed
                // case.
                if (a_Error.Reason == EErrorCode.GiftQueueInUse)
                {
                    a_Error.Accept();
                    a_Failure(a_Error.Reason);
                }
                else if (AcceptAlreadyProcessedOperation(a_Error))
                {
                    var player = Player.Get();
                    var playerData = player.Data;
                    var loginUTC = player.LoginUTC;
                    GetUserForSync(playerData.m_UserId, loginUTC,
                        (syncedPlayerData, energySeconds, news) =>
                        {
                            m_PlayerUpdateCache.UpdateNews(news);
                            m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                            GetNewsData returnData = new GetNewsData();

                            ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Daily);
                            var currencyRewards = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource);
                            var unitRewards = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                            returnData.m_DailyItems.AddRange(currencyRewards);
                            returnData.m_DailyItems.AddRange(unitRewards);

                            returnData.m_NewInvites = 0;
                            returnData.m_NewAllies = new List<Ally>();

                            a_Callback(returnData);
                        });
                }
                else
                {
                    // Any other error reaches a_Failure only if its retry was cancelled.
                    AcceptCancel(a_Error, () =>
                        {
                            a_Failure(a_Error.Reason);
                        });
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    /// <summary>
    /// Shared tail of replies that can change rank: Reward is the coin reward for ranking up and
    /// feeds the third RankUpData argument.
    /// </summary>
    class SessionRankUpResult
    {
        public int Rank;
        public int Reward;
        public int Xp;
        public int EnergySeconds;
    }

    sealed class ClaimChallengeRewardsResult : SessionRankUpResult
    {
        public bool News;
        public ChallengeUpdates CU;
        public RewardResult[] Rewards;
        /// <summary>
        /// Challenge indices the server processed, exposed through ProcessedClaims.
        /// </summary>
        public int[] C;
        public int[] ProcessedClaims { get { return C; } }
    }

    public override void ClaimChallengeRewards(int[] a_ChallengeIndices, int[] a_FreeUnitIndices, Action<List<ItemContent>, RankUpData, int[], ChallengeUpdates> a_Success)
    {
        // Operation input carrying the challenge indices to claim and the free unit slots for any
        // unit rewards.
        var input = CreateGenericOperationInput();
        input.Add("Challenges", a_ChallengeIndices);
        input.Add("FreeIndexes", a_FreeUnitIndices);

        m_RequestWrapper.PostJSONSessionRequest<ClaimChallengeRewardsResult>("Session/Claim",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySeconds);

                // Unit rewards take free slots in reply order through this cursor.
                var currentFreeUnitPosition = 0;
                var items = new List<ItemContent>();
                if (a_Result.Rewards != null)
                {
                    ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Challenge);
                    foreach (var reward in a_Result.Rewards)
                    {
                        items.Add(GetItemFromReward(reward, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource));
                    }
                }

                var rankUp = new RankUpData(a_Result.Rank, a_Result.Xp, a_Result.Reward);

                a_Success(items, rankUp, a_Result.ProcessedClaims, a_Result.CU);
            },
            (a_Error) =>
            {
                // Already processed: rewards, rank change and claimed challenges are rebuilt from
                // the difference between the local player data and a fresh server copy. Errors
                // other than OperationAlreadyProcessed are left unaccepted.
                if (AcceptAlreadyProcessedOperation(a_Error))
                {
                    var player = Player.Get();
                    var playerData = player.Data;
                    var loginUTC = player.LoginUTC;
                    GetUserForSync(playerData.m_UserId, loginUTC,
                        (syncedPlayerData, energySeconds, news) =>
                        {
                            m_PlayerUpdateCache.UpdateNews(news);
                            // Read before UpdateEnergy overwrites it, because the fuel fallback
                            // below compares old and new energy.
                            var oldEnergy = m_PlayerUpdateCache.GetEnergySeconds();
                            m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                            // Coins gained count as the rank-up reward only when the rank rose;
                            // otherwise rewardGold is 0 and all gained coins appear as a coin
                            // item.
                            var didRankUp = (syncedPlayerData.m_Rank > playerData.m_Rank);
                            var coinsFromRankUp = syncedPlayerData.m_Coins - playerData.m_Coins;
                            var rewardGold = didRankUp ? coinsFromRankUp : 0;

                            var rankUp = new RankUpData(syncedPlayerData.m_Rank, syncedPlayerData.m_Experience, rewardGold);

                            ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Challenge);

                            // rewardGold is subtracted so rank-up coins are not reported twice,
                            // once in RankUpData and again as a coin item.
                            var itemContent = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource, 0, rewardGold);
                            var unitContent = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                            unitContent.AddRange(itemContent);

                            // Total XP gained across rank-ups: the XP difference plus the cost of
                            // each rank passed. From rank 3 with 80 XP to rank 4 with 20 XP, with
                            // a rank-3 cost of 100, the result is 20 - 80 + 100 = 40.
                            if (didRankUp || syncedPlayerData.m_Experience > playerData.m_Experience)
                            {
                                var xpGained = syncedPlayerData.m_Experience - playerData.m_Experience;
                                int previousRank = playerData.m_Rank;
                                while (previousRank < syncedPlayerData.m_Rank)
                                {
                                    xpGained += PlayerFunctions.GetRankUpExperienceCostForRank(previousRank);
                                    ++previousRank;
                                }

                                unitContent.Add(new ItemContent_Xp(xpGained, itemSource));
                            }

                            // If nothing else was found, one fuel item is reported when energy
                            // rose or the old energy was at the cap of MaxEnergy times
                            // SecondsPerEnergy, where a fuel gain could not show as a rise.
                            if (!didRankUp && unitContent.Count == 0)
                            {
                                var energyAccountedFor = GameData.GameValues.MaxEnergy * GameData.GameValues.SecondsPerEnergy;
                                if (energySeconds > oldEnergy || oldEnergy == energyAccountedFor)
                                {
                                    unitContent.Add(new ItemContent_Fuel(1, itemSource));
                                }
                            }

                            // A sent challenge counts as claimed when the refreshed table no
                            // longer shows an unclaimed reward for it. Indices that are unknown
                            // in the refreshed table are dropped.
                            var syncedChallenges = new List<int>(a_ChallengeIndices.Length);
                            // Looked up by server index in the refreshed progress table.
                            ChallengeProgressTable challenges = syncedPlayerData.m_ChallengeProgress;
                            foreach(var index in a_ChallengeIndices)
                            {
                                var challenge = challenges.GetByServerIndex(index);
                                if (challenge != null && !challenge.m_UnclaimedReward)
                                {
                                    syncedChallenges.Add(index);
                                }
                            }
                            a_Success(unitContent, rankUp, syncedChallenges.ToArray(), CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData));
                        });
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    /// <summary>
    /// CP holds progress by server challenge index; UC holds the server indices with unclaimed
    /// rewards.
    /// </summary>
    sealed class SessionGetChallengesResult
    {
        public int[] CP;
        public int[] UC;
    }

    sealed class SessionEvolveUnitResult : GenericChallengeUpdatesResult
    {
        /// <summary>
        /// Packed unit bits of the resulting unit; 0 means no unit was returned.
        /// </summary>
        public long U;
        public CurrencyData CostData;
        public CurrencyData PlayerCurrency;
    }

    sealed class SessionFuseUnitResult : GenericChallengeUpdatesResult
    {
        public long U;
        public CurrencyData CostData;
        public CurrencyData PlayerCurrency;
    }

    /// <summary>
    /// Credits received for the sold unit.
    /// </summary>
    sealed class SellUnitResult : GenericChallengeUpdatesResult
    {
        public int Credits;
    }
    #endregion

    #region ServerAPI Campaign Methods

    struct StartCampaignAttackResult
    {
        public int EnergySec;
        public bool News;
    }

    public override void StartCampaignAttack(int a_MissionID, int a_SpecialEventID, Action a_Success, Action a_Cancel)
    {
        // Session input without an operation index; Rnd is a fresh random attack ID in 1-32766
        // from GetStartAttackId.
        var input = CreateGenericSessionInput();
        input.Add("MissionId", a_MissionID);
        input.Add("SId", a_SpecialEventID);
        input.Add("Rnd", GetStartAttackId());

        m_RequestWrapper.PostJSONSessionRequest<StartCampaignAttackResult>("Session/StartMission",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySec);
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success();
            }, (a_ServerError) =>
            {
                // Only a cancelled retry reaches a_Cancel; other errors are left unaccepted.
                AcceptCancel(a_ServerError, a_Cancel);
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    /// <summary>
    /// The full coin difference becomes the gold reward whether or not the rank changed: 150 coins
    /// before and 250 after gives 100.
    /// </summary>
    RankUpData CreateRankUpData(PlayerData a_Before, PlayerData a_After)
    {
        var goldReward = a_After.m_Coins - a_Before.m_Coins;
        return new RankUpData(a_After.m_Rank, a_After.m_Experience, goldReward);
    }

    /// <summary>
    /// Reports each arsenal slot that was empty before and holds a unit now; a slot whose unit was
    /// replaced is not reported. Both unit arrays must have at least Player.GetArsenalSize()
    /// entries.
    /// </summary>
    List<ItemContent> CreateUnitRewards(PlayerData a_Before, PlayerData a_After, ItemSource a_ItemSource)
    {
        List<ItemContent> res = new List<ItemContent>();

        int unitArsenalSize = Player.GetArsenalSize();
        for(int i=0; i<unitArsenalSize; ++i)
        {
            var unitAfter = a_After.m_AvailableUnits[i];
            if (unitAfter != null)
            {
                var unitBefore = a_Before.m_AvailableUnits[i];
                if (unitBefore == null)
                {
                    // Builds the item from the synced unit's definition, points and bonuses,
                    // keeping its slot index.
                    res.Add(new ItemContent_Unit(i, unitAfter.m_UnitDefinition.m_UnitID, unitAfter.UnitPoints, unitAfter.DPSBonus, unitAfter.HealthBonus, a_ItemSource));
                }
            }
        }

        return res;
    }

    /// <summary>
    /// Reports credits and coins gained minus amounts already shown elsewhere. With 500 credits
    /// before, 800 after and 200 from the attack, 100 credits are reported. Results of 0 or less
    /// add no item, so the list may be empty.
    /// </summary>
    List<ItemContent> CreateCurrencyRewards(PlayerData a_Before, PlayerData a_After, ItemSource a_ItemSource, int a_CreditsFromAttack = 0, int a_CoinsFromRankUp = 0)
    {
        List<ItemContent> res = new List<ItemContent>();

        int finalCreditAward = a_After.m_Credits - a_Before.m_Credits - a_CreditsFromAttack;
        int finalCoinAward = a_After.m_Coins - a_Before.m_Coins - a_CoinsFromRankUp;

        if (finalCreditAward > 0)
        {
            res.Add(new ItemContent_Credits(finalCreditAward, a_ItemSource));
        }
        if (finalCoinAward > 0)
        {
            res.Add(new ItemContent_Coins(finalCoinAward, a_ItemSource));
        }


        return res;
    }

    /// <summary>
    /// Moves the unit with the most UnitPoints out of the list into a new one; on a tie the first
    /// stays. Every item must be an ItemContent_Unit or the cast throws, so currency items may be
    /// added only afterwards. An empty input gives an empty result.
    /// </summary>
    List<ItemContent> SpliceUnitChapterReward(List<ItemContent> a_MissionRewards)
    {
        ItemContent_Unit bestUnit = null;
        foreach(var item in a_MissionRewards)
        {
            var unitContent = (ItemContent_Unit)item;
            if (bestUnit == null || unitContent.UnitPoints > bestUnit.UnitPoints)
            {
                bestUnit = unitContent;
            }
        }

        List<ItemContent> res = new List<ItemContent>();
        if (bestUnit != null)
        {
            a_MissionRewards.Remove(bestUnit);
            res.Add(bestUnit);
        }
        return res;
    }

    public override void FinishCampaignAttack(int a_MissionID, bool a_HasWon, int a_UnitCredits, int a_EnemiesTotal, int a_EnemiesKilled, int[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, List<ItemContent>> a_Callback)
    {
        // Operation input; the free slot list lets the server place unit rewards.
        var input = CreateGenericOperationInput();
        input.Add("MissionId", a_MissionID);
        input.Add("Won", a_HasWon);
        input.Add("UnitCredits", a_UnitCredits);
        input.Add("EnemiesTotal", a_EnemiesTotal);
        input.Add("EnemiesKilled", a_EnemiesKilled);
        input.Add("FreeIndexes", a_FreeUnitIndices);
        input.Add("MissionAborted", a_Aborted);

        m_RequestWrapper.PostJSONSessionRequest<FinishCampaignAttackResult>("Session/FinishMission",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySeconds);

                var currentFreeUnitPosition = 0;

                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);

                // Chapter rewards are converted first, so they take the first free slots before
                // mission rewards.
                var chapterUnitContent = GetItemsFromRewards(a_Result.ChapterRewards, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource);
                var missionUnitContent = GetItemsFromRewards(a_Result.MissionRewards, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource);

                var rankUp = new RankUpData(a_Result.Rank, a_Result.Xp, a_Result.Reward);
                var missionData = new FinishMissionData(rankUp, missionUnitContent, a_Result.PlayerCurrency, a_Result.CU);

                a_Callback(missionData, chapterUnitContent);
            }, (serverError) =>
            {
                // An outdated asset hash is handled first and ends in a restart error; only then
                // is the already-processed case checked.
                if (!FinishMissionDLCOutOfDateErrorHandler(serverError))
                {
                    if (AcceptAlreadyProcessedOperation(serverError))
                    {
                        var player = Player.Get();
                        var playerData = player.Data;
                        var loginUTC = player.LoginUTC;

                        // Looked up before the sync request, to know whether finishing this
                        // mission can unlock a chapter.
                        GameData.MissionDefinition definition = GameData.MissionDescriptions.Find((mission) => { return mission.MissionID == a_MissionID; });
                        bool isChapterEnd = definition.MissionType == GameData.EMissionType.CHAPTEREND;

                        GetUserForSync(player.Data.m_UserId, loginUTC,
                            (syncedPlayerData, energySeconds, news) =>
                            {
                                // Credits already shown by the mission: all unit credits on a win,
                                // or AttackLostCreditsPercentage of them on a loss; they are
                                // subtracted below so they are not reported again.
                                var creditsFromAttack = a_HasWon ? a_UnitCredits : MathFunctions.GetPercent(a_UnitCredits, GameData.GameValues.AttackLostCreditsPercentage);
                                bool didUnlockChapter = false;
                                if (isChapterEnd)
                                {
                                    // Only a chapter-end mission that moved the last unlocked
                                    // mission forward counts as unlocking a chapter.
                                    didUnlockChapter = syncedPlayerData.m_LastUnlockedMissionID > playerData.m_LastUnlockedMissionID;
                                }

                                m_PlayerUpdateCache.UpdateNews(news);
                                m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);

                                var rankUp = CreateRankUpData(playerData, syncedPlayerData);
                                var currencyContent = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource, creditsFromAttack, rankUp.RewardGold);
                                var missionUnitContent = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                                var missionData = new FinishMissionData(rankUp, missionUnitContent, null, CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData));

                                // The splice must run before currency items are appended, because
                                // SpliceUnitChapterReward casts every item to a unit item.
                                var chapterUnitContent = didUnlockChapter ? SpliceUnitChapterReward(missionUnitContent) : new List<ItemContent>();
                                missionUnitContent.AddRange(currencyContent);

                                a_Callback(missionData, chapterUnitContent);
                            });
                    }
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    #endregion

    #region ServerAPI Combat Methods

    /// <summary>
    /// Per-district data for the raid: presets, turret levels, unit bits and each district's
    /// generator credits.
    /// </summary>
    struct StartPVPAttackResult
    {
        public bool News;
        public int EnergySec;
        public int[] Presets;
        public int[] Turrets;
        public UnitResult[] Units;
        public RaidDistrictResult[] Districts;
        public int Credits;
    }

    /// <summary>
    /// One entry of a user's recent raid history; DistrictAttackInfo packs one value per district
    /// past the first, and KilledDistrict names the district where the raid ended.
    /// </summary>
    public struct RaidResult
    {
        public string Name;
        public int Rank;
        public int Medal;
        public long Squad;
        public int Credits;
        public int Trophies;
        public int KilledDistrict;
        public int[] DistrictAttackInfo;
    }

    sealed class FinishCampaignAttackResult : SessionRankUpResult
    {
        public RewardResult[] MissionRewards;
        public RewardResult[] ChapterRewards;
        public bool News;
        public CurrencyData PlayerCurrency;
        public ChallengeUpdates CU;
    }

    /// <summary>
    /// Trophy is the trophy count after the raid and is passed to the caller.
    /// </summary>
    sealed class FinishRaidResult : SessionRankUpResult
    {
        public bool News;
        public RewardResult[] Rewards;
        public int Stolen;
        public int Trophy;
        public CurrencyData PlayerCurrency;
        public ChallengeUpdates CU;
    }

    sealed class FinishEventResult : SessionRankUpResult
    {
        public RewardResult[] Rewards;
        public bool News;
        public CurrencyData PlayerCurrency;
        public ChallengeUpdates CU;
    }

    public override void FinishPVPAttack(string a_DefenderUserID, int a_UnitCreditsCollected, int a_StructureCreditsCollected, int a_StolenCredits, int a_KilledDistrict, int[] a_DistrictInfo,
                                         int a_EnemiesTotal, int a_EnemiesKilled, int a_Vehicles, int[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, int> a_Callback)
    {
        // Operation input; the opponent ID string is converted with Convert.ToInt64, which throws
        // on non-numeric text.
        var input = CreateGenericOperationInput();
        input.Add("OpponentId", Convert.ToInt64(a_DefenderUserID));

        input.Add("UnitCredits", a_UnitCreditsCollected);
        input.Add("StructureCredits", a_StructureCreditsCollected);
        input.Add("EnemiesTotal", a_EnemiesTotal);
        input.Add("EnemiesKilled", a_EnemiesKilled);
        input.Add("Vehicles", a_Vehicles);
        input.Add("DistrictInfo", a_DistrictInfo);
        input.Add("KilledDistrict", a_KilledDistrict);
        input.Add("FreeIndexes", a_FreeUnitIndices);
        input.Add("RaidAborted", a_Aborted);

        // A negative killed-district value counts as a win; the sync path below uses it to scale
        // the stolen credits.
        bool won = (a_KilledDistrict < 0);

        m_RequestWrapper.PostJSONSessionRequest<FinishRaidResult>("Session/FinishRaid",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySeconds);

                var currentFreeUnitPosition = 0;

                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);
                // Unit rewards take free slots in reply order.
                var rewards = GetItemsFromRewards(a_Result.Rewards, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource);

                var rankUp = new RankUpData(a_Result.Rank, a_Result.Xp, a_Result.Reward);
                var raidData = new FinishMissionData(rankUp, rewards, a_Result.PlayerCurrency, a_Result.CU);

                a_Callback(raidData, a_Result.Trophy);
            }, (serverError) =>
            {
                if (!FinishMissionDLCOutOfDateErrorHandler(serverError))
                {
                    if (AcceptAlreadyProcessedOperation(serverError))
                    {
                        var player = Player.Get();
                        var playerData = player.Data;
                        var loginUTC = player.LoginUTC;
                        GetUserForSync(playerData.m_UserId, loginUTC,
                            (syncedPlayerData, energySeconds, news) =>
                            {
                                // Everything already shown during the raid: stolen plus unit and
                                // structure credits, cut to AttackLostCreditsPercentage on a loss;
                                // it is subtracted from the credit difference so only extra
                                // credits are reported.
                                var actualStolen = a_StolenCredits + a_UnitCreditsCollected + a_StructureCreditsCollected;
                                if (!won)
                                {
                                    actualStolen = MathFunctions.GetPercent(actualStolen, GameData.GameValues.AttackLostCreditsPercentage);
                                }

                                m_PlayerUpdateCache.UpdateNews(news);
                                m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);
                                var rankUp = CreateRankUpData(playerData, syncedPlayerData);
                                var rewards = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                                var currencyRewards = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource, actualStolen, rankUp.RewardGold);
                                rewards.AddRange(currencyRewards);
                                var finishInfo = new FinishMissionData(rankUp, rewards, null, CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData));
                                // The trophy count comes from the synced data, as the FinishRaid
                                // reply would have given it.
                                var trophies = syncedPlayerData.m_Trophies;
                                a_Callback(finishInfo, trophies);
                            });
                    }
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    public override void LoadMatchmakingOpponents(Action<List<Opponent>> a_Success, Action a_Cancel)
    {
        // Session input without an operation index; the reply holds at most one opponent, so the
        // list has zero or one entry.
        m_RequestWrapper.PostJSONSessionRequest<GetOpponentResult>("Session/GetOpponent",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                var opponents = new List<Opponent>();
                if (a_Result.id != 0) // Opponent ids are never 0, so if the id is 0 it is an empty result
                {
                    opponents.Add(new Opponent(a_Result));
                }
                a_Success(opponents);
            }, (a_ServerError) =>
            {
                AcceptCancel(a_ServerError, a_Cancel);
            }, ASFRequestHandler.EConnectionErrorAction.RetryCancel,
            CreateGenericSessionInput(), false);
    }

    public override void StartPVPAttack(Opponent a_Opponent, int a_SpecialEventID, Action<PlayerData, RaidDistricts> a_SuccessCallback, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // Session input with the opponent ID, a fresh random attack ID and the special event ID.
        var input = CreateGenericSessionInput();
        input.Add("OpponentId", Convert.ToInt64(a_Opponent.UserID));
        input.Add("Rnd", GetStartAttackId());
        input.Add("SId", a_SpecialEventID);

        m_RequestWrapper.PostJSONSessionRequest<StartPVPAttackResult>("Session/StartRaid",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySec);

                // A placeholder PlayerData for the opponent with -1 for ID and XP; trophies come
                // from the Opponent and credits from the reply.
                PlayerData opponentData = new PlayerData(-1, a_Opponent.UserName, a_Opponent.Rank, -1, false, null);
                opponentData.m_Trophies = a_Opponent.Trophies;
                opponentData.m_Credits = a_Result.Credits;

                // One unknown unit ID aborts the whole attack with Error_None and skips
                // a_SuccessCallback; units already placed are discarded with opponentData.
                foreach (var unitResult in a_Result.Units)
                {
                    AvailableUnit avUnit = ConvertToAvailableUnit(unitResult);
                    if (avUnit == null)
                    {
                        a_Failure(ServerAPI.EErrorCode.Error_None);
                        return;
                    }
                    else
                    {
                        opponentData.m_AvailableUnits[unitResult.Index] = avUnit;
                    }
                }
                // The count is the number of units in the reply, not the highest slot index.
                opponentData.m_NumUnitsOwned = a_Result.Units.Length;
                opponentData.m_DestructiblePresetIDs = new List<int>(a_Result.Presets);

                RaidDistricts initialState = new RaidDistricts();

                // Each district is converted with its destructible preset and the shared turret
                // levels, and its generators' credits are collected by structure ID in the same
                // order as the districts.
                for (int i = 0; i < a_Result.Districts.Length; i++)
                {
                    opponentData.m_Districts.Add(ConvertToDistrictData(a_Result.Districts[i], i, opponentData.GetDestructiblePresetID(i), a_Result.Turrets));

                    GeneratorCredits generatorCredits = new GeneratorCredits();

                    foreach (var generator in a_Result.Districts[i].Generators)
                    {
                        generatorCredits.StructureIdToCredits.Add(generator.Id, generator.Credits);
                    }

                    initialState.DistrictGenerators.Add(generatorCredits);
                }

                a_SuccessCallback(opponentData, initialState);
            }, 
            (a_ServerError) =>
            {
                if (a_ServerError.Reason == ServerAPI.EErrorCode.InvalidOpponent)
                {
                    // The player you tried to attack does not exist
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError, 
                        () =>
                        {
                            a_Failure(a_ServerError.Reason);
                        });
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    #endregion

    #region ServerAPI Event Methods

    public override void StartEvent(int a_StageId, int a_SpecialEventID, string a_AllyId, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // AllyId is sent as the string given, unlike the ally calls that convert IDs to long.
        var input = CreateGenericSessionInput();
        input.Add("StageId", a_StageId);
        input.Add("AllyId", a_AllyId);
        input.Add("Rnd", GetStartAttackId());
        input.Add("SId", a_SpecialEventID);

        m_RequestWrapper.PostJSONSessionRequest<StartEventResult>("Session/StartEvent",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySec);
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(a_Result.CU);
            }, 
            (a_ServerError) =>
            {
                // NoLongerAlly is reported directly; other errors reach a_Failure only if their
                // retry was cancelled.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.NoLongerAlly)
                {
                    // The player you tried to help is not your ally anymore
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError,
                        () =>
                        {
                            a_Failure(a_ServerError.Reason);
                        });
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }


    struct StartEventResult
    {
        public int EnergySec;
        public bool News;
        public ChallengeUpdates CU;
    }

    public override void FinishEvent(int a_StageId, int a_UnitCredits, bool a_HasWon, int[] a_FreeUnitIndices, bool a_Aborted, int a_Vehicles, 
                                     Action<FinishMissionData> a_Success)
    {
        // Operation input; the free slot list lets the server place unit rewards.
        var input = CreateGenericOperationInput();
        input.Add("StageId", a_StageId);
        input.Add("Won", a_HasWon);
        input.Add("UnitCredits", a_UnitCredits);
        input.Add("FreeIndexes", a_FreeUnitIndices);
        input.Add("EventAborted", a_Aborted);
        input.Add("Vehicles", a_Vehicles);

        m_RequestWrapper.PostJSONSessionRequest<FinishEventResult>("Session/FinishEvent",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySeconds);

                var currentFreeUnitPosition = 0;
                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);
                var rewards = GetItemsFromRewards(a_Result.Rewards, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource);

                // Only logs a warning; a won event with no rewards still reports success.
                if (rewards.Count == 0 && a_HasWon)
                {
                    Debug.LogWarning("Player.FinishBossEvent(): Supposed to get a reward but none received!");
                }

                var rankUp = new RankUpData(a_Result.Rank, a_Result.Xp, a_Result.Reward);
                var eventData = new FinishMissionData(rankUp, rewards, a_Result.PlayerCurrency, a_Result.CU);

                a_Success(eventData);
            }, 
            (serverError) =>
            {
                if (!FinishMissionDLCOutOfDateErrorHandler(serverError))
                {
                    // Already processed: the result is rebuilt as in FinishCampaignAttack,
                    // subtracting the unit credits already shown, all of them on a win or
                    // AttackLostCreditsPercentage of them on a loss.
                    if (AcceptAlreadyProcessedOperation(serverError))
                    { 
                        var player = Player.Get();
                        var playerData = player.Data;
                        var loginUTC = player.LoginUTC;
                        GetUserForSync(playerData.m_UserId, loginUTC,
                            (syncedPlayerData, energySeconds, news) =>
                            {
                                var actualCreditReward = a_HasWon ? a_UnitCredits : MathFunctions.GetPercent(a_UnitCredits, GameData.GameValues.AttackLostCreditsPercentage);

                                m_PlayerUpdateCache.UpdateNews(news);
                                m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Attack);
                                var rankUp = CreateRankUpData(playerData, syncedPlayerData);
                                var unitCurrencyContent = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource, actualCreditReward, rankUp.RewardGold);
                                var missionUnitContent = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                                missionUnitContent.AddRange(unitCurrencyContent);
                                var missionData = new FinishMissionData(rankUp, missionUnitContent, null, CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData));
                                a_Success(missionData);
                            });
                    }
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }
    #endregion

    #region ServerAPI ItemShop Methods

    public override void RequestItemPurchase(DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_ItemList, int[] a_FreeUnitIndices, Action<List<ItemContent>, ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
    {
        // Only the cost in the chosen currency is read from the shop item; the other stays 0 and
        // is sent as 0.
        int coinCost = 0, creditCost = 0;

        if (a_Currency == GameData.ShopItem.ECURRENCYTYPE.Coins)
        {
            a_ItemList.GetCost(a_DateTime, a_Currency, out coinCost);
        }
        else if (a_Currency == GameData.ShopItem.ECURRENCYTYPE.Credits)
        {
            a_ItemList.GetCost(a_DateTime, a_Currency, out creditCost);
        }

        // Operation input sending the bundle ID, both costs and the free slots for unit rewards.
        var input = CreateGenericOperationInput();
        input.Add("Bundle", a_ItemList.m_ItemID);
        input.Add("Coins", coinCost);
        input.Add("Credits", creditCost);
        input.Add("FreeIndexes", a_FreeUnitIndices);

        m_RequestWrapper.PostJSONSessionRequest<RequestItemPurchaseResult>("Session/Purchase",
            (a_Result) => 
            {

                List<ItemContent> itemContentList = null;

                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                // Gacha replies become reward items; a credits bundle becomes one credit item of
                // the bundle's amount; any other item type passes a null list to a_Success.
                if (a_ItemList.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.GACHA)
                {
                    var currentFreeUnitPosition = 0;
                    ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Purchase);
                    itemContentList = GetItemsFromRewards(a_Result.Rewards, a_FreeUnitIndices, ref currentFreeUnitPosition, itemSource);
                }
                else if (a_ItemList.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS)
                {
                    ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Purchase);
                    var creditContent = new ItemContent_Credits(a_ItemList.m_Amount, itemSource);
                    var itemContent = new List<ItemContent>();
                    itemContent.Add(creditContent);

                    itemContentList = itemContent;
                }

                a_Success(itemContentList, a_Result.CU);
            },
            (a_Error) =>
            {
                // Already processed: gacha and credit bundles are rebuilt from the player
                // difference; other item types only get fresh challenge updates, with a null item
                // list.
                if (AcceptAlreadyProcessedOperation(a_Error))
                {
                    if (a_ItemList.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.GACHA ||
                        a_ItemList.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS)
                    {
                        var player = Player.Get();
                        var playerData = player.Data;
                        var loginUTC = player.LoginUTC;
                        GetUserForSync(playerData.m_UserId, loginUTC,
                            (syncedPlayerData, energySeconds, news) =>
                            {
                                m_PlayerUpdateCache.UpdateNews(news);

                                ItemSource itemSource = new ItemSourceGacha(ItemSourceGacha.EGachaType.Purchase);
                                // The costs are passed negated so the amount spent is added back.
                                // With 100 coins before, 70 after and a cost of 50, the coin
                                // reward is 70 - 100 + 50 = 20.
                                var currencyRewards = CreateCurrencyRewards(playerData, syncedPlayerData, itemSource, -creditCost, -coinCost);
                                var unitRewards = CreateUnitRewards(playerData, syncedPlayerData, itemSource);
                                unitRewards.AddRange(currencyRewards);
                                
                                a_Success(unitRewards, CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData));
                            });
                    }
                    else
                    { // assume challenge reward
                        GetChallengesForSync((challengeUpdates) => { a_Success(null, challengeUpdates); });
                    }
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.NotEnoughSpace)
                {
                    a_Error.Accept();
                    a_ErrorCallback(a_Error.Reason);
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    void ProcessAppStoreCoinPurchase(string a_Receipt, Action<int> a_Success, Action a_VerificationFailed)
    {
        byte[] receiptBytes = ASCIIEncoding.ASCII.GetBytes(a_Receipt);

        string base64Receipt = System.Convert.ToBase64String(receiptBytes);

        var input = CreateGenericOperationInput();
        input.Add("Receipt", base64Receipt);

        m_RequestWrapper.PostJSONSessionRequest<ProcessCoinPurchaseResult>("Session/ProcessAppStoreCoinPurchase",
            (a_Result) =>
            {
                a_Success(a_Result.TotalCoins);
            },
            (a_Error) =>
            {
                if (AcceptAlreadyProcessedOperation(a_Error))
                {
                    var player = Player.Get();
                    GetUserForSync(player.Data.m_UserId, player.LoginUTC,
                        (syncedPlayerData, energySeconds, news) =>
                        {
                            a_Success(syncedPlayerData.m_Coins);
                        });
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.InvalidAssetFilesHash)
                {
                    a_Error.Accept();
                    ErrorUtils.ProcessRestartError(a_Error, "Label_ProcessCoinPurchaseOutOfDateDLC");
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.PurchaseReceiptAlreadyProcessed)
                {
                    a_Error.Accept();

                    var player = Player.Get();
                    a_Success(player.Coins);
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.PurchaseReceiptCannotBeVerified)
                {
                    a_Error.Accept();
                    a_VerificationFailed();
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    /// <summary>
    /// Parses the store receipt and sends only its product ID and purchase token; a_Success
    /// receives the player's coin total, not the amount bought.
    /// </summary>
    void ProcessPlayStoreCoinPurchase(string a_Receipt, Action<int> a_Success, Action a_VerificationFailed)
    {
        byte[] receiptBytes = ASCIIEncoding.ASCII.GetBytes(a_Receipt);
        
        GooglePlayReceipt receipt = GoogleAPI.ParseGooglePlayReceipt(receiptBytes);

        string purchaseToken = receipt.purchaseToken;
        string productID = receipt.productId;

        var input = CreateGenericOperationInput();
        input.Add("ProductID", productID);
        input.Add("PurchaseToken", purchaseToken);

        m_RequestWrapper.PostJSONSessionRequest<ProcessCoinPurchaseResult>("Session/ProcessPlayStoreCoinPurchase",
            (a_Result) =>
            {
                a_Success(a_Result.TotalCoins);
            },
            (a_Error) =>
            {
                // Already processed: the coin total is read from a fresh copy of the player.
                if (AcceptAlreadyProcessedOperation(a_Error))
                {
                    var player = Player.Get();
                    GetUserForSync(player.Data.m_UserId, player.LoginUTC,
                        (syncedPlayerData, energySeconds, news) =>
                        {
                            a_Success(syncedPlayerData.m_Coins);
                        });
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.InvalidAssetFilesHash)
                {
                    a_Error.Accept();
                    ErrorUtils.ProcessRestartError(a_Error, "Label_ProcessCoinPurchaseOutOfDateDLC");
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.PurchaseReceiptAlreadyProcessed)
                {
                    a_Error.Accept();

                    var player = Player.Get();
                    a_Success(player.Coins);
                }
                else if (a_Error.Reason == ServerAPI.EErrorCode.PurchaseReceiptCannotBeVerified)
                {
                    a_Error.Accept();
                    a_VerificationFailed();
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    public override void ProcessCoinPurchase(string a_Receipt, Action<int> a_Success, Action a_VerificationFailed)
    {
        // Every receipt takes the Play Store route.
        ProcessPlayStoreCoinPurchase(a_Receipt, a_Success, a_VerificationFailed);
    }

    struct RequestItemPurchaseResult
    {
        public bool News;
        public RewardResult[] Rewards;
        public ChallengeUpdates CU;
    }

    #endregion

    #region ServerAPI Unit Methods

    public override void FuseUnits(BaseUpdateInput a_BaseUpdate, int a_BaseUnitSlotId, long a_BaseUnitBitField, int[] a_MaterialUnitSlotIds, 
                                   Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success)
    {
        // Operation input with the base slot, its current unit bits and the material slots,
        // followed by any pending base changes.
        var input = CreateGenericOperationInput();
        input.Add("Index", a_BaseUnitSlotId);
        input.Add("U", a_BaseUnitBitField);
        input.Add("MaterialIndices", a_MaterialUnitSlotIds);
        PrepareBaseUpdateInput(a_BaseUpdate, input);

        m_RequestWrapper.PostJSONSessionRequest<SessionFuseUnitResult>("Session/FuseUnits",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                AvailableUnit availableUnit = null;
                // A 0 unit value yields a null unit for the caller.
                if (a_Result.U != 0)
                {
                    availableUnit = ConvertToAvailableUnit(a_BaseUnitSlotId, a_Result.U);
                }

                a_Success(availableUnit, a_Result.CostData, a_Result.PlayerCurrency, a_Result.CU);
            },
            (a_ServerError) =>
            {
                // Already processed: the caller gets nulls for the unit and both currency values,
                // plus challenge updates fetched again.
                AcceptAlreadyProcessedChallengeUpdateOperation(a_ServerError, (updates) => { a_Success(null, null, null, updates); });
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, true);
    }

    public override void EvolveUnit(BaseUpdateInput a_BaseUpdate, int a_BaseUnitSlotId, int a_MaterialUnitSlotId, 
                                    Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success)
    {
        // Operation input; pending base changes are added before the slot indices, which makes no
        // difference to the dictionary.
        var input = CreateGenericOperationInput();
        PrepareBaseUpdateInput(a_BaseUpdate, input);
        input.Add("Index", a_BaseUnitSlotId);
        input.Add("MaterialIndex", a_MaterialUnitSlotId);

        m_RequestWrapper.PostJSONSessionRequest<SessionEvolveUnitResult>("Session/EvolveUnit",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                AvailableUnit availableUnit = null;
                if (a_Result.U != 0)
                {
                    availableUnit = ConvertToAvailableUnit(a_BaseUnitSlotId, a_Result.U);
                }

                a_Success(availableUnit, a_Result.CostData, a_Result.PlayerCurrency, a_Result.CU);
            },
            (a_ServerError) =>
            {
                AcceptAlreadyProcessedChallengeUpdateOperation(a_ServerError, (updates) => { a_Success(null, null, null, updates); });
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, true);
    }

    struct AcceptAllyResult
    {
        public bool News;
        public ChallengeUpdates CU;
    }

    /// <summary>
    /// Already processed reports 0 credits with freshly fetched challenge updates.
    /// </summary>
    public override void SellUnit(BaseUpdateInput a_BaseUpdate, int a_UnitSlotId, Action<int, ChallengeUpdates> a_Success)
    {
        var input = CreateGenericOperationInput();
        PrepareBaseUpdateInput(a_BaseUpdate, input);
        input.Add("Index", a_UnitSlotId);

        m_RequestWrapper.PostJSONSessionRequest<SellUnitResult>("Session/SellUnit",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(a_Result.Credits, a_Result.CU);
            },
            (a_ServerError) =>
            {
                AcceptAlreadyProcessedChallengeUpdateOperation(a_ServerError, (updates) => { a_Success(0, updates); });
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, true);
    }
    #endregion

    #region ServerAPI Base Methods

    sealed class UpdateBaseResult : SessionRankUpResult
    {
        public bool News;
        public int SteelGeneratorTime;
        public CurrencyData PlayerCurrency;
        public ChallengeUpdates CU;
    }

    /// <summary>
    /// Like UpdateBase but also reports rank changes and a new steel generator start time, and it
    /// rebuilds both when the operation was already processed.
    /// </summary>
    public override void RequiredUpdateBase(BaseUpdateInput a_Input, Action<RankUpData, DateTime?, CurrencyData, ChallengeUpdates> a_Success)
    {
        var input = CreateGenericOperationInput();
        PrepareBaseUpdateInput(a_Input, input);

        m_RequestWrapper.PostJSONSessionRequest<UpdateBaseResult>("Session/UpdateBase",
            (result) =>
            {
                m_PlayerUpdateCache.UpdateNews(result.News);
                m_PlayerUpdateCache.UpdateEnergy(result.EnergySeconds);

                DateTime? newGeneratorTime = null;
                // A 0 time means no new generator time, and the callback gets null.
                if (result.SteelGeneratorTime != 0)
                {
                    var generatorUTC = ServerDataUtils.FromEpochTime(result.SteelGeneratorTime);
                    newGeneratorTime = generatorUTC;
                }

                a_Success(new RankUpData(result.Rank, result.Xp, result.Reward), newGeneratorTime, result.PlayerCurrency, result.CU);
            },
            (serverError) =>
            {
                if (AcceptAlreadyProcessedOperation(serverError))
                {
                    // Finds the structure that was built or levelled: a new structure takes
                    // priority over a level-up, and 0 means neither was in the input.
                    uint structureId = 0;
                    if (a_Input.NewStructure.HasValue)
                    {
                        structureId = a_Input.NewStructure.Value.Id;
                    }
                    else if (a_Input.LevelUpId.HasValue)
                    {
                        structureId = a_Input.LevelUpId.Value;
                    }

                    // Only a generator needs a start time from the synced data.
                    bool builtOrUpgradeSteelGenerator = (structureId != 0) ?
                        (StructureBitField.ReadStructureType(structureId) == (int)GameData.EStructureType.Generator) : false;

                    var player = Player.Get();
                    PlayerData previousPlayerData = player.Data;
                    var loginUTC = player.LoginUTC;

                    GetUserForSync(previousPlayerData.m_UserId, loginUTC,
                        (syncedPlayerData, energySeconds, news) =>
                        {
                            m_PlayerUpdateCache.UpdateNews(news);
                            m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                            RankUpData rankUp = CreateRankUpData(previousPlayerData, syncedPlayerData);

                            DateTime? newGeneratorTime = null;
                            if (builtOrUpgradeSteelGenerator)
                            {
                                // Reads the working district's generator start from the synced
                                // data; WorkingDistrict must index an existing district there.
                                DistrictData district = syncedPlayerData.m_Districts[a_Input.WorkingDistrict];
                                newGeneratorTime = district.GetSteelGenerator(structureId).GenerationStartTime;
                            }

                            a_Success(rankUp, newGeneratorTime, null, CalculateChallengeUpdatesFromPlayerData(previousPlayerData, syncedPlayerData));
                        });
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, true);
    }

    /// <summary>
    /// Uses the Retry connection action. Already processed passes null currency with fresh
    /// challenge updates; other errors are left unaccepted.
    /// </summary>
    public override void UpdateBase(BaseUpdateInput a_Input, Action<CurrencyData, ChallengeUpdates> a_Success)
    {
        var input = CreateGenericOperationInput();
        PrepareBaseUpdateInput(a_Input, input);

        m_RequestWrapper.PostJSONSessionRequest<UpdateBaseResult>("Session/UpdateBase", 
            (result) =>
            {
                m_PlayerUpdateCache.UpdateNews(result.News);
                m_PlayerUpdateCache.UpdateEnergy(result.EnergySeconds);

                a_Success(result.PlayerCurrency, result.CU);
            },
            (serverError) =>
            {
                AcceptAlreadyProcessedChallengeUpdateOperation(serverError, (updates) =>
                    {
                        a_Success(null, updates);
                    });
            }, 
            ASFRequestHandler.EConnectionErrorAction.Retry, 
            input, false);
    }

    sealed class UnlockDistrictResult : SessionRankUpResult
    {
        public bool News;
        public ChallengeUpdates CU;
    }

    public override void UnlockDistrict(BaseUpdateInput a_BaseUpdate, int a_DistrictId, uint a_GeneratorPos, uint a_RoadblockPos, Action<RankUpData, ChallengeUpdates> a_Success)
    {
        // Operation input with the new district and the positions for its generator and roadblock,
        // followed by any pending base changes.
        var input = CreateGenericOperationInput();
        input.Add("NewDistrict", a_DistrictId);
        input.Add("GeneratorPos", a_GeneratorPos);
        input.Add("RoadblockPos", a_RoadblockPos);
        PrepareBaseUpdateInput(a_BaseUpdate, input); 

        m_RequestWrapper.PostJSONSessionRequest<UnlockDistrictResult>("Session/UnlockDistrict", 
            (result) =>
            {
                m_PlayerUpdateCache.UpdateNews(result.News);
                m_PlayerUpdateCache.UpdateEnergy(result.EnergySeconds);

                a_Success(new RankUpData(result.Rank, result.Xp, result.Reward), result.CU);
            },
            (serverError) =>
            {
                // Same order as the finish calls: an outdated asset hash restarts first, then
                // already processed rebuilds the rank and challenge changes from a fresh copy.
                if (!FinishMissionDLCOutOfDateErrorHandler(serverError))
                {
                    if (AcceptAlreadyProcessedOperation(serverError))
                    {
                        var player = Player.Get();
                        var playerData = player.Data;
                        var loginUTC = player.LoginUTC;
                        GetUserForSync(playerData.m_UserId, loginUTC,
                            (syncedPlayerData, energySeconds, news) =>
                            {
                                m_PlayerUpdateCache.UpdateNews(news);
                                m_PlayerUpdateCache.UpdateEnergy(energySeconds);

                                var rankUp = CreateRankUpData(playerData, syncedPlayerData);
                                var challengeUpdates = CalculateChallengeUpdatesFromPlayerData(playerData, syncedPlayerData);
                                a_Success(rankUp, challengeUpdates);
                            });
                    }
                }
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, true);
    }
    #endregion

    #region ServerAPI Ally Methods
    struct SearchResult
    {
        public EmbeddedAllyInfo Info;
    }

    public override void SearchUser(string a_UserName, Action<Ally> a_Success, Action a_Failure)
    {
        // Session input with the name to search for.
        var input = CreateGenericSessionInput();
        input.Add("Name", a_UserName);

        m_RequestWrapper.PostJSONSessionRequest<SearchResult>("Session/Search", 
            (result) =>
            {
                // A UserId of 0 means no user was found; a user whose captain unit is unknown also
                // ends in a_Failure.
                if (result.Info.UserId == 0)
                {
                    a_Failure();
                }
                else
                {
                    Ally ally = null;
                    if (ProcessEmbeddedAllyInfo(result.Info, out ally))
                    {
                        a_Success(ally);
                    }
                    else
                    {
                        a_Failure();
                    }
                }
            }, 
            (a_ServerError) =>
            {
                AcceptCancel(a_ServerError, a_Failure);
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryCancel,
            input, false);
    }

    /// <summary>
    /// Full user record from GetUser. Short field names must match the reply keys, and the
    /// properties give readable names for the challenge fields.
    /// </summary>
    struct UserResult
    {
        public bool News;
        public bool FBLinked;
        public Player.ENotificationTypes DN;
        public string Name;
        public int Rank;
        public int XP;
        public int Trophy;
        public int Credits;
        public int Coins;
        public int Timestamp;
        public string PurchasePayload;
        public int EnergySec;
        public int LastMission;
        public long MM;
        public int LastEvent;
        public int LastStage;
        public int LastEventTime;
        public int GuidesMask;
        public int[] Presets;
        public UnitResult[] Units;
        public int[] Turrets;
        public DistrictResult[] Districts;
        public int AttackWin;
        public int AttackLose;
        public int DefenseWin;
        public int DefenseLose;
        public int RecentCredit;
        public int RecentTrophy;
        public int RecentWin;
        public int RecentLose;
        public RaidResult[] Raids;
        public int[] CP;
        public int[] UC;
        public int DR;
        public int WR;
        public int SD;
        public int SW;

        public Player.ENotificationTypes DisabledNotifications { get { return DN; } }
        public int[] ChallengeProgress { get { return CP; } }
        public int[] UnclaimedChallengeIndices { get { return UC; } }
        public int ChallengeDeadlineUTCDaily { get { return DR; } }
        public int ChallengeDeadlineUTCWeekly { get { return WR; } }
        public int ChallengeDeadlineIntervalSecondsDaily { get { return SD; } }
        public int ChallengeDeadlineIntervalSecondsWeekly { get { return SW; } }
    }

    struct UnitResult
    {
        public int I;
        public long B;
        public int Index { get { return I; } }
        public long Bits { get { return B; } set { B = value; } }
    }

    struct StructureResult
    {
        public uint Id;
        public uint Pos;
    }

    struct SteelGeneratorResult
    {
        public uint Id;
        public int SteelTime;
    }

    /// <summary>
    /// Destructibles is a bit field of removed destructibles; SteelGenerators gives each
    /// generator's start time as epoch seconds.
    /// </summary>
    struct DistrictResult
    {
        public long Destructibles;
        public StructureResult[] Structures;
        public SteelGeneratorResult[] SteelGenerators;
    }

    struct RaidCreditsGeneratorResult
    {
        public uint Id;
        public int Credits;
    }

    /// <summary>
    /// Raid version of a district: generators carry stealable credits instead of start times.
    /// </summary>
    struct RaidDistrictResult
    {
        public long Destructibles;
        public StructureResult[] Structures;
        public RaidCreditsGeneratorResult[] Generators;
    }

    public override void GiveUser(string a_UserID, AvailableUnit a_AvailableUnit, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // Operation input: the slot of the unit to give and the receiver's numeric ID.
        var input = CreateGenericOperationInput();
        input.Add("Index", a_AvailableUnit.m_SlotID);
        input.Add("UserId", Convert.ToInt64(a_UserID));

        m_RequestWrapper.PostJSONSessionRequest<GenericChallengeUpdatesResult>("Session/Give", (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(a_Result.CU);
            },
            (a_ServerError) =>
            {
                // Already processed counts as success with freshly fetched challenge updates; this
                // is checked before the gift queue errors.
                if (AcceptAlreadyProcessedChallengeUpdateOperation(a_ServerError, a_Success))
                {
                    return;
                }
                else if (a_ServerError.Reason == ServerAPI.EErrorCode.NoLongerAlly
                    || a_ServerError.Reason == ServerAPI.EErrorCode.GiftQueueIsFull
                    || a_ServerError.Reason == ServerAPI.EErrorCode.GiftQueueInUse)
                {
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError, 
                        () =>
                        {
                            a_Failure(a_ServerError.Reason);
                        });
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart,
            input, false);
    }

    /// <summary>
    /// No request is made: the same "avatar" resource is returned for every user ID, and a missing
    /// resource calls a_Failure. Either callback may be null.
    /// </summary>
    public override void GetUserAvatar(string a_UserId, Action<Texture2D> a_Success, Action a_Failure)
    {
        var texture = Resources.Load("avatar") as Texture2D;
        if (texture != null)
        {
            if (a_Success != null) {a_Success(texture);}
        }
        else
        {
            if (a_Failure != null) {a_Failure();}
        }
    }

    public override void InviteAlly(string a_UserID, Action a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        SimpleAllyQueryImpl("Session/Invite", a_UserID, a_Success,
            (a_ServerError) =>
            {
                // Full list, existing invite and existing ally are reported directly; other errors
                // reach a_Failure only if their retry was cancelled.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.YourAllyListIsFull
                    || a_ServerError.Reason == ServerAPI.EErrorCode.AlreadyInvited
                    || a_ServerError.Reason == ServerAPI.EErrorCode.AlreadyAlly)
                {
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError, () => { a_Failure(a_ServerError.Reason); });
                }
            });
    }

    public override void AcceptAlly(string a_UserID, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        // Built inline rather than through SimpleAllyQueryImpl because the reply carries challenge
        // updates.
        var input = CreateGenericSessionInput();
        input.Add("UserId", Convert.ToInt64(a_UserID));

        m_RequestWrapper.PostJSONSessionRequest<AcceptAllyResult>("Session/Accept", (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(a_Result.CU);
            },
            (a_ServerError) =>
            {
                if (a_ServerError.Reason == ServerAPI.EErrorCode.AlreadyAlly
                    || a_ServerError.Reason == ServerAPI.EErrorCode.InvalidInvite
                    || a_ServerError.Reason == ServerAPI.EErrorCode.YourAllyListIsFull
                    || a_ServerError.Reason == ServerAPI.EErrorCode.AllyListIsFull)
                {
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError, () => { a_Failure(a_ServerError.Reason); });
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryCancel,
            input, false);
    }

    public override void DeclineAlly(string a_UserID, Action a_Success, Action a_Cancel)
    {
        SimpleAllyQueryImpl("Session/Decline", a_UserID, a_Success,
            (a_ServerError) =>
            {
                // An invalid invite is treated as already declined and reported as success.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.InvalidInvite)
                {
                    a_ServerError.Accept();
                    a_Success();
                }
                else
                {
                    AcceptCancel(a_ServerError, a_Cancel);
                }
            });
    }

    public override void RemoveAlly(string a_UserID, Action a_Success, Action a_Cancel)
    {
        SimpleAllyQueryImpl("Session/Remove", a_UserID, a_Success, 
            (a_ServerError) =>
            {
                // Already not an ally counts as a successful removal.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.NoLongerAlly)
                {
                    a_ServerError.Accept();
                    a_Success();
                }
                else
                {
                    AcceptCancel(a_ServerError, a_Cancel);
                }
            });
    }

    /// <summary>
    /// Posts a user ID to the given route; the caller's handler receives every error unchanged.
    /// </summary>
    void SimpleAllyQueryImpl(string a_Query, string a_UserID, Action a_Success, RemoteServerAPI.ServerErrorHandler a_Failure)
    {
        var input = CreateGenericSessionInput();
        input.Add("UserId", Convert.ToInt64(a_UserID));

        m_RequestWrapper.PostJSONSessionRequest<GenericResult>(a_Query, 
            (a_Result) => 
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(); 
            }, a_Failure,
            ASFRequestHandler.EConnectionErrorAction.RetryCancel, input, false);
    }

    struct AlliesResult
    {
        public bool News;
        public EmbeddedAllyInfo[] Allies;
        public ChallengeUpdates CU;
    }

    public override void LoadAllies(Action<List<Ally>, ChallengeUpdates> a_Success, Action a_Failure)
    {
        m_RequestWrapper.PostJSONSessionRequest<AlliesResult>("Session/Allies", 
            (a_Result) =>
            {
                List<Ally> allies = null;
                // One ally with an unknown captain unit fails the whole list, and news is then not
                // refreshed.
                if (ProcessEmbeddedAllyInfos(a_Result.Allies, out allies))
                {
                    m_PlayerUpdateCache.UpdateNews(a_Result.News);
                    a_Success(allies, a_Result.CU);
                }
                else
                {
                    a_Failure();
                }
            }, (a_ServerError) =>
            {
                AcceptCancel(a_ServerError, a_Failure);
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryCancel, 
            CreateGenericSessionInput(), false);
    }

    struct InvitesResult
    {
        public bool News;
        public EmbeddedAllyInfo[] Invites;
    }

    public override void LoadInvites(Action<List<Ally>> a_Success, Action a_Failure)
    {
        m_RequestWrapper.PostJSONSessionRequest<InvitesResult>("Session/Invites",
            (a_Result) =>
            {
                List<Ally> allies = null;
                // Same all-or-nothing conversion as LoadAllies.
                if (ProcessEmbeddedAllyInfos(a_Result.Invites, out allies))
                {
                    m_PlayerUpdateCache.UpdateNews(a_Result.News);
                    a_Success(allies);
                }
                else
                {
                    a_Failure();
                }
            }, (a_ServerError) =>
            {
                AcceptCancel(a_ServerError, a_Failure);
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryCancel, 
            CreateGenericSessionInput(), false);
    }

    struct RecommendedResult
    {
        public bool News;
        public EmbeddedAllyInfo[] Info;
    }

    public override void LoadRecommended(Action<List<Ally>> a_Success, Action a_Failure)
    {
        m_RequestWrapper.PostJSONSessionRequest<RecommendedResult>("Session/Recommended",
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);

                // Unlike LoadAllies, entries with unknown captain units are skipped; a_Failure
                // runs only if none are left.
                var allies = new List<Ally>(a_Result.Info.Length);
                foreach (var info in a_Result.Info)
                {
                    Ally ally = null;
                    if (ProcessEmbeddedAllyInfo(info, out ally))
                    {
                        allies.Add(ally);
                    }
                }

                if (allies.Count > 0)
                {
                    a_Success(allies);
                }
                else
                {
                    a_Failure();
                }
            }, (a_ServerError) =>
            {
                AcceptCancel(a_ServerError, a_Failure);
            }, 
            ASFRequestHandler.EConnectionErrorAction.RetryCancel, 
            CreateGenericSessionInput(), false);
    }
    #endregion

    #region ServerAPI Misc Methods
    public override void CompleteGuide(Player.EGuides a_Guides)
    {
        var input = CreateGenericSessionInput();
        input.Add("G", a_Guides);
        // Fire-and-forget like SetDisabledNotifications: no success callback, Continue action,
        // connection errors dropped.
        m_RequestWrapper.PostJSONSessionRequest("Session/CompleteGuide", null, 
            (a_ServerError) =>
            {
                if (a_ServerError.IsConnectionError())
                {
                    a_ServerError.Accept();
                }
            }, ASFRequestHandler.EConnectionErrorAction.Continue, input);
    }

    public override void CompleteTutorial(int a_XP, int a_Credits, int a_Coins, int a_CaptainUnitPoints, 
                                          EMedalType a_MissonOneMedal, uint a_RoadblockPos, uint a_GeneratePos, uint a_SiloPos, 
                                          int a_SteelGeneratorTime, AvailableUnit[] a_AcquiredUnits, Action<ChallengeUpdates> a_Success)
    {
        // Parallel arrays: units[i] and levels[i] describe the same acquired unit.
        int[] units = new int[a_AcquiredUnits.Length];
        int[] levels = new int[a_AcquiredUnits.Length];
        for (int i = 0; i < a_AcquiredUnits.Length; i++)
        {
            units[i] = a_AcquiredUnits[i].m_UnitDefinition.m_UnitID;
            levels[i] = a_AcquiredUnits[i].Level;
        }

        // Operation input; the short keys carry the tutorial results to record on the server.
        var input = CreateGenericOperationInput();
        input.Add("XP", a_XP);
        input.Add("C", a_Credits);
        input.Add("CO", a_Coins);
        input.Add("CUP", a_CaptainUnitPoints );
        input.Add("MOM", a_MissonOneMedal);
        input.Add("RoadblockPos", a_RoadblockPos);
        input.Add("GeneratorPos", a_GeneratePos);
        input.Add("SiloPos", a_SiloPos);
        input.Add("SGT", a_SteelGeneratorTime);
        input.Add("AU", units);
        input.Add("UL", levels);

        m_RequestWrapper.PostJSONSessionRequest<GenericChallengeUpdatesResult>("Session/FinishTutorial", 
            (a_Result) =>
            {
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
                a_Success(a_Result.CU);
            }, (a_ServerError) => 
            {
                AcceptAlreadyProcessedChallengeUpdateOperation(a_ServerError, a_Success);
            },
            ASFRequestHandler.EConnectionErrorAction.RetryRestart, 
            input, false);
    }

    /// <summary>
    /// The four leaderboard calls differ only in route and in whether a count is sent; ally boards
    /// send none.
    /// </summary>
    public override void GetLeaderboard(int a_Count, Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        var input = CreateGenericSessionInput();
        input.Add("Count", a_Count);
        GetLeaderboardGeneric(input, "Session/GetLeaderboard", a_Success, a_Failure);
    }

    public override void GetDailyLeaderboard(int a_Count, Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        var input = CreateGenericSessionInput();
        input.Add("Count", a_Count);
        GetLeaderboardGeneric(input, "Session/GetDailyLB", a_Success, a_Failure);
    }

    public override void GetAllyLeaderboard(Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        GetLeaderboardGeneric(CreateGenericSessionInput(), "Session/GetAllyLeaderboard", a_Success, a_Failure);
    }

    public override void GetAllyDailyLeaderboard(Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        GetLeaderboardGeneric(CreateGenericSessionInput(), "Session/GetAllyDailyLB", a_Success, a_Failure);
    }

    struct GetLeaderboardResult
    {
        public LeaderboardEntry[] Entries;
        public int[] AllyIndices;
        public int UserIndex;
    }

    void GetLeaderboardGeneric(Dictionary<string, object> a_Input, string a_Query, Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
    {
        m_RequestWrapper.PostJSONSessionRequest<GetLeaderboardResult>(a_Query,
            (a_Result) =>
            {
                // A missing ally index list becomes an empty array, so callers never get null for
                // it.
                var allies = (a_Result.AllyIndices == null) ? new int[0] : a_Result.AllyIndices;
                a_Success(a_Result.Entries, allies, a_Result.UserIndex);
            },
            (a_ServerError) =>
            {
                // LeaderboardsUnavailable is reported directly; other errors reach a_Failure only
                // if their retry was cancelled.
                if (a_ServerError.Reason == ServerAPI.EErrorCode.LeaderboardsUnavailable)
                {
                    a_ServerError.Accept();
                    a_Failure(a_ServerError.Reason);
                }
                else
                {
                    AcceptCancel(a_ServerError,
                        () =>
                        {
                            a_Failure(a_ServerError.Reason);
                        });
                }
            },
            ASFRequestHandler.EConnectionErrorAction.RetryCancel,
            a_Input, false);
    }

    #endregion

    #region Internal

    /// <summary>
    /// Claims only errors whose retry was cancelled and then calls the callback through
    /// Utils.SafeCall; every other error is left unaccepted.
    /// </summary>
    void AcceptCancel(ServerError a_Error, Action a_Callback)
    {
        if (a_Error.Status == EErrorStatus.Error_RetryCanceled)
        {
            a_Error.Accept();
            Utils.SafeCall(a_Callback);
        }
    }

    bool AcceptAlreadyProcessedOperation(ServerError a_Error)
    {
        return AcceptAlreadyProcessedOperation(a_Error, null);
    }

    /// <summary>
    /// Claims OperationAlreadyProcessed and calls the optional callback. It returns IsAccepted, so
    /// it also returns true for an error some earlier step already accepted.
    /// </summary>
    bool AcceptAlreadyProcessedOperation(ServerError a_Error, Action a_Callback)
    {
        if (a_Error.Reason == ServerAPI.EErrorCode.OperationAlreadyProcessed)
        {
            a_Error.Accept();
            Utils.SafeCall(a_Callback);
        }

        return a_Error.IsAccepted();
    }

    /// <summary>
    /// Same as AcceptAlreadyProcessedOperation, but the callback gets challenge updates from a
    /// separate GetChallenges request, so it runs later and asynchronously.
    /// </summary>
    bool AcceptAlreadyProcessedChallengeUpdateOperation(ServerError a_Error, Action<ChallengeUpdates> a_Callback)
    {
        if (a_Error.Reason == ServerAPI.EErrorCode.OperationAlreadyProcessed)
        {
            a_Error.Accept();
            GetChallengesForSync(a_Callback);
        }

        return a_Error.IsAccepted();
    }

    /// <summary>
    /// Claims an outdated asset hash and shows a restart error with the finish-mission label;
    /// callers check this before the already-processed case.
    /// </summary>
    bool FinishMissionDLCOutOfDateErrorHandler(ServerError a_Error)
    {
        if (a_Error.Reason == ServerAPI.EErrorCode.InvalidAssetFilesHash)
        {
            a_Error.Accept();
            ErrorUtils.ProcessRestartError(a_Error, "Label_FinishMissionOutOfDateDLC");
        }

        return a_Error.IsAccepted();
    }

    /// <summary>
    /// Base of every input: client version and platform. Used alone for requests sent before a
    /// session exists.
    /// </summary>
    Dictionary<string, object> CreateGenericInput()
    {
        var jsonInput = new Dictionary<string, object>();
        jsonInput.Add("Version", m_ClientVersion);
        AddPlatform(jsonInput);

        return jsonInput;
    }

    Dictionary<string, object> CreateGenericSessionInput()
    {
        return CreateGenericSessionInput(false);
    }

    Dictionary<string, object> CreateGenericOperationInput()
    {
        return CreateGenericSessionInput(true);
    }

    /// <summary>
    /// Adds the asset hash and experiments; operation inputs also take the next operation index
    /// from the handler, so each call consumes one index.
    /// </summary>
    Dictionary<string, object> CreateGenericSessionInput(bool a_SendOperationIndex)
    {
        var jsonInput = CreateGenericInput();
        jsonInput.Add("Hash", m_AssetFilesHash);
        jsonInput.Add("Experiments", m_AnalyticsExperiments);
        if (a_SendOperationIndex)
        {
            jsonInput.Add("OP", m_RequestWrapper.GetNextOperationIndex());
        }

        return jsonInput;
    }

    /// <summary>
    /// Plaintext is a fresh random IV-sized block followed by the UTF-8 token, so a 30-byte token
    /// gives 16 + 30 = 46 bytes before encryption. It is encrypted with the session key and IV,
    /// then sent as base64 under "EFA".
    /// </summary>
    Dictionary<string, object> CreateFacebookAccessTokenInput(string a_FacebookAccessToken, bool a_SendOperationIndex)
    {
        var facebookBytes = Encoding.UTF8.GetBytes(a_FacebookAccessToken);
        var encryptedFacebookTokenBytes = new byte[SessionAES256IVLength + facebookBytes.Length];

        var rndIV = new byte[SessionAES256IVLength];
        var rnd = new System.Security.Cryptography.RNGCryptoServiceProvider();
        rnd.GetBytes(rndIV);
        rndIV.CopyTo(encryptedFacebookTokenBytes, 0);
        facebookBytes.CopyTo(encryptedFacebookTokenBytes, SessionAES256IVLength);

        byte[] encryptedBytes = null;
        using (var cryptographer = new SymmetricKeyCryptographerAES(m_SessionAES256Key, m_SessionAES256IV))
        {
            encryptedBytes = cryptographer.EncryptData(encryptedFacebookTokenBytes);
        }

        var jsonInput = CreateGenericSessionInput(a_SendOperationIndex);
        jsonInput.Add("EFA", System.Convert.ToBase64String(encryptedBytes));

        return jsonInput;
    }

    void AddPlatform(Dictionary<string, object> a_Dictionary)
    {
        a_Dictionary.Add("Platform", PlatformIdentifier);
    }

    struct TimestampResult
    {
        public int Timestamp;
    }

    /// <summary>
    /// Posted without input or session; only the reply's timestamp is passed on.
    /// </summary>
    void TryGetTimestamp(Action<int> a_Success, ServerErrorHandler a_Failure)
    {
        m_RequestWrapper.PostJSON<TimestampResult>("Client/Timestamp",
            (a_TimeStamp) =>
            {
                a_Success(a_TimeStamp.Timestamp);
            }, a_Failure, ASFRequestHandler.EConnectionErrorAction.RetryRestart, null);
    }

    struct InterimTokenResult
    {
        public byte[] InterimToken;
    }

    /// <summary>
    /// Two requests in sequence: the server timestamp is signed together with a random nonce to
    /// obtain an interim token. A reply without a token is reported as Error_InvalidResponse.
    /// </summary>
    void TryGetInterimToken(Action<byte[]> a_Success, ServerErrorHandler a_Failure)
    {
        TryGetTimestamp(
            (timestamp) =>
            {
                var inputForInterimToken = GenerateInterimTokenInput(timestamp);
                m_RequestWrapper.PostJSON<InterimTokenResult>("Client/InterimToken",
                    (a_Result) =>
                    {
                        if (a_Result.InterimToken == null)
                        {
                            a_Failure(new ServerAPI.ServerError(ServerAPI.EErrorStatus.Error_InvalidResponse));
                        }
                        else
                        {
                            a_Success(a_Result.InterimToken);
                        }
                    }, a_Failure, ASFRequestHandler.EConnectionErrorAction.RetryRestart, inputForInterimToken);
            }, a_Failure);
    }

    /// <summary>
    /// Parameters of the computational challenge the client must solve before it may register.
    /// </summary>
    struct ChallengeResult
    {
        public byte[] Salt;
        public int Bits;
        public int Rounds;
    }

    struct CreateClientResult
    {
        public byte[] ClientId;
    }

    /// <summary>
    /// Registration chain: interim token, then challenge, then a new RSA key pair and signed
    /// solution, then Client/Create. The returned client ID is written to storage before a_Success,
    /// so a failed write reports Error_RequestError instead.
    /// </summary>
    void CreateClient(Action a_Success, ServerErrorHandler a_Failure)
    {
        Debug.Log("Create a client ID and save it");

        TryGetInterimToken(
            (a_InterimToken) =>
            {
                // GetClientChallengeInput has no error path, so a_Failure is not reached for
                // challenge errors.
                GetClientChallengeInput(
                    a_InterimToken,
                    (a_ChallengeResult) =>
                    {
                        Dictionary<string, object> createClientInput = null;

                        // A new key pair: its private key replaces m_RSAParameters and is stored
                        // in the client data, so later logins can sign with it.
                        using (var cryptographer = new PublicKeyCryptographerRSA())
                        {
                            m_RSAParameters = cryptographer.PrivateKey;
                            m_ClientData.rsaKey = new RSAKey(m_RSAParameters);
                            createClientInput = GenerateClientCreateInput(a_InterimToken, a_ChallengeResult, cryptographer);
                        }

                        m_RequestWrapper.PostJSON<CreateClientResult>("Client/Create",
                            (a_CreateClient) =>
                            { 
                                m_ClientData.clientID = a_CreateClient.ClientId;
                                if (ClientStorage.Write(ServerID, m_ClientData))
                                {
                                    a_Success();
                                }
                                else
                                {
                                    a_Failure(new ServerError(EErrorStatus.Error_RequestError));
                                }
                            }, a_Failure, ASFRequestHandler.EConnectionErrorAction.RetryRestart, createClientInput);
                    });
            },
            (a_ServerError) =>
            {
                a_Failure(a_ServerError);
            });
    }

    struct ClientLoginResult
    {
        public byte[] SessionSecret;
    }

    /// <summary>
    /// Login reply: the user ID doubles as the analytics ID, the flags switch analytics packages,
    /// and the blocked list filters analytics events.
    /// </summary>
    struct SessionLoginResult
    {
        public int UserId;
        public int Version;
        public bool AnalyticsEnabled;
        public bool OmniataEnabled;
        public bool ZaltebexEnabled;
        public bool AdjustEnabled;
        public string[] BlockedEventTypes;
    }

    /// <summary>
    /// Signs the interim token with the shared key and posts it to get the challenge parameters; no
    /// error handler is passed.
    /// </summary>
    void GetClientChallengeInput(byte[] a_InterimToken, Action<ChallengeResult> a_Success)
    {
        var requestSignature = new SignatureSHA1Generator(s_ClientSignatureKey);
        requestSignature.AddBytes(a_InterimToken);

        var inputForClientChallenge = CreateGenericInput();   
        inputForClientChallenge.Add("InterimToken", System.Convert.ToBase64String(a_InterimToken));
        inputForClientChallenge.Add("Signature", System.Convert.ToBase64String(requestSignature.GetSignature().Value));

        m_RequestWrapper.PostJSON<ChallengeResult>("Client/Challenge",
            (a_ChallengeResult) =>
            {
                a_Success(a_ChallengeResult);
            }, null, ASFRequestHandler.EConnectionErrorAction.RetryRestart, inputForClientChallenge);
    }

    /// <summary>
    /// Proves ownership of the stored client ID by signing the ID followed by the interim token
    /// with the RSA key, then decrypts the returned session secret with the same key.
    /// </summary>
    void LoginClient(byte[] a_InterimToken, Action a_Completed, ServerErrorHandler a_Failed)
    {
        Dictionary<string, object> inputForClientLogin = null;

        using (var cryptographer = new PublicKeyCryptographerRSA(m_RSAParameters))
        {
            inputForClientLogin = GenerateClientLoginInput(m_ClientData.clientID, a_InterimToken, cryptographer);
        }

        m_RequestWrapper.PostJSON<ClientLoginResult>("Client/Login",
            (a_Result) =>
            {
                if (a_Result.SessionSecret != null)
                {
                    bool decryptError = false;
                    byte[] sessionKey = null;
                    try
                    {
                        using (var cryptographer = new PublicKeyCryptographerRSA(m_RSAParameters))
                        {
                            var stopwatch = new Stopwatch();
                            stopwatch.Start();
                            byte[] decryptedSecret = cryptographer.DecryptData(a_Result.SessionSecret);
                            stopwatch.Stop();
                            // Only logs the decryption time.
                            Debug.Log("DecryptData took " + stopwatch.ElapsedMilliseconds + " ms");

                            // 68 is the full secret layout: 20 + 32 + 16 bytes. Any other length
                            // shows a restart error with ClientVersionMismatch.
                            const int AES256Header = 68;
                            if (decryptedSecret.Length != AES256Header)
                            {
                                decryptError = true;
                                ErrorUtils.ProcessRestartError(new ServerError( EErrorStatus.Error_RequestError, ServerAPI.EErrorCode.ClientVersionMismatch ));
                            }

                            if (!decryptError)
                            {
                                // The first 20 bytes become the session key given to the handler
                                // below.
                                sessionKey = new byte[SessionKeyLength];
                                Array.Copy(decryptedSecret, SessionKeyOffset, sessionKey, 0, SessionKeyLength);

                                m_SessionAES256Key = null;
                                m_SessionAES256IV = null;
                                // The AES key and IV are sliced at their fixed offsets for later
                                // token encryption.
                                if (decryptedSecret.Length >= AES256Header)
                                {
                                    m_SessionAES256Key = new byte[SessionAES256KeyLength];
                                    Array.Copy(decryptedSecret, SessionAES256KeyOffset, m_SessionAES256Key, 0, SessionAES256KeyLength);

                                    m_SessionAES256IV = new byte[SessionAES256IVLength];
                                    Array.Copy(decryptedSecret, SessionAES256IVOffset, m_SessionAES256IV, 0, SessionAES256IVLength);
                                }
                            }
                        }
                    }
                    catch
                    {
                        decryptError = true;
                        ErrorUtils.ProcessRestartError(new ServerError(EErrorStatus.Error_InvalidResponse));
                    }

                    if (!decryptError)
                    {
                        // The session is opened on the handler before a_Completed, so the session
                        // login that follows can be posted.
                        m_RequestWrapper.InitialiseSession(sessionKey, m_ClientData.clientID);
                        a_Completed();
                    }
                }
            }, a_Failed, ASFRequestHandler.EConnectionErrorAction.RetryRestart, inputForClientLogin);

    }

    /// <summary>
    /// Opens the game session over the client session: plain client login, or Facebook login when a
    /// token is given, with push token, language and time zone added.
    /// </summary>
    void LoginSession(bool a_IsNewUser, string a_FacebookAccessToken, Action<int> a_Completed, ServerErrorHandler a_Failed)
    {
        Action<SessionLoginResult> loginSucceeded = (a_Result) =>
        {
            // The stored record is rewritten only when the returned user ID or analytics flag
            // differs from what is saved.
            if (a_Result.UserId != m_ClientData.analyticsUserID || a_Result.AnalyticsEnabled != m_ClientData.analyticsEnabled)
            {
                m_ClientData.analyticsUserID = a_Result.UserId;
                m_ClientData.analyticsEnabled = a_Result.AnalyticsEnabled;
                if (!ClientStorage.Write<ClientData>(ServerID, m_ClientData))
                {
                    a_Failed(new ServerError(EErrorStatus.Error_RequestError, ServerAPI.EErrorCode.ClientStorageError));
                }
            }

            Action completeSessionLogin = () =>
                {
                    var analytics = AnalyticsManager.Get();
                    analytics.SetAnalyticsPackageState(AnalyticsManager.AnalyticsPackages.Omniata, a_Result.OmniataEnabled);
                    analytics.SetAnalyticsPackageState(AnalyticsManager.AnalyticsPackages.Zaltebex, a_Result.ZaltebexEnabled);
                    analytics.SetAnalyticsPackageState(AnalyticsManager.AnalyticsPackages.Adjust, a_Result.AdjustEnabled);
                    analytics.SetBlockedEventTypes(a_Result.BlockedEventTypes == null ? new string[0] : a_Result.BlockedEventTypes);

                    if (a_IsNewUser)
                    {
                        m_RequestWrapper.EndSession();
                        a_Failed(new ServerError(EErrorStatus.Error_RequestError, ServerAPI.EErrorCode.InvalidAssetFilesHash ));
                    }
                    else
                    {
                        a_Completed(a_Result.UserId);
                    }
                };

            // Runs after the client data update above, because InitialiseAnalytics reads the
            // stored analytics user ID.
            InitialiseAnalytics(completeSessionLogin);
        };

        // Any failure ends the handler's session before reporting.
        ServerErrorHandler loginFailed = (a_ServerError) =>
        {
            m_RequestWrapper.EndSession();
            a_Failed(a_ServerError);
        };

        string route = "Session/LoginClient";
        Dictionary<string, object> loginSessionInput = CreateGenericSessionInput();

        // A Facebook login uses an encrypted-token input without an operation index.
        if (!string.IsNullOrEmpty(a_FacebookAccessToken))
        {
            route = "Session/LoginFacebook";
            loginSessionInput = CreateFacebookAccessTokenInput(a_FacebookAccessToken, false);
        }

        // Pass our Push Token
        string pushToken = RemoteNotificationManager.GetToken();
        if (pushToken != String.Empty)
        {
            loginSessionInput.Add("PT", pushToken);
        }
        
        VGLocalization.LanguageCode language = VGLocalization.LocalizationManager.instance.GetLanguage();
        // Language is sent only when it is not English, as the lower-case enum name.
        if (language != VGLocalization.LanguageCode.EN)
        {
            string lnString = language.ToString().ToLower();
            loginSessionInput.Add("Ln", lnString);
        }

        // Minutes from UTC, for example 120 for UTC+2 or -300 for UTC-5.
        double offsetMinutes = DateTimeOffset.Now.Offset.TotalMinutes;
        loginSessionInput.Add("TZ", offsetMinutes);

        m_RequestWrapper.PostJSONSessionRequest<SessionLoginResult>(route, loginSucceeded, loginFailed, ASFRequestHandler.EConnectionErrorAction.RetryRestart, loginSessionInput, false);
    }

    /// <summary>
    /// Runs the chain: interim token, LoginClient, LoginSession, game data load, then GetUser with
    /// the player ID from the session login.
    /// </summary>
    void LoginUser(bool a_IsNewUser, string a_FacebookAccessToken, Action<PlayerData, DateTime> a_Callback, ServerErrorHandler a_ErrorCallback)
    {
        TryGetInterimToken(
            (a_InterimToken) =>
            {
                Action<int> loginCompleted = (a_PlayerID) =>
                {
                    // Need Game Data before GetUser, so we can attempt to build units
                    CoroutineExecutor.Get().StartCoroutine(GameData.LoadGameData(() => { GetUser(a_PlayerID, a_Callback, a_ErrorCallback); }));
                };

                Action loginClientAndSessionSucceeded = () => { LoginSession(a_IsNewUser, a_FacebookAccessToken, loginCompleted, a_ErrorCallback); };

                LoginClient(a_InterimToken, loginClientAndSessionSucceeded, a_ErrorCallback);
            },
            (a_ServerError) =>
            {
                a_ErrorCallback(a_ServerError);
            });
    }

    /// <summary>
    /// A negative stored analytics ID skips analytics entirely. Otherwise analytics is initialised,
    /// and experiments are fetched only on the first call and then cached for later requests.
    /// </summary>
    void InitialiseAnalytics(Action a_Completed)
    {
        if (m_ClientData.analyticsUserID < 0)
        {
            a_Completed();
        }
        else
        {
            AnalyticsManager.Get().InitialiseAnalytics(m_ClientData.analyticsUserID, m_ClientData.analyticsEnabled);

            if (m_AnalyticsExperiments == null)
            {
                AnalyticsManager.Get().GetExperiments(
                    (a_Experiments) => 
                    {
                        m_AnalyticsExperiments = a_Experiments;
                        a_Completed();
                    });
            }
            else
            {
                a_Completed();
            }
        }
    }

    /// <summary>
    /// Full user load at login with "RR" set to true; the login time comes from the reply's
    /// timestamp.
    /// </summary>
    void GetUser(int a_PlayerID, Action<PlayerData, DateTime> a_Success, ServerErrorHandler a_ErrorCallback)
    {
        Dictionary<string, object> getUserInput = CreateGenericSessionInput();
        getUserInput.Add("RR", true);

        Action<UserResult> getUserSucceeded = (a_Result) =>
        {
            DateTime loginUTC = ServerDataUtils.FromEpochTime(a_Result.Timestamp);

            PlayerData playerData;

            // The caller gets the data before news and energy are refreshed, and a unit with an
            // unknown ID fails the login with Error_InvalidResponse.
            if (ProcessPlayerData(a_PlayerID, a_Result, loginUTC, out playerData))
            {
                a_Success(playerData, loginUTC);
                m_PlayerUpdateCache.UpdateEnergy(a_Result.EnergySec);
                m_PlayerUpdateCache.UpdateNews(a_Result.News);
            }
            else
            {
                a_ErrorCallback(new ServerError(EErrorStatus.Error_InvalidResponse));
            }
        };

        m_RequestWrapper.PostJSONSessionRequest<UserResult>("Session/GetUser", getUserSucceeded, a_ErrorCallback, ASFRequestHandler.EConnectionErrorAction.RetryRestart, getUserInput, false);
    }

    /// <summary>
    /// Fetches the player again with "RR" false to rebuild lost replies. It passes no error
    /// handler, shows a restart error on unreadable data, and uses the original login time for
    /// generator timing.
    /// </summary>
    void GetUserForSync(int a_UserId, DateTime loginUTC, Action<PlayerData, int, bool> a_Success)
    {
        Dictionary<string, object> getUserInput = CreateGenericSessionInput();
        getUserInput.Add("RR", false);

        Action<UserResult> getUserSucceeded = (a_Result) =>
        {
            PlayerData playerData;

            if (ProcessPlayerData(a_UserId, a_Result, loginUTC, out playerData))
            {
                a_Success(playerData, a_Result.EnergySec, a_Result.News);
            }
            else
            {
                ErrorUtils.ProcessRestartError(new ServerError(EErrorStatus.Error_InvalidResponse));
            }
        };

        m_RequestWrapper.PostJSONSessionRequest<UserResult>("Session/GetUser", getUserSucceeded, null, ASFRequestHandler.EConnectionErrorAction.RetryRestart, getUserInput, false);
    }

    struct PrepareStorePurchaseResult
    {
        public string PurchasePayload;
        public bool IsNewPurchase;
    }

    struct ProcessCoinPurchaseResult
    {
        public int TotalCoins;
    }

    /// <summary>
    /// Rebuilds challenge updates from a fresh progress list: every entry is reported with its
    /// array position as server index, and deadlines are copied from the local player rather than
    /// the reply.
    /// </summary>
    void GetChallengesForSync(Action<ChallengeUpdates> a_Success)
    {
        var input = CreateGenericSessionInput();
        Action<SessionGetChallengesResult> success = (a_Result) =>
            {
                var updates = new ChallengeUpdates();

                var challenges = Player.Get().Challenges;
                updates.DR = challenges.m_DailyDeadlineUTC;
                updates.WR = challenges.m_WeeklyDeadlineUTC;

                int numChallenges = a_Result.CP.Length;

                updates.P = new ChallengeProgressUpdate[numChallenges];
                for (int i = 0; i < numChallenges; ++i)
                {
                    updates.P[i] = new ChallengeProgressUpdate { I = i, P = a_Result.CP[i] };
                }

                updates.U = a_Result.UC;

                a_Success(updates);
            };

        m_RequestWrapper.PostJSONSessionRequest<SessionGetChallengesResult>("Session/GetChallenges", success, null, ASFRequestHandler.EConnectionErrorAction.RetryRestart, input, false);
    }

    /// <summary>
    /// Compares the daily, weekly and all-time tables in turn, collecting changed progress and
    /// newly unclaimed rewards; deadlines come from the new data.
    /// </summary>
    ChallengeUpdates CalculateChallengeUpdatesFromPlayerData(PlayerData a_Old, PlayerData a_New)
    {
        var oldChallenges = a_Old.m_ChallengeProgress;
        var newChallenges = a_New.m_ChallengeProgress;

        var progressUpdates = new List<ChallengeProgressUpdate>();
        var unclaimedUpdates = new List<int>();

        CalculateChallengeUpdates(oldChallenges.m_Daily, newChallenges.m_Daily, progressUpdates, unclaimedUpdates);
        CalculateChallengeUpdates(oldChallenges.m_Weekly, newChallenges.m_Weekly, progressUpdates, unclaimedUpdates);
        CalculateChallengeUpdates(oldChallenges.m_AllTime, newChallenges.m_AllTime, progressUpdates, unclaimedUpdates);

        return new ChallengeUpdates
        {
            P = progressUpdates.ToArray(),
            U = unclaimedUpdates.ToArray(),
            DR = newChallenges.m_DailyDeadlineUTC,
            WR = newChallenges.m_WeeklyDeadlineUTC,
        };
    }

    /// <summary>
    /// Pairs entries by position, so both arrays must be the same length. Progress is reported
    /// whenever the count differs, and an unclaimed reward only when it was absent before and
    /// present now.
    /// </summary>
    void CalculateChallengeUpdates(
        ChallengeProgress[] a_Old, ChallengeProgress[] a_New, 
        List<ChallengeProgressUpdate> a_ProgressUpdates, List<int> a_UnclaimedRewardServerIndices)
    {
        for (int i = 0; i < a_Old.Length; ++i)
        {
            if (a_Old[i].m_CurrentCompleted != a_New[i].m_CurrentCompleted)
            {
                ChallengeProgressUpdate update = new ChallengeProgressUpdate();
                update.I = a_New[i].m_ServerIndex;
                update.P = a_New[i].m_CurrentCompleted;
                a_ProgressUpdates.Add(update);
            }

            if (!a_Old[i].HasUnclaimedReward && a_New[i].HasUnclaimedReward)
            {
                a_UnclaimedRewardServerIndices.Add(a_New[i].m_ServerIndex);
            }
        }
    }


    #endregion

    #region ServerAPI Debug Methods

    /// <summary>
    /// With the record dropped, the next LoginPlayer finds no stored data and registers a new
    /// client.
    /// </summary>
    public override void Reset()
    {
        // remove local storage for identifier
        ClientStorage.Drop(ServerID);
    }

    struct DebugCreditsResult
    {
        public int Credits;
    }

    #endregion

    #region Client Creation

    /// <summary>
    /// Eight random bytes read as a signed 64-bit nonce; the signature covers the timestamp and
    /// then the nonce, and the server must check the same order.
    /// </summary>
    Dictionary<string, object> GenerateInterimTokenInput(int a_Timestamp)
    {
        byte[] nonceArray = new byte[8];
        var random = new System.Security.Cryptography.RNGCryptoServiceProvider();
        random.GetBytes(nonceArray);
        Int64 nonce = System.BitConverter.ToInt64(nonceArray, 0);

        var requestSignature = new SignatureSHA1Generator(s_ClientSignatureKey);
        requestSignature.AddInt32(a_Timestamp);
        requestSignature.AddInt64(nonce);

        var jsonInput = CreateGenericInput();
        jsonInput.Add("Timestamp", a_Timestamp);
        jsonInput.Add("Nonce", nonce);
        jsonInput.Add("Signature", System.Convert.ToBase64String(requestSignature.GetSignature().Value));

        return jsonInput;
    }

    /// <summary>
    /// Solves the server's challenge for the interim token, timing it, then signs the token
    /// followed by the solution with the new private key. The public exponent and modulus are sent
    /// so the server can check that signature.
    /// </summary>
    Dictionary<string, object> GenerateClientCreateInput(byte[] a_InterimToken, ChallengeResult a_clientChallengeResult, PublicKeyCryptographerRSA a_cryptographer)
    {
        System.Security.Cryptography.RSAParameters publicKey = a_cryptographer.PublicKey;

        Stopwatch challengeTimer = new Stopwatch();
        challengeTimer.Start();
        SecurityChallengeSettings clientCreationChallenge = new SecurityChallengeSettings(a_clientChallengeResult.Salt, a_clientChallengeResult.Bits, a_clientChallengeResult.Rounds);
        byte[] solution = new SecurityChallengeGenerator(clientCreationChallenge).ComputeSolution(a_InterimToken);
        challengeTimer.Stop();
        Debug.Log("Calculating challenge (rounds: " + a_clientChallengeResult.Rounds + ") result took " + challengeTimer.ElapsedMilliseconds + " ms");

        // Token then solution: a 32-byte token and a 20-byte solution give a 52-byte block to
        // sign.
        byte[] signedBytes = new byte[a_InterimToken.Length + solution.Length];
        a_InterimToken.CopyTo(signedBytes, 0);
        solution.CopyTo(signedBytes, a_InterimToken.Length);

        byte[] signature = a_cryptographer.SignData(signedBytes);

        var jsonInput = CreateGenericInput();
        jsonInput.Add("PublicKeyExponent", Convert.ToBase64String(publicKey.Exponent));
        jsonInput.Add("PublicKeyModulus", Convert.ToBase64String(publicKey.Modulus));
        jsonInput.Add("InterimToken", Convert.ToBase64String(a_InterimToken));
        jsonInput.Add("Solution", Convert.ToBase64String(solution));
        jsonInput.Add("Signature", Convert.ToBase64String(signature));

        return jsonInput;
    }

    #endregion

    #region Client Login

    /// <summary>
    /// Signs the client ID followed by the interim token; the same order is built into signedBytes
    /// here.
    /// </summary>
    Dictionary<string, object> GenerateClientLoginInput(byte[] a_clientId, byte[] a_InterimToken, PublicKeyCryptographerRSA cryptographer)
    {
        byte[] signedBytes = new byte[a_clientId.Length + a_InterimToken.Length];
        a_clientId.CopyTo(signedBytes, 0);
        a_InterimToken.CopyTo(signedBytes, a_clientId.Length);
        byte[] signature = cryptographer.SignData(signedBytes);

        var jsonInput = CreateGenericInput();
        jsonInput.Add("ClientId", Convert.ToBase64String(a_clientId));
        jsonInput.Add("InterimToken", Convert.ToBase64String(a_InterimToken));
        jsonInput.Add("Signature", Convert.ToBase64String(signature));

        return jsonInput;
    }

    #endregion

    #region Post Data Conversion

    /// <summary>
    /// Expands each raid into one entry per district. District j takes its packed info from entry
    /// j-1, so district 0 has none, and districts past the sent data keep defaults.
    /// </summary>
    RecentRaidResult[] CreateRecentRaidResult(RaidResult[] raids)
    {
        int length = raids.Length;
        RecentRaidResult[] results = new RecentRaidResult[length];

        for (int i = 0; i < length; ++i)
        {
            RaidResult raid = raids[i];
            DistrictAttackInfo[] districtInfo = new DistrictAttackInfo[GameData.GameValues.NumDistricts];

            int numDistricts = raid.DistrictAttackInfo.Length;
            for (int j = 0; j < districtInfo.Length; ++j)
            {
                DistrictAttackInfo.EBuildingState powerPlant = DistrictAttackInfo.EBuildingState.NotBuilt;
                DistrictAttackInfo.EBuildingState foundry = DistrictAttackInfo.EBuildingState.NotBuilt;
                DistrictAttackInfo.ERoute routeTaken = DistrictAttackInfo.ERoute.NotReached;

                // With 2 entries and 4 districts: district 0 has no data and is reached, districts
                // 1 and 2 read entries 0 and 1, and district 3 has no data and is not reached,
                // since 3 > 2.
                if (j - 1 >= 0 && j - 1 < numDistricts)
                {
                    powerPlant = DistrictAttackInfoBitField.ReadPowerPlantState(raid.DistrictAttackInfo[j - 1]);
                    foundry = DistrictAttackInfoBitField.ReadFoundryState(raid.DistrictAttackInfo[j - 1]);
                    routeTaken = DistrictAttackInfoBitField.ReadRouteTaken(raid.DistrictAttackInfo[j - 1]);
                }

                // A district counts as killed when its index equals KilledDistrict, so a negative
                // value marks none.
                districtInfo[j] = new DistrictAttackInfo(j, j <= numDistricts, powerPlant, foundry, routeTaken, j == raid.KilledDistrict);
            }
            results[i] = new RecentRaidResult(raid.Name, raid.Rank, raid.Medal, raid.Credits, raid.Trophies, new PackedRaidSquad(raid.Squad), districtInfo);
        }

        return results;
    }

    /// <summary>
    /// Sets the deadlines, then fills daily, weekly and all-time entries from one shared server
    /// index, so server indices run through the three tables in that order.
    /// </summary>
    void UpdateChallengeProgressTable(ChallengeProgressTable a_ProgressTable, int[] a_ChallengeProgress, int[] a_UnclaimedChallengeIndices, 
                                      int a_ChallengeDeadlineUTCDaily, int a_ChallengeDeadlineUTCWeekly,
                                      int a_ChallengeDeadlineIntervalSecondsDaily, int a_ChallengeDeadlineIntervalSecondsWeekly)
    {
        int numChallenges = a_ProgressTable.NumChallenges;

        a_ProgressTable.SetDeadlines(a_ChallengeDeadlineUTCDaily, a_ChallengeDeadlineUTCWeekly, a_ChallengeDeadlineIntervalSecondsDaily, a_ChallengeDeadlineIntervalSecondsWeekly);

        // With 3 daily and 2 weekly challenges, weekly entries read server indices 3 and 4 and
        // all-time entries start at 5.
        int serverIndex = 0;
        UpdateChallengeProgressFromServerData(a_ProgressTable.m_Daily, ref serverIndex, a_ChallengeProgress, a_UnclaimedChallengeIndices);
        UpdateChallengeProgressFromServerData(a_ProgressTable.m_Weekly, ref serverIndex, a_ChallengeProgress, a_UnclaimedChallengeIndices);
        UpdateChallengeProgressFromServerData(a_ProgressTable.m_AllTime, ref serverIndex, a_ChallengeProgress, a_UnclaimedChallengeIndices);
    }

    void UpdateChallengeProgressFromServerData(ChallengeProgress[] a_ProgressSubset, ref int a_ServerIndex, int[] a_ChallengeProgress, int[] a_UnclaimedChallengeIndices)
    {
        int localIndex = 0;
        // Stops when either side runs out; local entries beyond the server data keep their old
        // values.
        while (localIndex < a_ProgressSubset.Length && a_ServerIndex < a_ChallengeProgress.Length)
        {
            a_ProgressSubset[localIndex].m_CurrentCompleted = a_ChallengeProgress[a_ServerIndex];
            // Previous progress is clamped down so it never exceeds current progress.
            if (a_ProgressSubset[localIndex].m_PreviousCompleted > a_ProgressSubset[localIndex].m_CurrentCompleted)
            {
                a_ProgressSubset[localIndex].m_PreviousCompleted = a_ProgressSubset[localIndex].m_CurrentCompleted;
            }
            // Linear search in the unclaimed list for each challenge.
            a_ProgressSubset[localIndex].m_UnclaimedReward = (Array.IndexOf(a_UnclaimedChallengeIndices, a_ServerIndex) >= 0);

            ++localIndex;
            ++a_ServerIndex;
        }
    }

    /// <summary>
    /// Builds local PlayerData from a user reply. It returns false on the first unit with an
    /// unknown ID, and a_Data is then only partly filled.
    /// </summary>
    bool ProcessPlayerData(int a_PlayerID, UserResult a_UserResult, DateTime a_ServerLoginUTC, out PlayerData a_Data)
    {
        var raids = CreateRecentRaidResult(a_UserResult.Raids);
        a_Data = new PlayerData(a_PlayerID, a_UserResult.Name, a_UserResult.Rank, a_UserResult.XP, a_UserResult.FBLinked, raids);
        a_Data.m_DisabledNotifications = a_UserResult.DisabledNotifications;
        a_Data.m_Credits = a_UserResult.Credits;
        a_Data.m_Coins = a_UserResult.Coins;
        a_Data.m_Trophies = a_UserResult.Trophy;
        a_Data.m_GuidesMask = (Player.EGuides)a_UserResult.GuidesMask;
        if (a_Data.m_GuidesMask != Player.EGuides.None)
        {
            // User has at least some of the mainline tutorial progress, so they're skipping straght to catchup mode
            a_Data.m_TutorialMask = Player.ETutorialStages.All;
        }
        // The reply gives the last finished mission, so the next one is the last unlocked: 12
        // becomes 13.
        a_Data.m_LastUnlockedMissionID = a_UserResult.LastMission + 1;
        a_Data.m_MissionMedals = a_UserResult.MM;
        a_Data.m_LastCompletedEventID = a_UserResult.LastEvent;
        a_Data.m_LastCompletedEventBossStageID = a_UserResult.LastStage;
        a_Data.m_LastEventFinishTime = a_UserResult.LastEventTime;
        UpdateChallengeProgressTable(a_Data.m_ChallengeProgress, a_UserResult.ChallengeProgress, a_UserResult.UnclaimedChallengeIndices, a_UserResult.ChallengeDeadlineUTCDaily, a_UserResult.ChallengeDeadlineUTCWeekly, a_UserResult.ChallengeDeadlineIntervalSecondsDaily, a_UserResult.ChallengeDeadlineIntervalSecondsWeekly);

        a_Data.SetStatistics(
            a_UserResult.AttackWin,  a_UserResult.AttackLose, 
            a_UserResult.DefenseWin, a_UserResult.DefenseLose,
            a_UserResult.RecentWin,  a_UserResult.RecentLose,
            a_UserResult.RecentCredit, a_UserResult.RecentTrophy);

        foreach (var unitResult in a_UserResult.Units)
        {
            AvailableUnit availableUnit = ConvertToAvailableUnit(unitResult);
            if (availableUnit == null)
            {
                return false;
            }
            else
            {
                // Units go to the slot their index names, so slots not sent keep their default.
                a_Data.m_AvailableUnits[unitResult.Index] = availableUnit;
            }
        }
        a_Data.m_NumUnitsOwned = a_UserResult.Units.Length;

        a_Data.m_DestructiblePresetIDs = new List<int>(a_UserResult.Presets);

        for (int i = 0; i < a_UserResult.Districts.Length; i++)
        {
            // Each district gets the preset for its own index, the shared turret levels and the
            // login time for its generators.
            a_Data.m_Districts.Add(ConvertToDistrictData(a_UserResult.Districts[i], i, a_Data.GetDestructiblePresetID(i), a_UserResult.Turrets, a_ServerLoginUTC));
        }

        return true;
    }

    AvailableUnit ConvertToAvailableUnit(UnitResult unitResult)
    {
        return ConvertToAvailableUnit(unitResult.Index, unitResult.Bits);
    }

    /// <summary>
    /// Unpacks the unit ID, points and both stat offsets from the bits; an ID without a definition
    /// returns null, which callers treat as a failure.
    /// </summary>
    AvailableUnit ConvertToAvailableUnit(int unitIndex, long unitBits)
    {
        int unitId = UnitBitField.ReadUnitId(unitBits);
        GameData.UnitDefinition definition;
        if (GameData.FindUnitDefinitionForUnitID(unitId, out definition))
        {
            int unitPoints = UnitBitField.ReadUnitPoints(unitBits);
            int attackOffset = UnitBitField.ReadAttackOffset(unitBits);
            int defenseOffset = UnitBitField.ReadDefenseOffset(unitBits);
            return new AvailableUnit(definition, unitPoints, attackOffset, defenseOffset, unitIndex);
        }
        else
        {
            return null;
        }
    }

    DistrictData ConvertToDistrictData(RaidDistrictResult a_DistrictResult, int a_DistrictID, int a_DestructiblePresetID, int[] a_Turrets)
    {
        var districtData = CreateDistrictData(a_DistrictID, a_DistrictResult.Destructibles, a_DestructiblePresetID, a_Turrets, a_DistrictResult.Structures);
        return districtData;
    }

    /// <summary>
    /// Builds the same district as the raid version, then adds each steel generator with its start
    /// time and the login time.
    /// </summary>
    DistrictData ConvertToDistrictData(DistrictResult a_DistrictResult, int a_DistrictID, int a_DestructiblePresetID, int[] a_Turrets, DateTime a_ServerLoginUTC)
    {
        var districtData = CreateDistrictData(a_DistrictID, a_DistrictResult.Destructibles, a_DestructiblePresetID, a_Turrets, a_DistrictResult.Structures);

        if (a_DistrictResult.SteelGenerators != null)
        {
            for (int i = 0; i != a_DistrictResult.SteelGenerators.Length; ++i)
            {
                districtData.CreateAndAddSteelGenerator(a_DistrictResult.SteelGenerators[i].Id,
                                                        ServerDataUtils.FromEpochTime(a_DistrictResult.SteelGenerators[i].SteelTime),
                                                        a_ServerLoginUTC);
            }
        }

        return districtData;
    }

    /// <summary>
    /// Lists the set bits of the 64-bit mask in rising order: 0b1010 gives [1, 3], and bit 63 is
    /// found even though it makes the value negative.
    /// </summary>
    static List<int> CreateIndexListFromBitfield(long a_RemovedDestructibles)
    {
        List<int> removedIndices = new List<int>();
                
        int destructibleCount = 64;

        for (int i = 0; i < destructibleCount; ++i)
        {
            var curBit = (1L << i);
            if ((a_RemovedDestructibles & curBit) != 0)
            {
                removedIndices.Add(i);
            }
        }

        return removedIndices;
    }

    /// <summary>
    /// Builds one district: removed destructible indices, preset, turrets and structures.
    /// </summary>
    DistrictData CreateDistrictData(int a_DistrictID, long a_RemovedDestructibles, int a_DestructiblePresetID, int[] a_Turrets, StructureResult[] a_Structures)
    {
        var districtData = new DistrictData();
        districtData.m_DistrictID = a_DistrictID;

        var removedIndices = CreateIndexListFromBitfield(a_RemovedDestructibles);
        districtData.RemovedDestructibleIndicesArray = removedIndices.ToArray();
        
        districtData.SetDestructiblePresetID(a_DestructiblePresetID);

        // Turrets exist only in district 0; their placements use 1-based indices with the level
        // from the array.
        if (a_DistrictID == 0)
        {
            for (int i = 0; i < a_Turrets.Length; i++)
            {
                StructurePlacement placement = new StructurePlacement(GameData.EStructureType.Turret);
                placement.Index = i + 1;
                placement.Level = a_Turrets[i];

                districtData.m_Structures.Add(placement);
            }
        }

        for (int i = 0; i < a_Structures.Length; i++)
        {
            districtData.m_Structures.Add(ConvertToStructurePlacement(a_Structures[i]));
        }

        return districtData;
    }

    StructurePlacement ConvertToStructurePlacement(StructureResult a_StructureResult)
    {
        return new StructurePlacement(a_StructureResult.Id, a_StructureResult.Pos);
    }

    #endregion

    #region Post Method Helpers

    /// <summary>
    /// Adds only non-empty collections and a non-negative working district. At most one of new
    /// structure, level-up or destructible is sent, in that priority.
    /// </summary>
    void PrepareBaseUpdateInput(BaseUpdateInput a_Input, Dictionary<string, object> a_JsonInput)
    {
        if (a_Input.Districts != null && a_Input.Districts.Count > 0)
        {
            a_JsonInput.Add("Districts", a_Input.Districts);
        }
        if (a_Input.UnitMoves != null && a_Input.UnitMoves.Count > 0)
        {
            a_JsonInput.Add("UnitMoves", a_Input.UnitMoves);
        }

        if (a_Input.DistrictSteelCollect != null && a_Input.DistrictSteelCollect.Count > 0)
        {
            a_JsonInput.Add("DistrictSteelCollect", a_Input.DistrictSteelCollect);
        }

        if (a_Input.WorkingDistrict >= 0)
        {
            a_JsonInput.Add("WorkingDistrict", a_Input.WorkingDistrict);
        }

        if (a_Input.NewStructure != null)
        {
            a_JsonInput.Add("NewStructure", a_Input.NewStructure.Value);
        }
        else if (a_Input.LevelUpId != null)
        {
            a_JsonInput.Add("LevelUpId", a_Input.LevelUpId.Value);
        }
        else if (a_Input.Destructible != null)
        {
            // Sent one higher than the local index: local index 0 goes out as 1.
            a_JsonInput.Add("Destructible", 1 + a_Input.Destructible.Value);
        }
    }

    /// <summary>
    /// A null reward array gives an empty list; the shared cursor moves past each unit reward.
    /// </summary>
    List<ItemContent> GetItemsFromRewards(RewardResult[] a_Rewards, int[] a_FreeUnitIndices, ref int a_CurrentFreeUnitPosition, ItemSource a_itemSource)
    {
        var items = new List<ItemContent>(a_Rewards != null ? a_Rewards.Length : 0);

        if (a_Rewards != null)
        {
            foreach (var reward in a_Rewards)
            {
                items.Add(GetItemFromReward(reward, a_FreeUnitIndices, ref a_CurrentFreeUnitPosition, a_itemSource));
            }
        }

        return items;
    }

    int ConvertLevelToUnitPoints(int a_UnitId, int a_Level)
    {
        GameData.UnitDefinition definition;
        if (GameData.FindUnitDefinitionForUnitID(a_UnitId, out definition))
        {
            return definition.m_UPReqCurve.EvaluateToInt(a_Level);
        }
        return 0;
    }

    public enum RewardType
    {
        Credits,
        Coins,
        Unit,
        Gacha,
        Xp,
        Fuel,
        None
    }

    struct RewardResult
    {
        public RewardType Type;
        public long Number;
    }

    /// <summary>
    /// A unit reward takes the next free slot and moves the cursor, so more unit rewards than free
    /// slots throws. Currency, XP and fuel amounts are cast from long to int; any other type
    /// returns null and takes no slot.
    /// </summary>
    ItemContent GetItemFromReward(RewardResult a_Reward, int[] a_FreeUnitIndices, ref int a_CurrentFreeUnitPosition, ItemSource a_ItemSource)
    {
        ItemContent ret = null;

        switch (a_Reward.Type)
        {
            case RewardType.Unit:
                {
                    int index = a_FreeUnitIndices[a_CurrentFreeUnitPosition++];
                    long unitBits = a_Reward.Number;
                    int unitID = UnitBitField.ReadUnitId(unitBits);
                    int unitPoints = UnitBitField.ReadUnitPoints(unitBits);
                    int dpsBonus = UnitBitField.ReadAttackOffset(unitBits);
                    int healthBonus = UnitBitField.ReadDefenseOffset(unitBits);
                    ret = new ItemContent_Unit(index, unitID, unitPoints, dpsBonus, healthBonus, a_ItemSource);
                }
                break;

            case RewardType.Credits:
                ret = new ItemContent_Credits((int)a_Reward.Number, a_ItemSource);
                break;

            case RewardType.Coins:
                ret = new ItemContent_Coins((int)a_Reward.Number, a_ItemSource);
                break;

            case RewardType.Xp:
                ret = new ItemContent_Xp((int)a_Reward.Number, a_ItemSource);
                break;

            case RewardType.Fuel:
                ret = new ItemContent_Fuel((int)a_Reward.Number, a_ItemSource);
                break;

            default:
                break;
        }

        return ret;
    }

    /// <summary>
    /// Ally entry embedded in several replies: Time is epoch seconds and Captain holds packed unit
    /// bits.
    /// </summary>
    struct EmbeddedAllyInfo
    {
        public long UserId;
        public int Time;
        public string Name;
        public int Rank;
        public long Captain;
    }

    /// <summary>
    /// The list is created from the array's length, so the array must not be null. It stops at the
    /// first entry with an unknown captain unit and returns false.
    /// </summary>
    bool ProcessEmbeddedAllyInfos(EmbeddedAllyInfo[] a_EmbeddedAllyInfos, out List<Ally> a_Allies)
    {
        a_Allies = new List<Ally>(a_EmbeddedAllyInfos.Length);

        foreach (var info in a_EmbeddedAllyInfos)
        {
            Ally ally = null;
            if (!ProcessEmbeddedAllyInfo(info, out ally))
            {
                return false;
            }
            a_Allies.Add(ally);
        }

        return true;
    }

    /// <summary>
    /// Wraps the captain bits in a UnitResult with slot 0 so the usual conversion applies; an
    /// unknown captain unit fails the entry.
    /// </summary>
    bool ProcessEmbeddedAllyInfo(EmbeddedAllyInfo a_EmbeddedAllyInfo, out Ally a_Ally)
    {
        var captainUnit = ConvertToAvailableUnit(new UnitResult { Bits = a_EmbeddedAllyInfo.Captain });
        if (captainUnit == null)
        {
            a_Ally = null;
            return false;
        }

        a_Ally = new Ally
            (a_EmbeddedAllyInfo.Name, a_EmbeddedAllyInfo.UserId.ToString(), a_EmbeddedAllyInfo.Rank,
                captainUnit,
                ServerDataUtils.FromEpochTime(a_EmbeddedAllyInfo.Time));
        return true;
    }
    #endregion

    #region Misc

    /// <summary>
    /// Unity's integer Range excludes its maximum, so IDs run from 1 to 32766.
    /// </summary>
    static int GetStartAttackId()
    {
        return UnityEngine.Random.Range(1, 32767);
    }

    #endregion
}
