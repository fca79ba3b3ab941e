/// <summary>
/// Defines the various intervals that the notification can repeat at
/// </summary>
public enum NotificationRepeatInterval
{
    /// <summary>
    /// NONE is 0, the value an unset interval field holds.
    /// </summary>
    NONE,
    MINUTE,
    HOUR,
    DAY,
    WEEK,
    MONTH,
    YEAR,
}
