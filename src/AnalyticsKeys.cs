/// <summary>
/// Groups per-service analytics credential constants into nested static classes, so each one is
/// read as AnalyticsKeys.Service.Name. Being const, each value is compiled into the code that reads
/// it.
/// </summary>
public static class AnalyticsKeys
{
    public static class Omniata
    {
        public const string ApiKey = "YOUR_OMNIATA_API_KEY";
    }

    public static class Adjust
    {
        public const string AdJustEventToken = "YOUR_ADJUST_EVENT_TOKEN";
    }

    public static class Zaltebex
    {
        public const string SecretKey = "YOUR_SECRET_KEY";
    }
}
