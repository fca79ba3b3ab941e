/// <summary>
/// Represents current state of the challenge.
/// </summary>
public enum EChallengeStatus
{
    /// <summary>
    /// Numbered 0, 1 and 2 in declaration order; reordering changes the stored numbers.
    /// </summary>
    NotCompleted = 0,
    Completed,
    Claimed
}
