using System;
using System.Linq;
using System.Security.Cryptography;
using RSACryptoServiceProvider = CalvoVan.Security.Cryptography.RSACryptoServiceProvider;

/// <summary>
/// wrapper around the RSACryptoServiceProvider: both private (encryption + exponent) and public only (decryption-only) keys. The provider is cleared
/// on Dispose.
/// </summary>
public sealed class PublicKeyCryptographerRSA : System.IDisposable
{
	#region Private Fields	
	/// <summary>
	/// Shared by every constructor so all instances set the same static store flag before creating
	/// a provider.
	/// </summary>
	private const bool s_UseMachineKeyStore = false;
	
    // starting keysize, in bits
	private int m_Keysize = 1024;

	// do we want to use OAEP for padding (don't need it if we are doing signatures, but I'm doing it either way)
	private bool m_UseOAEP = true;

	// security provider for RSA
	private RSACryptoServiceProvider m_RsaProvider;

	/// <summary>
	/// Holds the imported parameters as given, or the full private export for a generated key;
	/// PublicKey and PrivateKey read from here.
	/// </summary>
	private RSAParameters m_Key;

	/// <summary>
	/// Replaced wholesale by the three-argument constructor, so these values only apply to the
	/// first two constructors.
	/// </summary>
	private CspParameters m_CspParameters = new CspParameters
	{
		ProviderType = 1, // PROV_RSA_FULL
		Flags = CspProviderFlags.NoFlags,
		KeyNumber = 1 // AT_KEYEXCHANGE
	};

	#endregion

	/// <summary>
	/// create a private key RSA object with a newly generated key
	/// </summary>
	public PublicKeyCryptographerRSA()
	{
		// the MS csp doesn't need to use the machine keystore - set UseMachineKeyStore to false to make sure that different users don't get the file
		// permission exception trying to create/read the same key and crash the app!
		RSACryptoServiceProvider.UseMachineKeyStore = s_UseMachineKeyStore;

		// create a new service provider
		m_RsaProvider = new RSACryptoServiceProvider(m_Keysize, m_CspParameters);

		// set the private key
		m_Key = m_RsaProvider.ExportParameters(true);
	}

	/// <summary>
	/// create a private key RSA object using the given RSA parameters
	/// </summary>
	/// <param name="key"></param>
	public PublicKeyCryptographerRSA(RSAParameters key)
	{
		// the MS csp doesn't need to use the machine keystore - set UseMachineKeyStore to false to make sure that different users don't get the file
		// permission exception trying to create/read the same key and crash the app!
		RSACryptoServiceProvider.UseMachineKeyStore = s_UseMachineKeyStore;

		// create a new service provider
		m_RsaProvider = new RSACryptoServiceProvider(m_Keysize, m_CspParameters);
		// Importing into a provider built with a key size lets the imported parameters decide the
		// real key; a key holding only Modulus and Exponent leaves the provider PublicOnly.
		m_RsaProvider.ImportParameters(key);
		m_Key = key;
	}

	/// <summary>
	/// create a private key RSA object using the given RSA parameters
	/// </summary>
	/// <param name="key"></param>
	public PublicKeyCryptographerRSA(RSAParameters key, int keySize, CspParameters parameters)
	{
		// the MS csp doesn't need to use the machine keystore - set UseMachineKeyStore to false to make sure that different users don't get the file
		// permission exception trying to create/read the same key and crash the app!
		RSACryptoServiceProvider.UseMachineKeyStore = s_UseMachineKeyStore;

		// remember the key size
		m_Keysize = keySize;

		// remember the parameters
		m_CspParameters = parameters;

		// create a new service provider
		m_RsaProvider = new RSACryptoServiceProvider(m_Keysize, m_CspParameters);
		// Same import rule as the two-argument constructor; keySize only affects the provider
		// created before the import.
		m_RsaProvider.ImportParameters(key);
		m_Key = key;
	}

	/// <summary>
	/// get RSA public key parameters from this object
	/// </summary>
	public RSAParameters PublicKey
	{
		get
		{
			// A public-only provider holds exactly the imported public parameters, so the stored
			// key is returned instead of exporting again.
			if (m_RsaProvider.PublicOnly == true)
				return m_Key;
			else
				return m_RsaProvider.ExportParameters(false);
		}
	}

	/// <summary>
	/// get RSA private key parameters from this object
	/// </summary>
	public RSAParameters PrivateKey
	{
		get
		{
			// Throws rather than returning m_Key, because for a public-only object that key has no
			// private fields.
			if (m_RsaProvider.PublicOnly == true)
				throw new InvalidOperationException("Attempt to get private key from PublicKeyCryptographerRSA while it was constructed with public key.");
			else
				return m_Key;
		}
	}

	/// <summary>
	/// encrypt the data passed in and return the result
	/// </summary>
	/// <param name="data">data to be encrypted</param>
	/// <returns>encrypted data</returns>
	public byte[] EncryptData(byte[] data)
	{
		// Input must fit one RSA block after OAEP padding, e.g. a 1024-bit key with SHA-1 OAEP
		// allows 128 - 42 = 86 bytes.
		return m_RsaProvider.Encrypt(data, m_UseOAEP);
	}

	/// <summary>
	/// decrypt the data passed in and return the result
	/// </summary>
	/// <param name="data">data to be decrypted</param>
	/// <returns>decrypted data</returns>
	public byte[] DecryptData(byte[] data)
	{
		// Needs private parameters; the same OAEP flag must match the one used to encrypt.
		return m_RsaProvider.Decrypt(data, m_UseOAEP);
	}

	/// <summary>
	/// generate an RSA digital signature of the data passed in and return the result
	/// </summary>
	/// <param name="data">data to be signed</param>
	/// <returns>RSA signature for the input data</returns>
	public byte[] SignData(byte[] data)
	{
		using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
		{
			// The signature is PKCS#1 v1.5 over a SHA-1 digest, so the verifier must also use
			// SHA-1.
			return m_RsaProvider.SignData(data, sha1);
		}
	}

	/// <summary>
	/// verify a digital signature - return true if the RSA signature matches the data passed in
	/// </summary>
	/// <param name="data">data to test against the signature</param>
	/// <param name="signature">digital signature to test</param>
	/// <returns>true if the signature is verified</returns>
	private bool VerifyData(byte[] data, byte[] signature)
	{
		using (SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider())
		{
			return m_RsaProvider.VerifyData(data, sha1, signature);
		}
	}

	// dispose - clears the RSA provider and releases it
	public void Dispose()
	{
		// If the RSA provider is unexpectedly null (which I've encountered occasionally when the game app has been running on the iPad for a while, 
		// suspended, and then quit) no need to to Clear() and/or set it to null
		if (m_RsaProvider != null)
		{
			// After Dispose the provider is null, so any later call on this object throws
			// NullReferenceException.
			m_RsaProvider.Clear();
			m_RsaProvider = null;
		}
	}
}
