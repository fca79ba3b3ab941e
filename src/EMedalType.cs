/// <summary>
/// The medal unlocked/awarded at the end of a battle
/// </summary>
public enum EMedalType
{
    /// <summary>
    /// Loss is 0 and Gold is 3; reordering changes each medal's number.
    /// </summary>
    Loss = 0,
    Bronze,
    Silver,
    Gold
}
