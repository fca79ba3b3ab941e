/// <summary>
/// A 20-byte HMAC-SHA1 signature.
/// </summary>
public class SignatureSHA1
{
	private byte[] m_Value;

	public SignatureSHA1(byte[] a_Value)
	{
		m_Value = a_Value;
	}

	public byte[] Value
	{
		get { return m_Value; }
	}
}
