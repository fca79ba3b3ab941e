using System.Security.Cryptography;

namespace CalvoVan.Security.Cryptography
{
	/// <summary>
	/// RSA provider over System RSA for platforms where the .NET RSACryptoServiceProvider cannot
	/// take CspParameters: OAEP-SHA1 or PKCS#1 v1.5 encryption, PKCS#1 v1.5 SHA-1 signatures.
	/// </summary>
	public sealed class RSACryptoServiceProvider
	{
		private RSA m_Rsa;
		private bool m_PublicOnly;

		/// <summary>
		/// Set by the callers; there is no key store here, so it has no effect.
		/// </summary>
		public static bool UseMachineKeyStore
		{
			set { }
		}

		/// <summary>
		/// A new key pair of a_KeySize bits; a_Parameters names a Windows key container and is not used.
		/// </summary>
		public RSACryptoServiceProvider(int a_KeySize, CspParameters a_Parameters)
		{
			m_Rsa = RSA.Create(a_KeySize);
			m_PublicOnly = false;
		}

		/// <summary>
		/// True after importing parameters without the private exponent D.
		/// </summary>
		public bool PublicOnly
		{
			get { return m_PublicOnly; }
		}

		public RSAParameters ExportParameters(bool a_IncludePrivateParameters)
		{
			return m_Rsa.ExportParameters(a_IncludePrivateParameters);
		}

		public void ImportParameters(RSAParameters a_Parameters)
		{
			m_Rsa.ImportParameters(a_Parameters);
			m_PublicOnly = a_Parameters.D == null;
		}

		public byte[] Encrypt(byte[] a_Data, bool a_UseOAEP)
		{
			return m_Rsa.Encrypt(a_Data, a_UseOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
		}

		public byte[] Decrypt(byte[] a_Data, bool a_UseOAEP)
		{
			return m_Rsa.Decrypt(a_Data, a_UseOAEP ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1);
		}

		/// <summary>
		/// Signs the a_HashAlgorithm digest of a_Data; the algorithm must be a SHA-1 instance.
		/// </summary>
		public byte[] SignData(byte[] a_Data, object a_HashAlgorithm)
		{
			byte[] hash = ((SHA1)a_HashAlgorithm).ComputeHash(a_Data);
			return m_Rsa.SignHash(hash, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
		}

		public bool VerifyData(byte[] a_Data, object a_HashAlgorithm, byte[] a_Signature)
		{
			byte[] hash = ((SHA1)a_HashAlgorithm).ComputeHash(a_Data);
			return m_Rsa.VerifyHash(hash, a_Signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
		}

		/// <summary>
		/// Releases the key; the provider is unusable afterwards.
		/// </summary>
		public void Clear()
		{
			m_Rsa.Dispose();
		}
	}
}
