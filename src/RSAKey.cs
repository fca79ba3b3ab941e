/*
 * Holds the eight parts of an RSA private key in fixed-size byte arrays and converts them to and
 * from RSAParameters and one flat byte array. The flat layout writes P, Q, D, DP, DQ, InverseQ,
 * Modulus and Exponent in that order, and FromByteArray reads them back in the same order into the
 * preallocated arrays.
 */
using System;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Xml.Serialization;

/// <summary>
/// This class is used to convert an RSA key to and from a fixed size byte array
/// </summary>
public class RSAKey : IByteStructure
{
	private const uint s_ExponentBytes = 3;

	private byte[] m_P;
	private byte[] m_Q;
	private byte[] m_D;
	private byte[] m_DP;
	private byte[] m_DQ;
	private byte[] m_InverseQ;
	private byte[] m_Modulus;
	private byte[] m_Exponent;

	public RSAKey()
	{
		m_P			= new Byte[64];
		m_Q			= new Byte[64];
		m_D			= new Byte[128];
		m_DP		= new Byte[64];
		m_DQ		= new Byte[64];
		m_InverseQ	= new Byte[64];
		m_Modulus	= new Byte[128];
		m_Exponent	= new Byte[s_ExponentBytes];
	}

	public RSAKey(RSAParameters a_RSAParameters) :
		this()
	{
		// Each part is copied to offset 0. A shorter source leaves trailing zero bytes, and a
		// longer one throws ArgumentException.
		a_RSAParameters.P.CopyTo(m_P, 0);
		a_RSAParameters.Q.CopyTo(m_Q, 0);
		a_RSAParameters.D.CopyTo(m_D, 0);
		a_RSAParameters.DP.CopyTo(m_DP, 0);
		a_RSAParameters.DQ.CopyTo(m_DQ, 0);
		a_RSAParameters.InverseQ.CopyTo(m_InverseQ, 0);
		a_RSAParameters.Modulus.CopyTo(m_Modulus, 0);
		a_RSAParameters.Exponent.CopyTo(m_Exponent, 0);
	}

	public RSAParameters CreateRSAParameters()
	{
		RSAParameters rsaParameters;
        
        // Returns fresh copies, so changing the result does not alter this key.
        rsaParameters = new RSAParameters ();
		rsaParameters.P			= new Byte[64];
		rsaParameters.Q			= new Byte[64];
		rsaParameters.D			= new Byte[128];
		rsaParameters.DP		= new Byte[64];
		rsaParameters.DQ		= new Byte[64];
		rsaParameters.InverseQ	= new Byte[64];
		rsaParameters.Modulus	= new Byte[128];
		rsaParameters.Exponent	= new Byte[s_ExponentBytes];

		m_P.CopyTo(rsaParameters.P, 0);
		m_Q.CopyTo(rsaParameters.Q, 0);
		m_D.CopyTo(rsaParameters.D, 0);
		m_DP.CopyTo(rsaParameters.DP, 0);
		m_DQ.CopyTo(rsaParameters.DQ, 0);
		m_InverseQ.CopyTo(rsaParameters.InverseQ, 0);
		m_Modulus.CopyTo(rsaParameters.Modulus, 0);
		m_Exponent.CopyTo(rsaParameters.Exponent, 0);

		return rsaParameters;
	}

	public bool Verify()
	{
		// Checks only the array lengths, not the key's values.
		return (m_P.Length			== 64 &&
				m_Q.Length			== 64 &&
				m_D.Length			== 128 &&
				m_DP.Length			== 64 &&
				m_DQ.Length			== 64 &&
				m_InverseQ.Length	== 64 &&
				m_Modulus.Length	== 128 &&
				m_Exponent.Length	== s_ExponentBytes);
	}

	#region IByteStructure Members

	public uint GetByteArrayLength()
	{
		// 5×64 + 2×128 + 3 = 579 bytes.
		uint length = (uint)(m_P.Length +
						   m_Q.Length +
						   m_D.Length +
						   m_DP.Length +
						   m_DQ.Length +
						   m_InverseQ.Length +
						   m_Modulus.Length +
						   m_Exponent.Length);

		return length;
	}

	public byte[] ToByteArray()
	{
		FixedByteArrayStream stream = new FixedByteArrayStream(new byte[this.GetByteArrayLength()]);

		stream.Write(m_P);
		stream.Write(m_Q);
		stream.Write(m_D);
		stream.Write(m_DP);
		stream.Write(m_DQ);
		stream.Write(m_InverseQ);
		stream.Write(m_Modulus);
		stream.Write(m_Exponent);

		return stream.GetByteArray();
	}

	public void FromByteArray(byte[] a_ByteArray)
	{
		// Reads into the existing arrays, expecting the same field order and sizes that
		// ToByteArray writes.
		FixedByteArrayStream stream = new FixedByteArrayStream(a_ByteArray);

		stream.Read(m_P);
		stream.Read(m_Q);
		stream.Read(m_D);
		stream.Read(m_DP);
		stream.Read(m_DQ);
		stream.Read(m_InverseQ);
		stream.Read(m_Modulus);
		stream.Read(m_Exponent);
	}
	#endregion
}
