/*
 * Lays out the four end-screen score bars for a mission. It decides by mission type which bars
 * show, initialises those, hides the rest, and re-stacks the shown bars evenly around the centre
 * of the original layout. Credits and experience always show, units killed shows except for boss
 * events, and trophies show only for PVP. SetSpecialEventData passes event bonuses to the credits
 * and experience bars.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScoreBars : MonoBehaviour
{
	[SerializeField] private ScoreBar m_ExperienceBar;
	[SerializeField] private ScoreBar m_CreditsBar;
	[SerializeField] private ScoreBar m_TrophiesBar;
	[SerializeField] private ScoreBar m_UnitsKilledBar;

    public ScoreBar CreditsBar
    {
        get { return m_CreditsBar; }
    }

    public ScoreBar TrophiesBar
    {
        get { return m_TrophiesBar; }
    }

    public ScoreBar UnitsKilledBar
    {
        get { return m_UnitsKilledBar; }
    }

    public ScoreBar ExperienceBar
    {
        get { return m_ExperienceBar; }
    }

	public void InitialiseBarsForMission(PlayableMission a_Mission)
	{
        List<ScoreBar> activeScoreBars = new List<ScoreBar>();
        List<ScoreBar> inactiveScoreBars = new List<ScoreBar>();
        List<ScoreBar> scoreBarDestination;

        // Every bar goes into exactly one list, so the two lists together always hold all four
        // bars.
        scoreBarDestination = DisplaysCreditsBar(a_Mission.MissionType) ? activeScoreBars : inactiveScoreBars;
        scoreBarDestination.Add(m_CreditsBar);

        scoreBarDestination = DisplaysTrophiesBar(a_Mission.MissionType) ? activeScoreBars : inactiveScoreBars;
        scoreBarDestination.Add(m_TrophiesBar);

        scoreBarDestination = DisplaysUnitsKilledBar(a_Mission.MissionType) ? activeScoreBars : inactiveScoreBars;
        scoreBarDestination.Add(m_UnitsKilledBar);

        scoreBarDestination = DisplaysExperienceBar(a_Mission.MissionType) ? activeScoreBars : inactiveScoreBars;
        scoreBarDestination.Add(m_ExperienceBar);

        foreach (ScoreBar activeBar in activeScoreBars)
        {
            activeBar.Init();
        }

        foreach (ScoreBar inactiveBar in inactiveScoreBars)
        {
            inactiveBar.gameObject.SetActive(false);
        }

        // Centering runs after inactive bars are hidden, but their positions still count in the
        // average.
        CenterOnScreen(activeScoreBars, inactiveScoreBars);
	}

    /// <summary>
    /// Both values are in hundredths, as ScoreBar.SetBonus expects, e.g. 150 shows as 1.5.
    /// </summary>
    public void SetSpecialEventData(int a_SteelBonus, int a_XPBonus)
    {
        m_CreditsBar.SetBonus(a_SteelBonus);
        m_ExperienceBar.SetBonus(a_XPBonus);
    }

    private bool DisplaysExperienceBar(GameData.EMissionType a_MissionType)
    {
        return true;
    }

    private bool DisplaysCreditsBar(GameData.EMissionType a_MissionType)
    {
        return true;
    }

    private bool DisplaysUnitsKilledBar(GameData.EMissionType a_MissionType)
    {
        return a_MissionType != GameData.EMissionType.BOSSEVENT;
    }

    private bool DisplaysTrophiesBar(GameData.EMissionType a_MissionType)
    {
        return a_MissionType == GameData.EMissionType.PVP;
    }

    private void CenterOnScreen(List<ScoreBar> a_ActiveScoreBars, List<ScoreBar> a_InactiveScoreBars)
    {
        // Sorts top to bottom by rounded Y difference, so bars less than half a unit apart in Y
        // compare as equal.
        a_ActiveScoreBars.Sort((a, b) => Mathf.RoundToInt(b.transform.localPosition.y - a.transform.localPosition.y));

        float averageLocalY = CalcAverageLocalY(a_ActiveScoreBars, a_InactiveScoreBars);
        // The gap between the credits and trophies bars in the authored layout sets the step for
        // all bars, and it is read before any bar is moved.
        float scoreSpacing = m_CreditsBar.transform.localPosition.y - m_TrophiesBar.transform.localPosition.y;
        // The first bar starts above the average by half the stack height: bars at 150, 50, -50
        // and -150 average 0 with spacing 100, so three active bars go to 100, 0 and -100.
        float firstActiveScore = (a_ActiveScoreBars.Count - 1)*scoreSpacing*0.5f + averageLocalY;
        float scoreCounter = firstActiveScore;

        foreach (ScoreBar activeScore in a_ActiveScoreBars)
        {
            Transform activeScoreTransform = activeScore.transform;
            Vector3 localPosition = activeScoreTransform.localPosition;
            localPosition.y = scoreCounter;
            activeScoreTransform.localPosition = localPosition;
            scoreCounter -= scoreSpacing;
        }
    }

    private float CalcAverageLocalY(List<ScoreBar> a_ActiveScoreBars, List<ScoreBar> a_InactiveScoreBars)
    {
        float average = 0;

        foreach (ScoreBar activeScore in a_ActiveScoreBars)
        {
            average += activeScore.transform.localPosition.y;
        }

        foreach (ScoreBar inactiveScore in a_InactiveScoreBars)
        {
            average += inactiveScore.transform.localPosition.y;
        }

        // Averages all bars, shown or not, so the shown stack stays centred where the full stack
        // was; the divisor here is always four.
        return average/(a_ActiveScoreBars.Count + a_InactiveScoreBars.Count);
    }
}
