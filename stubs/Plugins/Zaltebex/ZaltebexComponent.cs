// Stand-in of the Zaltebex SDK plugin (see README): its ZaltebexComponent, written from src's callers
// (AnalyticsManager). It records events and sends nothing.

/// <summary>
/// Analytics: keeps the events it is asked to track.
/// </summary>
public class ZaltebexComponent : AnalyticsRecorder
{
}
