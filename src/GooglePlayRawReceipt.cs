/// <summary>
/// Outer receipt wrapper: the inner receipt as a JSON string plus its signature.
/// </summary>
public class GooglePlayRawReceipt
{
    public string json; 
    public string signature;

    public GooglePlayRawReceipt()
    {
    }
}
