/*
 * Solves an HMAC-SHA1 work challenge over a message. Each of Rounds rounds searches for a byte
 * suffix that, appended to the current prefix and used as the HMAC key, yields a hash with Bits
 * leading zero bits as tested by GetAndTestSignature. The first prefix is the salt, and each later
 * prefix is the previous round's winning hash. The solution concatenates, for each round, a length
 * byte and that round's suffix.
 */
using System;
using System.Security.Cryptography;

public class SecurityChallengeSettings
{
	private readonly byte[] m_Salt;
	private readonly int m_Bits;
	private readonly int m_Rounds;

	public SecurityChallengeSettings(byte[] salt, int bits, int rounds)
	{
		m_Salt = salt;
		m_Bits = bits;
		m_Rounds = rounds;
	}

	public byte[] Salt	{ get { return m_Salt; } }
	public int Bits		{ get { return m_Bits; } }
	public int Rounds	{ get { return m_Rounds; } }
}

public class SecurityChallengeGenerator
{
	private readonly byte[] m_Salt;
	private readonly int m_Bits;
	private readonly int m_Rounds;

	public SecurityChallengeGenerator(SecurityChallengeSettings settings)
	{
		m_Salt = settings.Salt;
		m_Bits = settings.Bits;
		m_Rounds = settings.Rounds;
	}

	public byte[] ComputeSolution(byte[] message)
	{
		// With Rounds of 0 the loop never runs and the solution is empty.
		byte[] solution = new byte[0];
		byte[] preSecret = m_Salt;

		using (HMACSHA1 hmac = new HMACSHA1())
		{
			for (int i = 0; i < m_Rounds; ++i)
			{
				byte[] combinedSignature;
				byte[] combinedSecret = FindCombinedSecret(hmac, message, preSecret, out combinedSignature);
				solution = AppendPostSecret(solution, combinedSecret, preSecret.Length);
				preSecret = combinedSignature;
			}
		}

		return solution;
	}

	private byte[] FindCombinedSecret(HMACSHA1 hmac, byte[] message, byte[] preSecret, out byte[] combinedSignature)
	{
		combinedSignature = null;

		// The search starts with a single zero byte appended to the prefix.
		byte[] combinedSecret = new byte[preSecret.Length + 1];
		preSecret.CopyTo(combinedSecret, 0);

		while (true)
		{
			combinedSignature = GetAndTestSignature(hmac, message, combinedSecret);

			if (combinedSignature != null)
				return combinedSecret;

			int i = preSecret.Length;
			// The suffix acts as a little-endian counter: a byte that wraps to 0 carries into the
			// next one, and the array grows when the carry passes the end. For example, suffix FF
			// becomes 00 and then grows to 00 01.
			while ((++combinedSecret[i]) == 0)
			{
				if (combinedSecret.Length == i + 1)
				{
					byte[] data = combinedSecret;

					combinedSecret = new byte[i + 2];
					data.CopyTo(combinedSecret, 0);
				}
				++i;
			}
		}
	}

	private byte[] GetAndTestSignature(HMACSHA1 hmac, byte[] message, byte[] combinedSecret)
	{
		hmac.Key = combinedSecret;
		byte[] signature = hmac.ComputeHash(message);

		int byteIndex = 0;
		int bitsLeft = m_Bits;
		while (bitsLeft > 8)
		{
			if (signature[byteIndex] != 0)
				return null;

			bitsLeft -= 8;
			++byteIndex;
		}

		// Whole leading bytes must be zero, then the low bitsLeft bits of the next byte. With Bits
		// = 12, byte 0 must be 0 and byte 1 is masked with 0x0F; Bits = 0 gives mask 0 and accepts
		// any hash.
		int bitmask = (1 << bitsLeft) - 1;
		return ((signature[byteIndex] & bitmask) == 0) ? signature : null;
	}

	private byte[] AppendPostSecret(byte[] combinedSecret, byte[] postSecret, int postSecretStartIndex)
	{
		int postSecretLength = postSecret.Length - postSecretStartIndex;
		byte[] combinedPostSecret = new byte[combinedSecret.Length + 1 + postSecretLength];
		combinedSecret.CopyTo(combinedPostSecret, 0);
		// Example: an empty solution plus the one-byte suffix 2A becomes [01, 2A].
		combinedPostSecret[combinedSecret.Length] = (byte)postSecretLength;
		Array.Copy(postSecret, postSecretStartIndex, combinedPostSecret, combinedSecret.Length + 1, postSecretLength);
		return combinedPostSecret;
	}
}
