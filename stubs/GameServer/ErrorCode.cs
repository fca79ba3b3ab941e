// Stand-in of the game's online server (see README): the error codes it answers with, the numbers of
// ServerAPI.EErrorCode in src/ServerAPI.cs (HTTP status * 1000 + group * 500 + index).
using System;

namespace GameServer
{
	/// <summary>
	/// Error codes sent in the ASFERRORCODE response header.
	/// </summary>
	public static class ErrorCode
	{
		public const int BadSyntax = 400000;
		public const int InvalidAuthorizationClientId = 401000;
		public const int InvalidAuthorizationSignature = 401001;
		public const int InvalidAuthorizationSessionKeyOrTime = 401002;
		public const int InvalidInterimToken = 401003;
		public const int InvalidSignature = 401004;
		public const int ExpiredTimestampOrNonce = 401005;
		public const int InvalidOrExpiredFacebookAccessToken = 401006;
		public const int RequiresAuthorization = 403000;
		public const int NotEnoughPrivileges = 403001;
		public const int InconsistentParameters = 403002;
		public const int IncompatibleParameters = 403003;
		public const int ClientVersionMismatch = 403501;
		public const int NoLongerAlly = 403503;
		public const int AlreadyAlly = 403504;
		public const int InvalidInvite = 403505;
		public const int AlreadyInvited = 403506;
		public const int NameAlreadyUsed = 403509;
		public const int InvalidOpponent = 403514;
		public const int OperationAlreadyProcessed = 403515;
		public const int PurchaseReceiptCannotBeVerified = 403517;
		public const int NotEnoughSpace = 403519;
		public const int NotFound = 404000;
	}

	/// <summary>
	/// Thrown by a route to answer with an error code instead of a body.
	/// </summary>
	public sealed class ServerErrorException : Exception
	{
		public readonly int Code;

		public ServerErrorException(int a_Code) : base("server error " + a_Code)
		{
			Code = a_Code;
		}
	}
}
