/*
 * Decodes a Google Play purchase receipt in two passes: the outer JSON gives the wrapper holding a
 * json string, and that string is decoded again into the receipt fields. The string overload first
 * converts its input to ASCII bytes.
 */
using System.Text;

public static class GoogleAPI
{
	public static GooglePlayReceipt ParseGooglePlayReceipt(string a_RawPlayStoreReceipt)
    {
        return ParseGooglePlayReceipt(Encoding.ASCII.GetBytes(a_RawPlayStoreReceipt));
    }

    public static GooglePlayReceipt ParseGooglePlayReceipt(byte[] a_RawPlayStoreReceipt)
    {
        ICodec codec = new LitJSONCodec();
        GooglePlayRawReceipt localPayload = (GooglePlayRawReceipt)codec.Decode(a_RawPlayStoreReceipt, typeof(GooglePlayRawReceipt));
        byte[] json2byts = Encoding.ASCII.GetBytes(localPayload.json);
        return (GooglePlayReceipt)codec.Decode(json2byts, typeof(GooglePlayReceipt));
    }
}
