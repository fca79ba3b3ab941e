/// <summary>
/// Keeps a running count of registered units that are currently visible and not yet dead, and
/// raises UnitCountChanged with the new total whenever it changes. RegisterUnit subscribes to each
/// unit's visibility and death events and counts the unit at once if it is already visible. A
/// visibility flip adds or subtracts one. A death subtracts one only if the unit was visible, then
/// unsubscribes both handlers.
/// </summary>
public class AliveVisibleUnitCounter
{
    public event System.Action<int> UnitCountChanged;

    int m_UnitCount;

    public AliveVisibleUnitCounter() 
    {
        m_UnitCount = 0;
    }

    int UnitCount
    {
        get { return m_UnitCount; }
        set 
        {
            // Assigning the current value raises nothing, so listeners only ever see real changes.
            if (m_UnitCount != value)
            {
                m_UnitCount = value;
                if (UnitCountChanged != null)
                    UnitCountChanged(m_UnitCount);
            }
        }

    }

    /// <summary>
    /// Every registered unit must have a UnitShielding component. A unit already visible at
    /// registration is counted immediately.
    /// </summary>
    public void RegisterUnit(Unit a_Unit)
    {
        UnitShielding unitShielding = a_Unit.GetComponent<UnitShielding>();

        a_Unit.VisibilityChecker.VisibilityChangedEvent += VisibilityChanged;
        unitShielding.EventUnitDied += UnitDied;

        if (a_Unit.VisibilityChecker.Visible)
        {
            UnitCount++;
        }
    }

    void VisibilityChanged(bool a_Visible)
    {
        UnitCount += (a_Visible ? 1 : -1);
    }

    void UnitDied(UnitShielding a_UnitShielding)
    {
        if (a_UnitShielding.Unit.VisibilityChecker.Visible)
        {
            UnitCount--;
        }

        a_UnitShielding.Unit.VisibilityChecker.VisibilityChangedEvent -= VisibilityChanged;
        a_UnitShielding.EventUnitDied -= UnitDied;
    }
}
