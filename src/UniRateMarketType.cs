/// <summary>
/// Represents all the markets that UniRate supports.
/// </summary>
public enum UniRateMarketType
{
    /// <summary>
    /// GooglePlay is 0 and is therefore the default market value.
    /// </summary>
    GooglePlay,
    AmazonAppstore,
}
