/// <summary>
/// Fields of the inner receipt JSON, filled by name when LitJSONCodec decodes it.
/// </summary>
public class GooglePlayReceipt 
{
    public string orderId;
    public string packageName;
    public string productId;
    public long   purchaseTime;
    public int    purchaseState;
    public string purchaseToken;
    public string developerPayload;
}
