/*
 * Defines the client's single point of access to the game server: an abstract singleton whose
 * concrete type, local or remote, is chosen once by CreateInstance from a ServerInitialiser and
 * then fetched with Get until DestroyInstance clears it. Every game operation is an abstract
 * method that reports its results through callbacks rather than return values. Failures are
 * described by ServerError, which pairs a broad EErrorStatus with a detailed EErrorCode packed
 * from HTTP status codes, or by bare EErrorCode values passed to failure callbacks.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class ServerAPI
{
    // singleton instance
    protected static ServerAPI m_ServerAPI = null;
    /// <summary>
    /// Error codes are packed as HTTP status × 1000 + group × 500 + index, so group 0 holds generic
    /// codes and group 1 holds game-specific ones. For example, InvalidAssetFilesHash is 403 × 1000
    /// + 1 × 500 + 2 = 403502.
    /// </summary>
    private const Int32 ASFHTTPStatusCodeMultiplier = 1000;
    private const Int32 GameDependentStatusCodeOffset = 500;
    private const Int32 HTTPStatusCodeBadRequest = 400;
    private const Int32 HTTPStatusCodeUnauthorized = 401;
    private const Int32 HTTPStatusCodeForbidden = 403;
    private const Int32 HTTPStatusCodeNotFound = 404;
    private const Int32 HTTPStatusCodeInternalServerError = 500;
    /// <summary>
    /// ServerError treats 503 × 1000 = 503000 as the only code outside EErrorCode that gets its own
    /// status.
    /// </summary>
    public const Int32 HTTPStatusCodeServiceUnavailable = 503;

    public const String PlatformIdentifier = "Android";

    /// <summary>
    /// Values below 1000 are client-side conditions, because no packed HTTP code can be smaller
    /// than 400000. Each HTTP status owns a band of 1000 values, so codes stay unique only while
    /// group × 500 + index stays below 1000.
    /// </summary>
    public enum EErrorCode
    {
        Error_None                               = 0,
        Error_RetryCanceled                      = 1,
        ClientStorageError                       = 2,

        /// <summary>
        /// HTTP 400
        /// </summary>
        BadSyntax                                = (HTTPStatusCodeBadRequest * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 0,

        /// <summary>
        /// HTTP 401
        /// </summary>
        InvalidAuthorizationClientId             = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 0,
        /// <summary>
        /// Indices within a band go up by one: InvalidAuthorizationClientId is 401000, this is
        /// 401001, and the band continues up to UnknownFacebookUserId at 401007.
        /// </summary>
        InvalidAuthorizationSignature            = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 1,
        InvalidAuthorizationSessionKeyOrTime     = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 2,
        InvalidInterimToken                      = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 3,
        InvalidSignature                         = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 4,
        ExpiredTimestampOrNonce                  = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 5,
        InvalidOrExpiredFacebookAccessToken      = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 6,
        UnknownFacebookUserId                    = (HTTPStatusCodeUnauthorized * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 7,

        /// <summary>
        /// HTTP 403
        /// </summary>
        RequiresAuthorization                    = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 0,
        NotEnoughPrivileges                      = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 1,

        InconsistentParameters                   = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 2,
        IncompatibleParameters                   = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 3,

        /// <summary>
        /// The game-dependent group starts here at 403500, and indices 0 to 19 run up to
        /// NotEnoughSpace at 403519. An index of 500 or more would spill into the 404 band and
        /// collide with NotFound at 404000.
        /// </summary>
        LoginFailedBecauseOfRaid                 = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 0,
        ClientVersionMismatch                    = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 1,
        InvalidAssetFilesHash                    = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 2,
        NoLongerAlly                             = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 3,
        AlreadyAlly                              = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 4,
        InvalidInvite                            = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 5,
        AlreadyInvited                           = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 6,
        AllyListIsFull                           = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 7,
        YourAllyListIsFull                       = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 8,
        NameAlreadyUsed                          = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 9,
        NameIsProfane                            = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 10,
        GiftQueueInUse                           = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 11,
        GiftQueueIsFull                          = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 12,
        LeaderboardsUnavailable                  = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 13,
        InvalidOpponent                          = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 14,
        OperationAlreadyProcessed                = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 15,
        PurchaseReceiptAlreadyProcessed          = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 16,
        PurchaseReceiptCannotBeVerified          = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 17,
        UserIsBanned                             = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 18,
        NotEnoughSpace                           = (HTTPStatusCodeForbidden * ASFHTTPStatusCodeMultiplier) + (1 * GameDependentStatusCodeOffset) + 19,
        
        /// <summary>
        /// HTTP 404
        /// </summary>
        NotFound                                 = (HTTPStatusCodeNotFound * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 0,

        /// <summary>
        /// HTTP 500
        /// </summary>
        InternalStateError                       = (HTTPStatusCodeInternalServerError * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 0,
        SettingsFileError                        = (HTTPStatusCodeInternalServerError * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 1,
        DatabaseStateError                       = (HTTPStatusCodeInternalServerError * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 2,
        /// <summary>
        /// DatabaseConnectionError (500003) is the only request error that IsConnectionError counts
        /// as a connection problem.
        /// </summary>
        DatabaseConnectionError                  = (HTTPStatusCodeInternalServerError * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 3,
        WebRequestError                          = (HTTPStatusCodeInternalServerError * ASFHTTPStatusCodeMultiplier) + (0 * GameDependentStatusCodeOffset) + 4,
    };

    /// <summary>
    /// The broad category of a failure; the detailed server reason, when there is one, is kept in
    /// ServerError.Reason. Error_RetryCanceled here and Error_RetryCanceled in EErrorCode are
    /// separate values of separate enums.
    /// </summary>
    public enum EErrorStatus
    {
        Error_None,
        Error_InvalidSession,
        Error_Timeout,
        Error_ConnectionError,
        Error_RequestError,
        Error_ServiceUnavailable,
        Error_InvalidResponse,
        Error_InvalidErrorCode,
        Error_UnknownErrorCode,
        Error_PaymentError,
        Error_RetryCanceled
    };

    /// <summary>
    /// Holds an immutable Status/Reason pair plus a mutable accepted flag. The constructors that
    /// take no code leave Reason at Error_None, so Reason carries detail only when a code was given
    /// or decoded.
    /// </summary>
    public class ServerError
    {
        /// <summary>
        /// Stays false until Accept is called, and nothing here clears it again.
        /// </summary>
        private bool m_Accepted;

        public readonly EErrorStatus Status;
        public readonly EErrorCode Reason;

        public ServerError(EErrorStatus a_Status)
        {
            Status = a_Status;
            Reason = EErrorCode.Error_None;
        }

        public ServerError(EErrorStatus a_Status, EErrorCode a_Code)
        {
            Status = a_Status;
            Reason = a_Code;
        }

        /// <summary>
        /// Decodes a raw packed code. Any defined EErrorCode value, including the client values 0
        /// to 2, becomes Error_RequestError with that code as the reason. The value 503000 becomes
        /// Error_ServiceUnavailable. Anything else, such as 403520, becomes Error_UnknownErrorCode,
        /// and in these last two cases Reason is Error_None.
        /// </summary>
        public ServerError(Int32 a_ErrorCode)
        {
            // Enum.IsDefined accepts the boxed Int32 because it matches the enum's int underlying
            // type; an argument of another integer type would make it throw.
            if (Enum.IsDefined(typeof(EErrorCode), a_ErrorCode))
            {
                Status = EErrorStatus.Error_RequestError;
                Reason = (EErrorCode)a_ErrorCode;
            }
            else if (a_ErrorCode == HTTPStatusCodeServiceUnavailable * ASFHTTPStatusCodeMultiplier)
            {
                Status = EErrorStatus.Error_ServiceUnavailable;
                Reason = EErrorCode.Error_None;
            }
            else
            {
                Status = EErrorStatus.Error_UnknownErrorCode;
                Reason = EErrorCode.Error_None;
            }
        }

        public void Accept()
        {
            m_Accepted = true;
        }

        public bool IsAccepted()
        {
            return m_Accepted;
        }

        /// <summary>
        /// Returns true for a timeout, a lost connection, a 503 response, or a request error whose
        /// reason is DatabaseConnectionError. Every other status, including Error_InvalidSession,
        /// counts as not a connection error.
        /// </summary>
        public bool IsConnectionError()
        {
            return (Status == EErrorStatus.Error_Timeout ||
                    Status == EErrorStatus.Error_ConnectionError ||
                    Status == EErrorStatus.Error_ServiceUnavailable ||
                    (Status == EErrorStatus.Error_RequestError && Reason == EErrorCode.DatabaseConnectionError));
        }

        public override string ToString()
        {
            return "Status: " + Status.ToString() + " Reason: " + Reason.ToString();
        }
    };

    public delegate void ServerErrorHandler(ServerError a_Error);

    /// <summary>
    /// Only the first call builds an instance. If UseLocalPlayerData is set it creates
    /// LocalServerAPI; otherwise RemoteServerAPI gets the initialiser's URL and its
    /// ServerIdentifier, which falls back to that URL when no override is set. Later calls log an
    /// error and keep the existing instance, so changing servers needs DestroyInstance first.
    /// </summary>
    public static void CreateInstance(ServerInitialiser a_Initialiser)
    {
        if (ServerAPI.m_ServerAPI == null)
        {
            string serverUrl = a_Initialiser.ServerURL;
            string serverId = a_Initialiser.ServerIdentifier;
            
            bool useLocalFile = a_Initialiser.UseLocalPlayerData;

            if (useLocalFile)
            {
                m_ServerAPI = new LocalServerAPI();
            }
            else
            {
                m_ServerAPI = new RemoteServerAPI(serverUrl, serverId);   
            }
        }
        else
        {
            Debug.LogError("ServerAPI.CreateInstance(): There is already one instance of this singleton!");
        }
    }
    
    /// <summary>
    /// Runs the instance's OnDestroy hook, then clears the field so that a later CreateInstance can
    /// build a new instance. Does nothing when no instance exists.
    /// </summary>
    public static void DestroyInstance()
    {
        if (ServerAPI.m_ServerAPI != null)
        {
            ServerAPI.m_ServerAPI.OnDestroy();
            ServerAPI.m_ServerAPI = null;
        }
    }
    
    /// <summary>
    /// When called before CreateInstance or after DestroyInstance, it logs an error and returns
    /// null, so callers must handle null.
    /// </summary>
    public static ServerAPI Get()
    {
        if (ServerAPI.m_ServerAPI == null)
        {
            Debug.LogError("ServerAPI.Get(): The singleton has not been instantiated yet!");
        }

        return ServerAPI.m_ServerAPI;
    }

    abstract protected void OnDestroy();

    /// <summary>
    /// Returns true when no instance exists, so code that asks before CreateInstance is treated as
    /// local. Get also logs an error in that case.
    /// </summary>
    public static bool IsLocal
    {
        get
        {
            var api = Get();
            return (api == null || api.IsLocalServer());
        }
    }

    public abstract string ServerID { get; }
    public abstract int Version { get; }
    public abstract void SetHashCode(string a_AssetfilesHash);
    /// <summary>
    /// The operations below deliver results through their Action arguments. Several take both a
    /// success and a failure callback, while others, such as ClaimChallengeRewards and UpdateBase,
    /// take only a success callback.
    /// </summary>
    public abstract void LoginPlayer(string a_FacebookAccessToken, Action<PlayerData, DateTime> a_Success, Action<EErrorCode> a_ErrorCallback);
    public abstract void LinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<EErrorCode> a_ErrorCallback);
    public abstract void UnlinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<EErrorCode> a_ErrorCallback);
    public abstract void SetDisabledNotifications(Player a_Player);
    public abstract void LogOut();
    public abstract void Rename(string a_Name, Action<ChallengeUpdates> a_Success, Action<EErrorCode> a_Failure);
    public abstract void SetPlayerUpdateCache(PlayerUpdateCache a_Cache);
    public abstract bool IsLocalServer();
    public abstract void AddBlockToRequestQueue();
    /// <summary>
    /// The a_FreeUnitIndices arrays taken by this call and by the attack, event, challenge and
    /// purchase calls are used in ServerAPIUtils as slot IDs for newly granted units, taken from
    /// index 0 onward.
    /// </summary>
    public abstract void GetNews(int[] a_FreeUnitIndices, Action<GetNewsData> a_Success, Action<EErrorCode> a_Failure);
    public abstract void ClaimChallengeRewards(Int32[] a_ChallengeIndices, int[] a_FreeUnitIndices, Action<List<ItemContent>, RankUpData, Int32[], ChallengeUpdates> a_Success);
    public abstract void LoadMatchmakingOpponents(Action<List<Opponent>> a_Success, Action a_Cancel);
    public abstract void StartCampaignAttack(Int32 a_MissionID, Int32 a_SpecialEventID, Action a_Success, Action a_Cancel);
    /// <summary>
    /// ServerAPIUtils.StartPVPAttack, FinishCampaignAttack, FinishPVPAttack, RequiredUpdateBase and
    /// UnlockDistrict accept the same callback types as the abstract methods of those names, so an
    /// implementation can forward its callback to them.
    /// </summary>
    public abstract void StartPVPAttack(Opponent a_Opponent, Int32 a_SpecialEventID, Action<PlayerData, RaidDistricts> a_Success, Action<EErrorCode> a_Failure);
    public abstract void StartEvent(Int32 a_StageId, Int32 a_SpecialEventID, String a_AllyID, Action<ChallengeUpdates> a_Success, Action<EErrorCode> a_Failure);
    /// <summary>
    /// In ServerAPIUtils.RequiredUpdateBase the DateTime? has a value only when a silo is built or
    /// levelled up, and CurrencyData and ChallengeUpdates are passed as null, so handlers must
    /// allow null.
    /// </summary>
    public abstract void RequiredUpdateBase(BaseUpdateInput a_Input, Action<RankUpData, DateTime?, CurrencyData, ChallengeUpdates> a_Success);
    public abstract void UpdateBase(BaseUpdateInput a_Input, Action<CurrencyData, ChallengeUpdates> a_Success);
    public abstract void UnlockDistrict(BaseUpdateInput a_Input, Int32 a_DistrictId, UInt32 a_GeneratorPos, UInt32 a_RoadblockPos, Action<RankUpData, ChallengeUpdates> a_Success);
    public abstract void GetAssetFiles(Action<List<String>, String> a_Success);
    public abstract void FuseUnits(BaseUpdateInput a_Input, Int32 a_BaseUnitSlotId, Int64 a_BaseUnitBitField, Int32[] a_MaterialUnitSlotIds, Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success);
    public abstract void EvolveUnit(BaseUpdateInput a_Input, Int32 a_BaseUnitSlotId, Int32 a_MaterialUnitSlotId, Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success);
    public abstract void SellUnit(BaseUpdateInput a_Input, Int32 a_UnitSlotId, Action<Int32, ChallengeUpdates> a_Success);
    public abstract void Reset();
    /// <summary>
    /// FinishMissionData built by ServerAPIUtils carries null currency and null challenge updates,
    /// so handlers of these finish calls must allow for that.
    /// </summary>
    public abstract void FinishCampaignAttack(Int32 a_MissionID, bool a_HasWon, Int32 a_UnitCredits, Int32 a_EnemiesTotal, Int32 a_EnemiesKilled, Int32[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, List<ItemContent>> a_Success);
    public abstract void FinishPVPAttack(String a_DefenderUserID, Int32 a_UnitCreditsCollected, Int32 a_StructureCreditsCollected, Int32 a_StolenCredits, Int32 a_KilledDistrict, Int32[] a_DistrictInfo, Int32 a_EnemiesTotal, Int32 a_EnemiesKilled, Int32 a_Vehicles, Int32[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, Int32> a_Success);
    public abstract void FinishEvent(Int32 a_StageId, Int32 a_UnitCredits, bool a_HasWon, Int32[] a_FreeUnitIndices, bool a_Aborted, Int32 a_Vehicles, Action<FinishMissionData> a_Success);
    public abstract void CompleteGuide(Player.EGuides a_Guides);
    public abstract void CompleteTutorial(Int32 a_XP, Int32 a_Credits, Int32 a_Coins, Int32 a_CaptainUnitPoints, EMedalType a_MissonOneMedal, UInt32 a_RoadblockPos, UInt32 a_GeneratorPos, UInt32 a_SiloPos, Int32 a_SteelGeneratorTime, AvailableUnit[] a_AcquiredUnits, Action<ChallengeUpdates> a_Success);
    public abstract void RequestItemPurchase(DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_ItemList, Int32[] a_FreeUnitIndices, Action<List<ItemContent>, ChallengeUpdates> a_Success, Action<EErrorCode> a_ErrorCallback);
    public abstract void ProcessCoinPurchase(String a_Receipt, Action<int> a_Success, Action a_VerificationFailed);
    public abstract void SearchUser(String a_UserName, Action<Ally> a_Success, Action a_Failure);
    public abstract void GiveUser(String a_UserID, AvailableUnit a_AvailableUnit, Action<ChallengeUpdates> a_Success, Action<EErrorCode> a_Failure);
    public abstract void GetUserAvatar(String a_UserID, Action<Texture2D> a_Success, Action a_Failure);
    public abstract void InviteAlly(String a_UserID, Action a_Success, Action<EErrorCode> a_Failure);
    public abstract void AcceptAlly(String a_UserID, Action<ChallengeUpdates> a_Success, Action<EErrorCode> a_Failure);
    public abstract void DeclineAlly(String a_UserID, Action a_Success, Action a_Cancel);
    public abstract void RemoveAlly(String a_UserID, Action a_Success, Action a_Cancel);
    public abstract void LoadAllies(Action<List<Ally>, ChallengeUpdates> a_Success, Action a_Failure);
    public abstract void LoadInvites(Action<List<Ally>> a_Success, Action a_Failure);
    public abstract void LoadRecommended(Action<List<Ally>> a_Success, Action a_Failure);
    /// <summary>
    /// All leaderboard calls share one result shape: an entry array, an Int32 array and an Int32.
    /// GetLeaderboard and GetDailyLeaderboard take a count; the ally variants do not.
    /// </summary>
    public abstract void GetLeaderboard(Int32 a_Count, Action<LeaderboardEntry[], Int32[], Int32> a_Success, Action<EErrorCode> a_Failure);
    public abstract void GetDailyLeaderboard(Int32 a_Count, Action<LeaderboardEntry[], Int32[], Int32> a_Success, Action<EErrorCode> a_Failure);
    public abstract void GetAllyLeaderboard(Action<LeaderboardEntry[], Int32[], Int32> a_Success, Action<EErrorCode> a_Failure);
    public abstract void GetAllyDailyLeaderboard(Action<LeaderboardEntry[], Int32[], Int32> a_Success, Action<EErrorCode> a_Failure);

    /// <summary>
    /// The debug helpers take only a success callback and have no way to report failure.
    /// </summary>
    public abstract void DebugAddCredits(Int32 a_Amount, Action a_Success);
    public abstract void DebugAddCoins(Int32 a_Amount, Action a_Success);
    public abstract void DebugAddRank(Int32 a_Amount, Action a_Success);
    public abstract void DebugResetAllChallenges(Action a_Success);
    public abstract void DebugCompleteAllChallenges(Action a_Success);
}
