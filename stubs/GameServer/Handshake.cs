// Stand-in of the game's online server (see README): the device handshake of src/RemoteServerAPI.cs
// (Client/Timestamp, InterimToken, Challenge, Create, Login) and the session signature of
// src/ASFRequestHandler.cs, checked for real.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GameServer
{
	/// <summary>
	/// A device known to the server: its client id, the public key it registered, its user and its
	/// current session.
	/// </summary>
	public sealed class ClientRecord
	{
		public byte[] ClientId;
		public RSAParameters PublicKey;
		public UserRecord User;
		/// <summary>HMAC-SHA1 key of the session (first 20 bytes of the login secret); null before Client/Login.</summary>
		public byte[] SessionKey;
		public byte[] AesKey;
		public byte[] AesIV;
		public int LastRequestIndex;
		public int LastOperation;
	}

	/// <summary>
	/// Client/* routes and the check of each session request's Authorization header.
	/// </summary>
	public sealed class Handshake
	{
		/// <summary>The client's signature key for InterimToken and Challenge (src/RemoteServerAPI.cs:16-26).</summary>
		private static readonly byte[] s_ClientSignatureKey = new byte[8];
		/// <summary>How far a Client/InterimToken timestamp may be from the server's clock, and how long a token lives.</summary>
		private const int s_TokenSeconds = 300;
		private const int s_ClientIdLength = 12;
		private const int s_SessionSecretLength = 68;
		private const int s_SessionKeyLength = 20;
		private const int s_AesKeyLength = 32;
		/// <summary>Proof-of-work asked of a new client: zero bits per round and rounds (SecurityChallenge.cs).</summary>
		private const int s_ChallengeBits = 12;
		private const int s_ChallengeRounds = 4;

		/// <summary>An issued interim token and the challenge given for it.</summary>
		private sealed class TokenRecord
		{
			public DateTime Expires;
			public byte[] Salt;
		}

		private readonly string m_BaseURL;
		private readonly HashSet<long> m_UsedNonces = new HashSet<long>();
		private readonly Dictionary<string, TokenRecord> m_Tokens = new Dictionary<string, TokenRecord>();
		private readonly Dictionary<string, ClientRecord> m_Clients = new Dictionary<string, ClientRecord>();
		private readonly Users m_Users = new Users();

		public Handshake(string a_BaseURL)
		{
			m_BaseURL = a_BaseURL;
		}

		public Users Users
		{
			get { return m_Users; }
		}

		public static int Now()
		{
			return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		public object Answer(string a_Route, Request a_Input)
		{
			if (a_Route != "Client/Timestamp")
			{
				a_Input.CheckVersion();
			}
			switch (a_Route)
			{
				case "Client/Timestamp":
					return new { Timestamp = Now() };
				case "Client/GetAssetFiles":
					// No asset bundles are served.
					return new { BaseURL = m_BaseURL + "Assets/", Files = new string[0] };
				case "Client/InterimToken":
					return new { InterimToken = IssueInterimToken(a_Input) };
				case "Client/Challenge":
					return IssueChallenge(a_Input);
				case "Client/Create":
					return new { ClientId = CreateClient(a_Input) };
				case "Client/Login":
					return new { SessionSecret = LoginClient(a_Input) };
				default:
					throw new ServerErrorException(ErrorCode.NotFound);
			}
		}

		/// <summary>Timestamp and nonce signed with the client signature key; a stale timestamp or a used nonce is refused.</summary>
		private byte[] IssueInterimToken(Request a_Input)
		{
			int timestamp = a_Input.Int("Timestamp");
			long nonce = a_Input.Long("Nonce");
			byte[] signed = new byte[12];
			BitConverter.GetBytes(timestamp).CopyTo(signed, 0);
			BitConverter.GetBytes(nonce).CopyTo(signed, 4);
			CheckClientSignature(signed, a_Input.Bytes("Signature"));

			if (Math.Abs((long)Now() - timestamp) > s_TokenSeconds || !m_UsedNonces.Add(nonce))
			{
				throw new ServerErrorException(ErrorCode.ExpiredTimestampOrNonce);
			}

			byte[] token = RandomNumberGenerator.GetBytes(16);
			m_Tokens[Convert.ToBase64String(token)] = new TokenRecord { Expires = DateTime.UtcNow.AddSeconds(s_TokenSeconds) };
			return token;
		}

		private object IssueChallenge(Request a_Input)
		{
			byte[] token = a_Input.Bytes("InterimToken");
			CheckClientSignature(token, a_Input.Bytes("Signature"));
			TokenRecord record = FindToken(token, false);
			record.Salt = RandomNumberGenerator.GetBytes(8);
			return new { Salt = record.Salt, Bits = s_ChallengeBits, Rounds = s_ChallengeRounds };
		}

		/// <summary>
		/// Checks the challenge solution and the RSA signature over token | solution made with the sent public
		/// key, then stores the key under a new client id.
		/// </summary>
		private byte[] CreateClient(Request a_Input)
		{
			byte[] token = a_Input.Bytes("InterimToken");
			byte[] solution = a_Input.Bytes("Solution");
			RSAParameters publicKey = new RSAParameters { Exponent = a_Input.Bytes("PublicKeyExponent"), Modulus = a_Input.Bytes("PublicKeyModulus") };
			byte[] signature = a_Input.Bytes("Signature");

			TokenRecord record = FindToken(token, true);
			if (record.Salt == null || !IsChallengeSolved(record.Salt, token, solution))
			{
				throw new ServerErrorException(ErrorCode.InvalidInterimToken);
			}
			CheckRSASignature(publicKey, Concat(token, solution), signature);

			ClientRecord client = new ClientRecord { PublicKey = publicKey };
			do
			{
				client.ClientId = RandomNumberGenerator.GetBytes(s_ClientIdLength);
			}
			while (Array.TrueForAll(client.ClientId, (b) => b == 0) || m_Clients.ContainsKey(Convert.ToBase64String(client.ClientId)));
			client.User = m_Users.Create();
			m_Clients[Convert.ToBase64String(client.ClientId)] = client;
			Console.WriteLine("GameServer: new client, user " + client.User.UserId);
			return client.ClientId;
		}

		/// <summary>
		/// Checks the RSA signature over client id | token with the client's stored key and opens a session:
		/// 20-byte session key, 32-byte AES key, 16-byte IV, RSA-OAEP (SHA-1) encrypted for the client's key.
		/// </summary>
		private byte[] LoginClient(Request a_Input)
		{
			byte[] clientId = a_Input.Bytes("ClientId");
			byte[] token = a_Input.Bytes("InterimToken");
			byte[] signature = a_Input.Bytes("Signature");

			ClientRecord client;
			if (!m_Clients.TryGetValue(Convert.ToBase64String(clientId), out client))
			{
				throw new ServerErrorException(ErrorCode.InvalidAuthorizationClientId);
			}
			FindToken(token, true);
			CheckRSASignature(client.PublicKey, Concat(clientId, token), signature);

			byte[] secret = RandomNumberGenerator.GetBytes(s_SessionSecretLength);
			client.SessionKey = secret[..s_SessionKeyLength];
			client.AesKey = secret[s_SessionKeyLength..(s_SessionKeyLength + s_AesKeyLength)];
			client.AesIV = secret[(s_SessionKeyLength + s_AesKeyLength)..];
			client.LastRequestIndex = 0;
			client.LastOperation = 0;
			using (RSA rsa = RSA.Create())
			{
				rsa.ImportParameters(client.PublicKey);
				return rsa.Encrypt(secret, RSAEncryptionPadding.OaepSHA1);
			}
		}

		/// <summary>
		/// Authorization = Base64(client id 12 | request index 4 | HMAC-SHA1(session key, first 16 bytes | body)).
		/// The index must grow within a session, so a replayed request is refused.
		/// </summary>
		public ClientRecord CheckSessionSignature(string a_Authorization, byte[] a_Body)
		{
			byte[] authorization;
			try
			{
				authorization = Convert.FromBase64String(a_Authorization ?? string.Empty);
			}
			catch (FormatException)
			{
				throw new ServerErrorException(ErrorCode.RequiresAuthorization);
			}
			if (authorization.Length != 36)
			{
				throw new ServerErrorException(ErrorCode.RequiresAuthorization);
			}

			ClientRecord client;
			if (!m_Clients.TryGetValue(Convert.ToBase64String(authorization, 0, s_ClientIdLength), out client))
			{
				throw new ServerErrorException(ErrorCode.InvalidAuthorizationClientId);
			}
			if (client.SessionKey == null)
			{
				throw new ServerErrorException(ErrorCode.InvalidAuthorizationSessionKeyOrTime);
			}

			byte[] expected = HMACSHA1.HashData(client.SessionKey, Concat(authorization[..16], a_Body));
			if (!CryptographicOperations.FixedTimeEquals(expected, authorization[16..]))
			{
				throw new ServerErrorException(ErrorCode.InvalidAuthorizationSignature);
			}

			int index = BitConverter.ToInt32(authorization, 12);
			if (index <= client.LastRequestIndex)
			{
				throw new ServerErrorException(ErrorCode.InvalidAuthorizationSessionKeyOrTime);
			}
			client.LastRequestIndex = index;
			return client;
		}

		/// <summary>The token issued by Client/InterimToken, still in time; a_Use spends it.</summary>
		private TokenRecord FindToken(byte[] a_Token, bool a_Use)
		{
			string key = Convert.ToBase64String(a_Token);
			TokenRecord record;
			if (!m_Tokens.TryGetValue(key, out record) || record.Expires < DateTime.UtcNow)
			{
				m_Tokens.Remove(key);
				throw new ServerErrorException(ErrorCode.InvalidInterimToken);
			}
			if (a_Use)
			{
				m_Tokens.Remove(key);
			}
			return record;
		}

		/// <summary>
		/// Replays the rounds of SecurityChallengeGenerator: each round is a length byte and that many key bytes
		/// appended to the previous key (the salt, then the last round's HMAC), whose HMAC-SHA1 over the token
		/// must start with the asked number of zero bits, low bits of each byte first.
		/// </summary>
		private static bool IsChallengeSolved(byte[] a_Salt, byte[] a_Token, byte[] a_Solution)
		{
			byte[] preSecret = a_Salt;
			int position = 0;
			for (int round = 0; round < s_ChallengeRounds; ++round)
			{
				if (position >= a_Solution.Length)
				{
					return false;
				}
				int length = a_Solution[position++];
				if (length == 0 || position + length > a_Solution.Length)
				{
					return false;
				}
				byte[] key = Concat(preSecret, a_Solution[position..(position + length)]);
				position += length;
				byte[] signature = HMACSHA1.HashData(key, a_Token);
				if (!HasZeroBits(signature, s_ChallengeBits))
				{
					return false;
				}
				preSecret = signature;
			}
			return position == a_Solution.Length;
		}

		private static bool HasZeroBits(byte[] a_Signature, int a_Bits)
		{
			int index = 0;
			int bitsLeft = a_Bits;
			while (bitsLeft > 8)
			{
				if (a_Signature[index] != 0)
				{
					return false;
				}
				bitsLeft -= 8;
				++index;
			}
			return (a_Signature[index] & ((1 << bitsLeft) - 1)) == 0;
		}

		private static void CheckClientSignature(byte[] a_Signed, byte[] a_Signature)
		{
			if (!CryptographicOperations.FixedTimeEquals(HMACSHA1.HashData(s_ClientSignatureKey, a_Signed), a_Signature))
			{
				throw new ServerErrorException(ErrorCode.InvalidSignature);
			}
		}

		/// <summary>PKCS#1 v1.5 signature over the SHA-1 of the data (PublicKeyCryptographerRSA.SignData).</summary>
		private static void CheckRSASignature(RSAParameters a_PublicKey, byte[] a_Data, byte[] a_Signature)
		{
			bool valid;
			try
			{
				using (RSA rsa = RSA.Create())
				{
					rsa.ImportParameters(a_PublicKey);
					valid = rsa.VerifyData(a_Data, a_Signature, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
				}
			}
			catch (CryptographicException)
			{
				valid = false;
			}
			if (!valid)
			{
				throw new ServerErrorException(ErrorCode.InvalidSignature);
			}
		}

		private static byte[] Concat(byte[] a_First, byte[] a_Second)
		{
			byte[] result = new byte[a_First.Length + a_Second.Length];
			a_First.CopyTo(result, 0);
			a_Second.CopyTo(result, a_First.Length);
			return result;
		}

		/// <summary>The Facebook token of an "EFA" field: AES-256-CBC with the session key and IV over 16 random bytes | UTF-8 token.</summary>
		public static string DecryptFacebookToken(ClientRecord a_Client, byte[] a_Encrypted)
		{
			try
			{
				using (Aes aes = Aes.Create())
				{
					aes.Key = a_Client.AesKey;
					byte[] plain = aes.DecryptCbc(a_Encrypted, a_Client.AesIV, PaddingMode.PKCS7);
					if (plain.Length <= 16)
					{
						throw new ServerErrorException(ErrorCode.InvalidOrExpiredFacebookAccessToken);
					}
					return System.Text.Encoding.UTF8.GetString(plain, 16, plain.Length - 16);
				}
			}
			catch (CryptographicException)
			{
				throw new ServerErrorException(ErrorCode.InvalidOrExpiredFacebookAccessToken);
			}
		}
	}
}
