// Stand-in of the game's online server (see README): one user per client, kept in memory, and the
// UserResult shape of src/RemoteServerAPI.cs that Session/GetUser answers with.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	/// <summary>A structure of a district: its bit field id (index, type, level) and position.</summary>
	public sealed class StructureRecord
	{
		public uint Id;
		public uint Pos;
	}

	/// <summary>A steel generator: the structure id and the epoch second its generation started.</summary>
	public sealed class SteelGeneratorRecord
	{
		public uint Id;
		public int SteelTime;
	}

	public sealed class DistrictRecord
	{
		/// <summary>Bit i set: destructible i removed.</summary>
		public long Destructibles;
		public List<StructureRecord> Structures = new List<StructureRecord>();
		public List<SteelGeneratorRecord> SteelGenerators = new List<SteelGeneratorRecord>();
	}

	/// <summary>A unit given by an ally, waiting for the receiver's Session/GetNews.</summary>
	public sealed class GiftRecord
	{
		public long Unit;
		public string SenderName;
	}

	/// <summary>
	/// A player's state. A new user has rank 1, nothing else, and an empty first district; what the
	/// requests propose (tutorial result, base updates, moves) fills it.
	/// </summary>
	public sealed class UserRecord
	{
		public int UserId;
		public string Name = string.Empty;
		public string FacebookToken;
		public long DisabledNotifications;
		public int Rank = 1;
		public int XP;
		public int Trophies;
		public int Credits;
		public int Coins;
		/// <summary>Epoch second from which energy has been filling up.</summary>
		public int EnergyStart;
		public int LastMission;
		public long MissionMedals;
		public int LastEvent;
		public int LastStage;
		public int LastEventTime;
		public int GuidesMask;
		/// <summary>Unit bit fields by arsenal slot.</summary>
		public SortedDictionary<int, long> Units = new SortedDictionary<int, long>();
		public List<DistrictRecord> Districts = new List<DistrictRecord> { new DistrictRecord() };
		public int AttackWin;
		public int AttackLose;
		public int DefenseWin;
		public int DefenseLose;
		public int RecentCredit;
		public int RecentTrophy;
		public int RecentWin;
		public int RecentLose;
		public int DailyScore;
		public List<int> ChallengeProgress = new List<int>();
		public List<int> UnclaimedChallenges = new List<int>();
		/// <summary>Allies by user id, with the epoch second of the last unit given to each.</summary>
		public Dictionary<int, int> Allies = new Dictionary<int, int>();
		/// <summary>Allies gained since the last Session/GetNews.</summary>
		public List<int> NewAllies = new List<int>();
		/// <summary>User ids that invited this user.</summary>
		public List<int> Invites = new List<int>();
		public List<GiftRecord> Gifts = new List<GiftRecord>();

		public int EnergySeconds
		{
			get { return Handshake.Now() - EnergyStart; }
		}

		/// <summary>The unit in squad slot 0 (the lowest slot held), shown to other players.</summary>
		public long Captain
		{
			get { return Units.Count > 0 ? Units.First().Value : 0; }
		}

		/// <summary>Start of the next UTC day and of the next UTC week (Monday), the challenge deadlines.</summary>
		public static int DailyDeadline
		{
			get { return (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400 + 1) * 86400; }
		}

		public static int WeeklyDeadline
		{
			get
			{
				// Day 0 of the epoch was a Thursday; weeks here start on Monday (day 4).
				long days = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 86400;
				long nextMonday = days + 7 - ((days - 4) % 7 + 7) % 7;
				return (int)(nextMonday * 86400);
			}
		}

		public bool HasNews
		{
			get { return Gifts.Count > 0 || Invites.Count > 0 || NewAllies.Count > 0; }
		}

		/// <summary>The ChallengeUpdates shape (src/GenericData.cs): every progress entry and the unclaimed ones.</summary>
		public object ChallengeUpdates()
		{
			return new
			{
				P = ChallengeProgress.Select((p, i) => new { I = i, P = p }).ToArray(),
				U = UnclaimedChallenges.ToArray(),
				DR = DailyDeadline,
				WR = WeeklyDeadline,
			};
		}

		/// <summary>The CurrencyData shape (src/GenericData.cs).</summary>
		public object Currency()
		{
			return new { Coins = Coins, Credits = Credits };
		}

		public object UnitResults()
		{
			return Units.Select((u) => new { I = u.Key, B = u.Value }).ToArray();
		}

		public object EmbeddedAllyInfo(int a_Time)
		{
			return new { UserId = (long)UserId, Time = a_Time, Name = Name, Rank = Rank, Captain = Captain };
		}

		/// <summary>The UserResult shape of src/RemoteServerAPI.cs (Session/GetUser).</summary>
		public object UserResult()
		{
			return new
			{
				News = HasNews,
				FBLinked = FacebookToken != null,
				DN = DisabledNotifications,
				Name = Name,
				Rank = Rank,
				XP = XP,
				Trophy = Trophies,
				Credits = Credits,
				Coins = Coins,
				Timestamp = Handshake.Now(),
				PurchasePayload = string.Empty,
				EnergySec = EnergySeconds,
				LastMission = LastMission,
				MM = MissionMedals,
				LastEvent = LastEvent,
				LastStage = LastStage,
				LastEventTime = LastEventTime,
				GuidesMask = GuidesMask,
				Presets = new int[0],
				Units = UnitResults(),
				Turrets = new int[0],
				Districts = Districts.Select((d) => new
				{
					Destructibles = d.Destructibles,
					Structures = d.Structures.Select((s) => new { Id = s.Id, Pos = s.Pos }).ToArray(),
					SteelGenerators = d.SteelGenerators.Select((g) => new { Id = g.Id, SteelTime = g.SteelTime }).ToArray(),
				}).ToArray(),
				AttackWin = AttackWin,
				AttackLose = AttackLose,
				DefenseWin = DefenseWin,
				DefenseLose = DefenseLose,
				RecentCredit = RecentCredit,
				RecentTrophy = RecentTrophy,
				RecentWin = RecentWin,
				RecentLose = RecentLose,
				Raids = new object[0],
				CP = ChallengeProgress.ToArray(),
				UC = UnclaimedChallenges.ToArray(),
				DR = DailyDeadline,
				WR = WeeklyDeadline,
				SD = 86400,
				SW = 7 * 86400,
			};
		}

		/// <summary>
		/// The district of that index, adding empty districts up to it (districts unlock in order).
		/// </summary>
		public DistrictRecord District(int a_Index)
		{
			if (a_Index < 0 || a_Index > 63)
			{
				throw new ServerErrorException(ErrorCode.InconsistentParameters);
			}
			while (Districts.Count <= a_Index)
			{
				Districts.Add(new DistrictRecord());
			}
			return Districts[a_Index];
		}
	}

	/// <summary>All users of the server.</summary>
	public sealed class Users
	{
		private readonly List<UserRecord> m_Users = new List<UserRecord>();

		public IEnumerable<UserRecord> All
		{
			get { return m_Users; }
		}

		public UserRecord Create()
		{
			UserRecord user = new UserRecord { UserId = m_Users.Count + 1 };
			// A new user starts with a day of energy; the client caps it at its maximum.
			user.EnergyStart = Handshake.Now() - 86400;
			m_Users.Add(user);
			return user;
		}

		public UserRecord Find(long a_UserId)
		{
			return m_Users.FirstOrDefault((u) => u.UserId == a_UserId);
		}

		public UserRecord FindByName(string a_Name)
		{
			return m_Users.FirstOrDefault((u) => u.Name.Length > 0 && string.Equals(u.Name, a_Name, StringComparison.OrdinalIgnoreCase));
		}
	}
}
