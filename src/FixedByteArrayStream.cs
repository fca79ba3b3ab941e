using System;

/// <summary>
/// Sequential reader and writer over a byte array of fixed size, used to pack and unpack the
/// fixed-layout records of IByteStructure.
/// </summary>
public class FixedByteArrayStream
{
	private byte[] m_Data;
	private int m_Position;

	public FixedByteArrayStream(byte[] a_Data)
	{
		m_Data = a_Data;
		m_Position = 0;
	}

	/// <summary>
	/// Copies all of a_Bytes at the current position; throws when they do not fit.
	/// </summary>
	public void Write(byte[] a_Bytes)
	{
		Array.Copy(a_Bytes, 0, m_Data, m_Position, a_Bytes.Length);
		m_Position += a_Bytes.Length;
	}

	/// <summary>
	/// Fills a_Into from the current position; false, reading nothing, when fewer bytes remain.
	/// </summary>
	public bool Read(byte[] a_Into)
	{
		if (m_Data.Length - m_Position < a_Into.Length)
		{
			return false;
		}
		Array.Copy(m_Data, m_Position, a_Into, 0, a_Into.Length);
		m_Position += a_Into.Length;
		return true;
	}

	public byte[] GetByteArray()
	{
		return m_Data;
	}
}
