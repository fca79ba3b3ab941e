/*
 * Plain data holder for the rank-up data, mission and chapter rewards, and trophies added at the
 * end of a mission.
 */
using System.Collections.Generic;

public class MissionCompletedResult
{
    public RankUpData m_RankUpData = null;

    public List<ItemContent> m_MissionRewards;
    public List<ItemContent> m_ChapterRewards = null;
    public int m_AddedTrophies;
}
