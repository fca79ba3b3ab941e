/*
 * Holds one ally's record, keyed by the user ID given to BaseUser, and decides whether the ally
 * can assist again once a one-day cooldown has passed since LastUsedUTC. Setting Name, Rank or
 * AssistingUnit raises the base change event; setting LastUsedUTC does not.
 */
using System;
 
 
public sealed class Ally : BaseUser
{
    /// <summary>
    /// Cooldown in seconds: 86400 is 24 hours.
    /// </summary>
    private const long CooldownTime = 86400;
 
    public Ally(string a_Name, string a_UserID, int a_Rank, AvailableUnit a_AssistingUnit, DateTime a_LastUsedUTC)
        : base(a_UserID)
    {
        m_Name              = a_Name;
        m_Rank              = a_Rank;
        m_AssistingUnit     = a_AssistingUnit;
        m_LastUsedUTC       = a_LastUsedUTC;
    }
 
    public string Name
    {
        get         { return m_Name; }
        set
        {
            m_Name = value;
            RaiseHasChangedEvent();
        }
    }
 
    public int Rank
    {
        get         { return m_Rank; }
        set
        {
            m_Rank = value;
            RaiseHasChangedEvent();
        }
    }
 
    public AvailableUnit AssistingUnit
    {
        get         { return m_AssistingUnit; }
        set
        {
            m_AssistingUnit = value;
            RaiseHasChangedEvent();
        }
    }
 
    public DateTime LastUsedUTC
    {
        get         { return m_LastUsedUTC; }
        set         { m_LastUsedUTC = value; }
    }
 
    public bool IsAvailableToAssist(DateTime a_NowUTC)
    {
        TimeSpan timeLeft;
        return IsAvailableToAssist(a_NowUTC, out timeLeft);
    }
 
    /// <summary>
    /// The ally is available once LastUsedUTC plus the cooldown is at or before a_NowUTC.
    /// a_TimeLeft is positive while the ally is waiting, and zero or negative once it is free.
    /// Example: last used at 10:00 and now 09:00 the next day leaves one hour, so the result is
    /// false.
    /// </summary>
    public bool IsAvailableToAssist(DateTime a_NowUTC, out TimeSpan a_TimeLeft)
    {
        DateTime availableAtUTC = LastUsedUTC.AddSeconds(CooldownTime);
        a_TimeLeft              = availableAtUTC - a_NowUTC;
 
        return a_TimeLeft <= TimeSpan.Zero;
    }
 
    private string m_Name;
    private int m_Rank;
    private AvailableUnit m_AssistingUnit;
    private DateTime m_LastUsedUTC;
}
