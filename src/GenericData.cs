/*
 * Plain data holders passed to and from the server API: opponent details, leaderboard rows,
 * rank-up results, challenge progress, currency totals, raid generator credits, news payloads and
 * mission results. They have no behaviour beyond constructors and getters. ServerAPIUtils fills in
 * RankUpData, RaidDistricts and FinishMissionData when it computes results on the client.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class GetOpponentResult
{
    public GetOpponentResult() { }
    public long id;
    public bool News;
    public string Name;
    public int Rank;
    public int Trophy;

    public int Credits;
    public long Squad;
}

/// <summary>
/// UserName, Rank and Score are property views over the public fields U, R and S, so writing either
/// form changes the same value. Being a struct, an entry is copied on assignment.
/// </summary>
public struct LeaderboardEntry
{
    public string U;
    public int R;
    public int S;

    public string UserName
    {
        get { return U; }
        set { U = value; }
    }

    public int Rank
    {
        get { return R; }
        set { R = value; }
    }

    public int Score
    {
        get { return S; }
        set { S = value; }
    }
}

public class RankUpData
{
    public readonly int NewRank;
    public readonly int NewXP;
    /// <summary>
    /// ServerAPIUtils sets this to the number of ranks gained, so going from rank 3 to rank 5 gives
    /// 2.
    /// </summary>
    public readonly int RewardGold;

    public RankUpData(int a_NewRank, int a_NewXp, int a_RewardGold)
    {
        NewRank = a_NewRank;
        NewXP = a_NewXp;
        RewardGold = a_RewardGold;
    }
}

public class ChallengeProgressUpdate
{
    public ChallengeProgressUpdate() {}

    public int ServerIndex { get { return I; } }
    public int Progress { get { return P; } }

    public int I;
    public int P;
}

/// <summary>
/// The properties have no setters and only read the public fields P, U, DR and WR, so values are
/// set through those fields.
/// </summary>
public class ChallengeUpdates
{
    public ChallengeUpdates() { }

    public ChallengeProgressUpdate[] ProgressUpdates { get { return P; } }
    public int[] UnclaimedRewards { get { return U; } }
    public int DeadlineUTCDaily { get { return DR; } }
    public int DeadlineUTCWeekly { get { return WR; } }

    public ChallengeProgressUpdate[] P;
    public int[] U;
    public int DR;
    public int WR;
}

public class CurrencyData
{
    public int Coins;
    public int Credits;
}

public class GeneratorCredits
{
    public Dictionary<uint, int> StructureIdToCredits = new Dictionary<uint, int>();
}

public class RaidDistricts
{
    /// <summary>
    /// Indexed by district: CreateDistrictGeneratorDataFromPlayerData appends one entry per player
    /// district, in order.
    /// </summary>
    public List<GeneratorCredits> DistrictGenerators = new List<GeneratorCredits>();
}

public class GetNewsData
{
    public int m_NewInvites = 0;
    /// <summary>
    /// Unlike the item lists, m_NewAllies and m_ChallengeUpdates start as null, so readers must
    /// check them before use.
    /// </summary>
    public List<Ally> m_NewAllies = null;
    public List<ItemContent> m_DailyItems = new List<ItemContent>();
    public List<ItemContent> m_AllyGifts = new List<ItemContent>();
    public ChallengeUpdates m_ChallengeUpdates = null;
}

public class FinishMissionData
{
    public FinishMissionData(RankUpData a_RankUpData, List<ItemContent> a_MissionRewards, CurrencyData a_PlayerCurrency, ChallengeUpdates a_ChallengeUpdates)
    {
        m_RankUpData = a_RankUpData;
        m_MissionRewards = a_MissionRewards;
        m_PlayerCurrency = a_PlayerCurrency;
        m_ChallengeUpdates = a_ChallengeUpdates;
    }

    public RankUpData m_RankUpData;
    public List<ItemContent> m_MissionRewards;
    public CurrencyData m_PlayerCurrency;
    public ChallengeUpdates m_ChallengeUpdates;
}
