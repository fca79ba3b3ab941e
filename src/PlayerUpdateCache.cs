/*
 * Tracks energy as the moment refilling began, plus a news flag. GetEnergySeconds derives current
 * energy from the clock, capped at capacity. UpdateEnergy and SubtractEnergy move that start time,
 * and UpdateNews calls the callback only on a change.
 */
using System;

public class PlayerUpdateCache
{
    private bool m_News;
    private DateTime m_EnergyStartTime = DateTime.MinValue;

    private Action<bool> m_OnNewsStatusChanged;

    public PlayerUpdateCache(Action<bool> a_OnNewsStatusChanged)
    {
        m_OnNewsStatusChanged = a_OnNewsStatusChanged;
    }

    public void UpdateEnergy(int a_EnergySeconds)
    {
        DateTime utcNow;
        if(Player.TryGetValidNowUTC(out utcNow))
        {
            // If no valid time is available, the start time stays unchanged.
            m_EnergyStartTime = utcNow - TimeSpan.FromSeconds(a_EnergySeconds);
        }
    }

    public void UpdateNews(bool a_News)
    {
        if(a_News != m_News)
        {
            m_News = a_News;
            if(m_OnNewsStatusChanged != null)
            {
                m_OnNewsStatusChanged(a_News);
            }
        }
    }

    public int GetEnergySeconds()
    {
        TimeSpan timeGone = Player.Get().NowUTC - m_EnergyStartTime;
        // The initial DateTime.MinValue gives a huge span, so it is clamped before the cast and
        // then to capacity. With MaxEnergy 5 and SecondsPerEnergy 600, the result is at most 3000.
        int secondsSince = (int)Math.Floor(Math.Min(timeGone.TotalSeconds, int.MaxValue));
        int energyCapacitySeconds = GameData.GameValues.MaxEnergy * GameData.GameValues.SecondsPerEnergy;

        if (secondsSince > energyCapacitySeconds)
        {
            secondsSince = energyCapacitySeconds;
        }

        return secondsSince;
    }

    public void SubtractEnergy(int a_Energy)
    {
        // Example: at 3000 seconds, spending 2 energy at 600 seconds each leaves 1800.
        UpdateEnergy(GetEnergySeconds() - (a_Energy * GameData.GameValues.SecondsPerEnergy));
    }

    public bool HasNews()
    {
        return m_News;
    }
}
