/*
 * Collects bytes in a memory stream and computes the HMAC-SHA1 of everything added so far, keyed
 * with the constructor's key. IsEqualSignature recomputes that HMAC and compares it byte by byte
 * with a given signature from a start offset.
 */
using System;
using System.IO;
using System.Security.Cryptography;

public class SignatureSHA1Generator
{
	private HMAC m_HMAC;
	private Stream m_Stream;

	public SignatureSHA1Generator(byte[] key)
	{
		// The second argument selects the managed SHA-1 implementation.
		m_HMAC = new HMACSHA1(key, true);
		m_Stream = new MemoryStream();
	}

	//Add value bytes to the stream.
	public void AddBytes(byte[] value)
	{
		m_Stream.Write(value, 0, value.Length);
	}
	
	public void AddBytes(byte[] value, int count)
	{
		m_Stream.Write(value, 0, count);
	}

	//Add int32 bytes to the stream.
	public void AddInt32(int value)
	{
		// BitConverter writes in the machine's byte order.
		m_Stream.Write(BitConverter.GetBytes(value), 0, 4);
	}
  
	//Add int64 bytes to the stream.
	public void AddInt64(long value)
	{
		m_Stream.Write(BitConverter.GetBytes(value), 0, 8);
	}

	//Gets the signature from the HMACSHA1.
	public SignatureSHA1 GetSignature()
	{
		// Rewinds before hashing, so repeated calls each cover every byte added so far.
		m_Stream.Seek(0, SeekOrigin.Begin);
		return new SignatureSHA1(m_HMAC.ComputeHash(m_Stream));
	}
	
	public bool IsEqualSignature(SignatureSHA1 signature)
	{
		return IsEqualSignature(signature.Value, 0);
	}

	public bool IsEqualSignature(byte[] signature, int startIndex)
	{
		// At least 20 bytes must remain from startIndex, otherwise the result is false.
		if (signature != null && startIndex + 20 <= signature.Length)
		{
			byte[] actualSignature = GetSignature().Value;
			for (int i = 0; i < actualSignature.Length; i++)
			{
				if (signature[startIndex + i] != actualSignature[i])
				{
					return false;
				}
			}
			return true;
		}
		else
		{
			return false;
		}
	}
}
