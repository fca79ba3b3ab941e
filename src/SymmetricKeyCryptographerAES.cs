using System;
using System.Security.Cryptography;

/// <summary>
/// AES in CBC mode with PKCS7 padding; the key length (16 or 32 bytes) picks AES-128 or AES-256.
/// </summary>
public sealed class SymmetricKeyCryptographerAES : IDisposable
{
	private Aes m_Aes;
	private byte[] m_IV;

	public SymmetricKeyCryptographerAES(byte[] a_Key, byte[] a_IV)
	{
		m_Aes = Aes.Create();
		m_Aes.Key = a_Key;
		m_IV = a_IV;
	}

	public byte[] EncryptData(byte[] a_Data)
	{
		return m_Aes.EncryptCbc(a_Data, m_IV, PaddingMode.PKCS7);
	}

	public byte[] DecryptData(byte[] a_Data)
	{
		return m_Aes.DecryptCbc(a_Data, m_IV, PaddingMode.PKCS7);
	}

	public void Dispose()
	{
		if (m_Aes != null)
		{
			m_Aes.Dispose();
			m_Aes = null;
		}
	}
}
