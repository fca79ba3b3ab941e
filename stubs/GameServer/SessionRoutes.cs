// Stand-in of the game's online server (see README): the Session/* and Debug/* routes that
// src/RemoteServerAPI.cs calls, each answering in the reply shape that file parses.
//
// The game's rules (rewards, unit fusion and evolution, prices, energy costs, challenge goals,
// matchmaking) are not computed again here: where an answer needs them, the stand-in answers plainly
// from the request, i.e. the client's own proposal. So a fused unit is the unit bit field the client
// sends, a purchase costs the coins and credits the client names, a finished mission adds the credits
// the client reports, and reward lists stay empty. Store receipts cannot be checked against a store,
// so coin purchases answer PurchaseReceiptCannotBeVerified; the Debug/* cheat routes answer
// NotEnoughPrivileges. Operations ("OP") are kept once per session: a repeated one answers
// OperationAlreadyProcessed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
	/// <summary>
	/// Answers the session routes for the client whose signature was checked, changing its user.
	/// </summary>
	public sealed class SessionRoutes
	{
		private const int s_GuideMainTutorial = 1;
		private const int s_StructureGenerator = 1;
		private const int s_StructureRoadblock = 2;
		private const int s_StructureSilo = 3;

		private readonly Handshake m_Handshake;

		public SessionRoutes(Handshake a_Handshake)
		{
			m_Handshake = a_Handshake;
		}

		private Users Users
		{
			get { return m_Handshake.Users; }
		}

		public object Answer(string a_Route, Request a_Input, ClientRecord a_Client)
		{
			if (a_Route.StartsWith("Debug/", StringComparison.Ordinal))
			{
				throw new ServerErrorException(ErrorCode.NotEnoughPrivileges);
			}

			int operation = 0;
			if (a_Input.Has("OP"))
			{
				operation = a_Input.Int("OP");
				if (operation <= a_Client.LastOperation)
				{
					throw new ServerErrorException(ErrorCode.OperationAlreadyProcessed);
				}
			}

			object result = Route(a_Route, a_Input, a_Client, a_Client.User);
			if (operation > 0)
			{
				a_Client.LastOperation = operation;
			}
			return result;
		}

		private object Route(string a_Route, Request a_Input, ClientRecord a_Client, UserRecord a_User)
		{
			switch (a_Route)
			{
				case "Session/LoginClient":
					return LoginResult(a_User);
				case "Session/LoginFacebook":
					return LoginFacebook(a_Input, a_Client);
				case "Session/GetUser":
					return a_User.UserResult();
				case "Session/LinkFacebook":
					LinkFacebook(a_User, Handshake.DecryptFacebookToken(a_Client, a_Input.Bytes("EFA")));
					return new { };
				case "Session/UnlinkFacebook":
					Handshake.DecryptFacebookToken(a_Client, a_Input.Bytes("EFA"));
					a_User.FacebookToken = null;
					return new { };
				case "Session/SetDisabledNotifications":
					a_User.DisabledNotifications = a_Input.Long("DN");
					return new { };
				case "Session/Rename":
					return Rename(a_Input, a_User);
				case "Session/GetNews":
					return GetNews(a_Input, a_User);
				case "Session/Claim":
					return Claim(a_Input, a_User);
				case "Session/GetChallenges":
					return new { CP = a_User.ChallengeProgress.ToArray(), UC = a_User.UnclaimedChallenges.ToArray() };
				case "Session/StartEvent":
					CheckEventAlly(a_Input, a_User);
					return new { EnergySec = a_User.EnergySeconds, News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
				case "Session/StartMission":
					return new { EnergySec = a_User.EnergySeconds, News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
				case "Session/FinishMission":
					return FinishMission(a_Input, a_User);
				case "Session/GetOpponent":
					return GetOpponent(a_User);
				case "Session/StartRaid":
					return StartRaid(a_Input, a_User);
				case "Session/FinishRaid":
					return FinishRaid(a_Input, a_User);
				case "Session/FinishEvent":
					return FinishEvent(a_Input, a_User);
				case "Session/Purchase":
					return Purchase(a_Input, a_User);
				case "Session/ProcessAppStoreCoinPurchase":
				case "Session/ProcessPlayStoreCoinPurchase":
					throw new ServerErrorException(ErrorCode.PurchaseReceiptCannotBeVerified);
				case "Session/FuseUnits":
					return FuseUnits(a_Input, a_User);
				case "Session/EvolveUnit":
					return EvolveUnit(a_Input, a_User);
				case "Session/SellUnit":
					ApplyBaseUpdate(a_Input, a_User);
					RemoveUnit(a_User, a_Input.Int("Index"));
					return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates(), Credits = 0 };
				case "Session/UpdateBase":
					return UpdateBase(a_Input, a_User);
				case "Session/UnlockDistrict":
					return UnlockDistrict(a_Input, a_User);
				case "Session/Search":
					return Search(a_Input, a_User);
				case "Session/Give":
					return Give(a_Input, a_User);
				case "Session/Invite":
					Invite(a_Input, a_User);
					return new { News = a_User.HasNews };
				case "Session/Accept":
					Accept(a_Input, a_User);
					return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
				case "Session/Decline":
					Decline(a_Input, a_User);
					return new { News = a_User.HasNews };
				case "Session/Remove":
					Remove(a_Input, a_User);
					return new { News = a_User.HasNews };
				case "Session/Allies":
					return new { News = a_User.HasNews, Allies = AllyInfos(a_User.Allies.Keys, a_User), CU = a_User.ChallengeUpdates() };
				case "Session/Invites":
					return new { News = a_User.HasNews, Invites = AllyInfos(a_User.Invites, a_User) };
				case "Session/Recommended":
					return new { News = a_User.HasNews, Info = Recommended(a_User) };
				case "Session/CompleteGuide":
					a_User.GuidesMask |= a_Input.Int("G");
					return new { };
				case "Session/FinishTutorial":
					return FinishTutorial(a_Input, a_User);
				case "Session/GetLeaderboard":
					return Leaderboard(Users.All, a_Input.Int("Count"), (u) => u.Trophies, a_User);
				case "Session/GetDailyLB":
					return Leaderboard(Users.All, a_Input.Int("Count"), (u) => u.DailyScore, a_User);
				case "Session/GetAllyLeaderboard":
					return Leaderboard(AllyCircle(a_User), int.MaxValue, (u) => u.Trophies, a_User);
				case "Session/GetAllyDailyLB":
					return Leaderboard(AllyCircle(a_User), int.MaxValue, (u) => u.DailyScore, a_User);
				default:
					throw new ServerErrorException(ErrorCode.NotFound);
			}
		}

		/// <summary>The SessionLoginResult shape; analytics are off, no event type is blocked.</summary>
		private static object LoginResult(UserRecord a_User)
		{
			return new
			{
				UserId = a_User.UserId,
				Version = Request.ClientVersion,
				AnalyticsEnabled = false,
				OmniataEnabled = false,
				ZaltebexEnabled = false,
				AdjustEnabled = false,
				BlockedEventTypes = new string[0],
			};
		}

		/// <summary>
		/// The Facebook token names the account: a token already linked to another user moves this client to
		/// that user; an unknown one is linked to the client's user.
		/// </summary>
		private object LoginFacebook(Request a_Input, ClientRecord a_Client)
		{
			string token = Handshake.DecryptFacebookToken(a_Client, a_Input.Bytes("EFA"));
			UserRecord linked = Users.All.FirstOrDefault((u) => u.FacebookToken == token);
			if (linked != null)
			{
				a_Client.User = linked;
			}
			else
			{
				a_Client.User.FacebookToken = token;
			}
			return LoginResult(a_Client.User);
		}

		private void LinkFacebook(UserRecord a_User, string a_Token)
		{
			if (Users.All.Any((u) => u != a_User && u.FacebookToken == a_Token))
			{
				throw new ServerErrorException(ErrorCode.IncompatibleParameters);
			}
			a_User.FacebookToken = a_Token;
		}

		private object Rename(Request a_Input, UserRecord a_User)
		{
			string name = a_Input.String("Name").Trim();
			if (name.Length == 0)
			{
				throw new ServerErrorException(ErrorCode.InconsistentParameters);
			}
			UserRecord other = Users.FindByName(name);
			if (other != null && other != a_User)
			{
				throw new ServerErrorException(ErrorCode.NameAlreadyUsed);
			}
			a_User.Name = name;
			return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
		}

		/// <summary>
		/// The gifts waiting for the user, placed in the free arsenal slots the request names, in order (gifts
		/// beyond those slots wait), and the new allies, handed over once. No daily reward (a game rule).
		/// </summary>
		private object GetNews(Request a_Input, UserRecord a_User)
		{
			int[] freeIndexes = a_Input.IntArray("FreeIndexes");
			List<GiftRecord> handed = a_User.Gifts.Take(freeIndexes.Length).ToList();
			for (int i = 0; i < handed.Count; ++i)
			{
				if (a_User.Units.ContainsKey(freeIndexes[i]))
				{
					throw new ServerErrorException(ErrorCode.NotEnoughSpace);
				}
				a_User.Units[freeIndexes[i]] = handed[i].Unit;
			}
			a_User.Gifts.RemoveRange(0, handed.Count);
			object allies = AllyInfos(a_User.NewAllies, a_User);
			a_User.NewAllies.Clear();
			return new
			{
				News = a_User.HasNews,
				Daily = new object[0],
				Gifts = handed.Select((g) => new { Type = RewardUnit, Number = g.Unit }).ToArray(),
				Names = handed.Select((g) => g.SenderName).ToArray(),
				Invites = a_User.Invites.Count,
				Allies = allies,
				CU = a_User.ChallengeUpdates(),
			};
		}

		/// <summary>RemoteServerAPI.RewardType.Unit.</summary>
		private const int RewardUnit = 2;

		/// <summary>The claimed challenges that had a reward waiting are marked claimed; the rewards themselves are the game's rules.</summary>
		private object Claim(Request a_Input, UserRecord a_User)
		{
			int[] claimed = a_Input.IntArray("Challenges").Where((i) => a_User.UnclaimedChallenges.Remove(i)).ToArray();
			return new
			{
				Rank = a_User.Rank,
				Reward = 0,
				Xp = a_User.XP,
				EnergySeconds = a_User.EnergySeconds,
				News = a_User.HasNews,
				CU = a_User.ChallengeUpdates(),
				Rewards = new object[0],
				C = claimed,
			};
		}

		/// <summary>An ally named to help in a boss event must still be an ally.</summary>
		private static void CheckEventAlly(Request a_Input, UserRecord a_User)
		{
			if (a_Input.Has("AllyId"))
			{
				string allyId = a_Input.String("AllyId");
				int id;
				if (allyId.Length > 0 && (!int.TryParse(allyId, out id) || !a_User.Allies.ContainsKey(id)))
				{
					throw new ServerErrorException(ErrorCode.NoLongerAlly);
				}
			}
		}

		private object FinishMission(Request a_Input, UserRecord a_User)
		{
			int missionId = a_Input.Int("MissionId");
			bool won = a_Input.Bool("Won");
			if (a_Input.Bool("MissionAborted") == false)
			{
				a_User.Credits += Math.Max(0, a_Input.Int("UnitCredits"));
			}
			if (won && missionId > a_User.LastMission)
			{
				a_User.LastMission = missionId;
			}
			return new
			{
				Rank = a_User.Rank,
				Reward = 0,
				Xp = a_User.XP,
				EnergySeconds = a_User.EnergySeconds,
				MissionRewards = new object[0],
				ChapterRewards = new object[0],
				News = a_User.HasNews,
				PlayerCurrency = a_User.Currency(),
				CU = a_User.ChallengeUpdates(),
			};
		}

		/// <summary>Another user of the server with a base and units to raid (the one with the closest trophies); id 0 when none.</summary>
		private object GetOpponent(UserRecord a_User)
		{
			UserRecord opponent = Users.All.Where((u) => u != a_User && u.Units.Count > 0).OrderBy((u) => Math.Abs(u.Trophies - a_User.Trophies)).FirstOrDefault();
			if (opponent == null)
			{
				return new { id = 0L, News = a_User.HasNews, Name = string.Empty, Rank = 0, Trophy = 0, Credits = 0, Squad = 0L };
			}
			return new
			{
				id = (long)opponent.UserId,
				News = a_User.HasNews,
				Name = opponent.Name,
				Rank = opponent.Rank,
				Trophy = opponent.Trophies,
				Credits = opponent.Credits,
				Squad = 0L,
			};
		}

		private object StartRaid(Request a_Input, UserRecord a_User)
		{
			UserRecord opponent = Users.Find(a_Input.Long("OpponentId"));
			if (opponent == null || opponent == a_User)
			{
				throw new ServerErrorException(ErrorCode.InvalidOpponent);
			}
			return new
			{
				News = a_User.HasNews,
				EnergySec = a_User.EnergySeconds,
				Presets = new int[0],
				Turrets = new int[0],
				Units = opponent.UnitResults(),
				Districts = opponent.Districts.Select((d) => new
				{
					Destructibles = d.Destructibles,
					Structures = d.Structures.Select((s) => new { Id = s.Id, Pos = s.Pos }).ToArray(),
					Generators = new object[0],
				}).ToArray(),
				Credits = opponent.Credits,
			};
		}

		/// <summary>Credits the collected amounts the client reports; a negative killed district is a win.</summary>
		private object FinishRaid(Request a_Input, UserRecord a_User)
		{
			bool won = a_Input.Int("KilledDistrict") < 0;
			int collected = Math.Max(0, a_Input.Int("UnitCredits")) + Math.Max(0, a_Input.Int("StructureCredits"));
			if (a_Input.Bool("RaidAborted") == false)
			{
				a_User.Credits += collected;
				a_User.RecentCredit += collected;
			}
			UserRecord defender = Users.Find(a_Input.Long("OpponentId"));
			if (won)
			{
				a_User.AttackWin++;
				a_User.RecentWin++;
				if (defender != null)
				{
					defender.DefenseLose++;
				}
			}
			else
			{
				a_User.AttackLose++;
				a_User.RecentLose++;
				if (defender != null)
				{
					defender.DefenseWin++;
				}
			}
			return new
			{
				Rank = a_User.Rank,
				Reward = 0,
				Xp = a_User.XP,
				EnergySeconds = a_User.EnergySeconds,
				News = a_User.HasNews,
				Rewards = new object[0],
				Stolen = collected,
				Trophy = a_User.Trophies,
				PlayerCurrency = a_User.Currency(),
				CU = a_User.ChallengeUpdates(),
			};
		}

		private object FinishEvent(Request a_Input, UserRecord a_User)
		{
			if (a_Input.Bool("EventAborted") == false)
			{
				a_User.Credits += Math.Max(0, a_Input.Int("UnitCredits"));
				if (a_Input.Bool("Won"))
				{
					a_User.LastStage = a_Input.Int("StageId");
					a_User.LastEventTime = Handshake.Now();
				}
			}
			return new
			{
				Rank = a_User.Rank,
				Reward = 0,
				Xp = a_User.XP,
				EnergySeconds = a_User.EnergySeconds,
				Rewards = new object[0],
				News = a_User.HasNews,
				PlayerCurrency = a_User.Currency(),
				CU = a_User.ChallengeUpdates(),
			};
		}

		/// <summary>Takes the price the client names; a price the user cannot pay is refused.</summary>
		private object Purchase(Request a_Input, UserRecord a_User)
		{
			int coins = a_Input.Int("Coins");
			int credits = a_Input.Int("Credits");
			if (coins < 0 || credits < 0 || coins > a_User.Coins || credits > a_User.Credits)
			{
				throw new ServerErrorException(ErrorCode.InconsistentParameters);
			}
			a_User.Coins -= coins;
			a_User.Credits -= credits;
			return new { News = a_User.HasNews, Rewards = new object[0], CU = a_User.ChallengeUpdates() };
		}

		/// <summary>The fused unit is the bit field the client proposes; the materials leave the arsenal.</summary>
		private object FuseUnits(Request a_Input, UserRecord a_User)
		{
			ApplyBaseUpdate(a_Input, a_User);
			int index = a_Input.Int("Index");
			long unit = a_Input.Long("U");
			foreach (int material in a_Input.IntArray("MaterialIndices"))
			{
				RemoveUnit(a_User, material);
			}
			a_User.Units[index] = unit;
			return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates(), U = unit, CostData = (object)null, PlayerCurrency = a_User.Currency() };
		}

		/// <summary>The material leaves the arsenal; the evolved unit (a game rule) is left to the client, U = 0.</summary>
		private object EvolveUnit(Request a_Input, UserRecord a_User)
		{
			ApplyBaseUpdate(a_Input, a_User);
			a_Input.Int("Index");
			RemoveUnit(a_User, a_Input.Int("MaterialIndex"));
			return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates(), U = 0L, CostData = (object)null, PlayerCurrency = a_User.Currency() };
		}

		private object UpdateBase(Request a_Input, UserRecord a_User)
		{
			int steelGeneratorTime = ApplyBaseUpdate(a_Input, a_User);
			return new
			{
				Rank = a_User.Rank,
				Reward = 0,
				Xp = a_User.XP,
				EnergySeconds = a_User.EnergySeconds,
				News = a_User.HasNews,
				SteelGeneratorTime = steelGeneratorTime,
				PlayerCurrency = a_User.Currency(),
				CU = a_User.ChallengeUpdates(),
			};
		}

		/// <summary>Opens the district with the generator and roadblock at the positions the client chose.</summary>
		private object UnlockDistrict(Request a_Input, UserRecord a_User)
		{
			ApplyBaseUpdate(a_Input, a_User);
			DistrictRecord district = a_User.District(a_Input.Int("NewDistrict"));
			district.Structures.Add(new StructureRecord { Id = StructureId(s_StructureGenerator, 1, 0), Pos = a_Input.UInt("GeneratorPos") });
			district.Structures.Add(new StructureRecord { Id = StructureId(s_StructureRoadblock, 1, 0), Pos = a_Input.UInt("RoadblockPos") });
			return new { Rank = a_User.Rank, Reward = 0, Xp = a_User.XP, EnergySeconds = a_User.EnergySeconds, News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
		}

		/// <summary>
		/// Applies the BaseUpdateInput keys (src/BaseUpdateInput.cs, RemoteServerAPI.PrepareBaseUpdateInput):
		/// structure moves (by the structure's current id), unit moves, steel collections, then one new
		/// structure, level-up or removed destructible in WorkingDistrict. Returns the start time of a steel
		/// generator (silo) built or levelled up, else 0.
		/// </summary>
		private static int ApplyBaseUpdate(Request a_Input, UserRecord a_User)
		{
			foreach (Request move in a_Input.Objects("Districts"))
			{
				DistrictRecord district = a_User.District(move.Int("District"));
				foreach (Request structure in move.Objects("Moves"))
				{
					uint id = structure.UInt("Id");
					StructureRecord record = district.Structures.FirstOrDefault((s) => s.Id == id);
					if (record == null)
					{
						throw new ServerErrorException(ErrorCode.InconsistentParameters);
					}
					record.Pos = structure.UInt("Pos");
				}
			}

			Request[] unitMoves = a_Input.Objects("UnitMoves");
			Dictionary<int, long> placed = new Dictionary<int, long>();
			foreach (Request move in unitMoves)
			{
				placed[move.Int("NewIndex")] = move.Long("UnitBitField");
			}
			foreach (Request move in unitMoves)
			{
				int from = move.Int("Index");
				if (from >= 0 && !placed.ContainsKey(from))
				{
					a_User.Units.Remove(from);
				}
			}
			foreach (KeyValuePair<int, long> unit in placed)
			{
				a_User.Units[unit.Key] = unit.Value;
			}

			foreach (Request collect in a_Input.Objects("DistrictSteelCollect"))
			{
				DistrictRecord district = a_User.District(collect.Int("District"));
				foreach (Request steel in collect.Objects("SteelCollects"))
				{
					uint id = steel.UInt("Id");
					int[] times = steel.IntArray("TimeCollected");
					SteelGeneratorRecord generator = district.SteelGenerators.FirstOrDefault((g) => g.Id == id);
					if (generator != null && times.Length > 0)
					{
						generator.SteelTime = times.Max();
					}
				}
			}

			int steelGeneratorTime = 0;
			if (a_Input.Has("WorkingDistrict"))
			{
				DistrictRecord district = a_User.District(a_Input.Int("WorkingDistrict"));
				if (a_Input.Has("NewStructure"))
				{
					Request structure = Request.Of(a_Input.Node("NewStructure"));
					uint id = structure.UInt("Id");
					district.Structures.Add(new StructureRecord { Id = id, Pos = structure.UInt("Pos") });
					steelGeneratorTime = StartSteelGenerator(district, id, 0);
				}
				else if (a_Input.Has("LevelUpId"))
				{
					uint id = a_Input.UInt("LevelUpId");
					StructureRecord record = district.Structures.FirstOrDefault((s) => (s.Id & 0xFFF) == (id & 0xFFF));
					if (record == null)
					{
						throw new ServerErrorException(ErrorCode.InconsistentParameters);
					}
					uint oldId = record.Id;
					record.Id = id;
					steelGeneratorTime = StartSteelGenerator(district, id, oldId);
				}
				else if (a_Input.Has("Destructible"))
				{
					int index = a_Input.Int("Destructible") - 1;
					if (index < 0 || index > 63)
					{
						throw new ServerErrorException(ErrorCode.InconsistentParameters);
					}
					district.Destructibles |= 1L << index;
				}
			}
			return steelGeneratorTime;
		}

		/// <summary>A silo (the steel generator) built or levelled up starts generating now; other structures give 0.</summary>
		private static int StartSteelGenerator(DistrictRecord a_District, uint a_Id, uint a_OldId)
		{
			if (((a_Id >> 8) & 0xF) != s_StructureSilo)
			{
				return 0;
			}
			a_District.SteelGenerators.RemoveAll((g) => g.Id == a_OldId);
			int now = Handshake.Now();
			a_District.SteelGenerators.Add(new SteelGeneratorRecord { Id = a_Id, SteelTime = now });
			return now;
		}

		/// <summary>StructureBitField: index bits 0-7, type bits 8-11, level bits 12-17.</summary>
		private static uint StructureId(int a_Type, int a_Level, int a_Index)
		{
			return (uint)((a_Level << 12) | (a_Type << 8) | a_Index);
		}

		private static void RemoveUnit(UserRecord a_User, int a_Slot)
		{
			if (!a_User.Units.Remove(a_Slot))
			{
				throw new ServerErrorException(ErrorCode.InconsistentParameters);
			}
		}

		/// <summary>
		/// The tutorial's result as the client reports it: experience, currencies, the first mission's medal,
		/// the second district's roadblock, generator and silo, and the units (the tutorial's levels are kept as
		/// unit points 0: the level curve is game data the stand-in does not hold).
		/// </summary>
		private object FinishTutorial(Request a_Input, UserRecord a_User)
		{
			a_User.XP = a_Input.Int("XP");
			a_User.Credits = a_Input.Int("C");
			a_User.Coins = a_Input.Int("CO");
			a_User.LastMission = Math.Max(a_User.LastMission, 1);
			a_User.MissionMedals = (a_User.MissionMedals & ~3L) | (a_Input.Long("MOM") & 3L);
			a_User.GuidesMask |= s_GuideMainTutorial;

			DistrictRecord district = a_User.District(1);
			uint silo = StructureId(s_StructureSilo, 1, 0);
			district.Structures.Add(new StructureRecord { Id = StructureId(s_StructureRoadblock, 1, 0), Pos = a_Input.UInt("RoadblockPos") });
			district.Structures.Add(new StructureRecord { Id = StructureId(s_StructureGenerator, 1, 0), Pos = a_Input.UInt("GeneratorPos") });
			district.Structures.Add(new StructureRecord { Id = silo, Pos = a_Input.UInt("SiloPos") });
			district.SteelGenerators.Add(new SteelGeneratorRecord { Id = silo, SteelTime = a_Input.Int("SGT") });

			int[] units = a_Input.IntArray("AU");
			a_User.Units.Clear();
			for (int i = 0; i < units.Length; ++i)
			{
				a_User.Units[i] = units[i] & 0xFFF;
			}
			return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
		}

		private object Search(Request a_Input, UserRecord a_User)
		{
			UserRecord found = Users.FindByName(a_Input.String("Name"));
			if (found == null || found == a_User)
			{
				return new { Info = new { UserId = 0L, Time = 0, Name = string.Empty, Rank = 0, Captain = 0L } };
			}
			return new { Info = found.EmbeddedAllyInfo(0) };
		}

		/// <summary>The unit leaves the giver's arsenal and waits in the ally's gift queue.</summary>
		private object Give(Request a_Input, UserRecord a_User)
		{
			int index = a_Input.Int("Index");
			UserRecord ally = Users.Find(a_Input.Long("UserId"));
			if (ally == null || !a_User.Allies.ContainsKey(ally.UserId))
			{
				throw new ServerErrorException(ErrorCode.NoLongerAlly);
			}
			long unit;
			if (!a_User.Units.TryGetValue(index, out unit))
			{
				throw new ServerErrorException(ErrorCode.InconsistentParameters);
			}
			a_User.Units.Remove(index);
			a_User.Allies[ally.UserId] = Handshake.Now();
			ally.Gifts.Add(new GiftRecord { Unit = unit, SenderName = a_User.Name });
			return new { News = a_User.HasNews, CU = a_User.ChallengeUpdates() };
		}

		private UserRecord OtherUser(Request a_Input, UserRecord a_User)
		{
			UserRecord other = Users.Find(a_Input.Long("UserId"));
			if (other == null || other == a_User)
			{
				throw new ServerErrorException(ErrorCode.NotFound);
			}
			return other;
		}

		private void Invite(Request a_Input, UserRecord a_User)
		{
			UserRecord other = OtherUser(a_Input, a_User);
			if (a_User.Allies.ContainsKey(other.UserId))
			{
				throw new ServerErrorException(ErrorCode.AlreadyAlly);
			}
			if (other.Invites.Contains(a_User.UserId))
			{
				throw new ServerErrorException(ErrorCode.AlreadyInvited);
			}
			other.Invites.Add(a_User.UserId);
		}

		private void Accept(Request a_Input, UserRecord a_User)
		{
			UserRecord other = OtherUser(a_Input, a_User);
			if (a_User.Allies.ContainsKey(other.UserId))
			{
				throw new ServerErrorException(ErrorCode.AlreadyAlly);
			}
			if (!a_User.Invites.Remove(other.UserId))
			{
				throw new ServerErrorException(ErrorCode.InvalidInvite);
			}
			other.Invites.Remove(a_User.UserId);
			a_User.Allies[other.UserId] = 0;
			other.Allies[a_User.UserId] = 0;
			other.NewAllies.Add(a_User.UserId);
		}

		private void Decline(Request a_Input, UserRecord a_User)
		{
			UserRecord other = OtherUser(a_Input, a_User);
			if (!a_User.Invites.Remove(other.UserId))
			{
				throw new ServerErrorException(ErrorCode.InvalidInvite);
			}
		}

		private void Remove(Request a_Input, UserRecord a_User)
		{
			UserRecord other = OtherUser(a_Input, a_User);
			if (!a_User.Allies.Remove(other.UserId))
			{
				throw new ServerErrorException(ErrorCode.NoLongerAlly);
			}
			other.Allies.Remove(a_User.UserId);
		}

		/// <summary>EmbeddedAllyInfo entries of those users that have a captain unit (the client needs one to show them).</summary>
		private object[] AllyInfos(IEnumerable<int> a_UserIds, UserRecord a_User)
		{
			List<object> infos = new List<object>();
			foreach (int id in a_UserIds)
			{
				UserRecord other = Users.Find(id);
				if (other != null && other.Captain != 0)
				{
					int time;
					a_User.Allies.TryGetValue(id, out time);
					infos.Add(other.EmbeddedAllyInfo(time));
				}
			}
			return infos.ToArray();
		}

		/// <summary>Named users that are neither the user, an ally nor already invited.</summary>
		private object[] Recommended(UserRecord a_User)
		{
			IEnumerable<int> ids = Users.All.Where((u) => u != a_User && u.Name.Length > 0 && !a_User.Allies.ContainsKey(u.UserId) && !u.Invites.Contains(a_User.UserId)).Select((u) => u.UserId);
			return AllyInfos(ids, a_User);
		}

		private IEnumerable<UserRecord> AllyCircle(UserRecord a_User)
		{
			return Users.All.Where((u) => u == a_User || a_User.Allies.ContainsKey(u.UserId));
		}

		/// <summary>The GetLeaderboardResult shape: the best a_Count users by score, the allies' and the user's positions (-1 when out).</summary>
		private static object Leaderboard(IEnumerable<UserRecord> a_Users, int a_Count, Func<UserRecord, int> a_Score, UserRecord a_User)
		{
			UserRecord[] ranked = a_Users.OrderByDescending(a_Score).ThenBy((u) => u.UserId).Take(Math.Max(0, a_Count)).ToArray();
			return new
			{
				Entries = ranked.Select((u) => new { U = u.Name, R = u.Rank, S = a_Score(u) }).ToArray(),
				AllyIndices = Enumerable.Range(0, ranked.Length).Where((i) => a_User.Allies.ContainsKey(ranked[i].UserId)).ToArray(),
				UserIndex = Array.IndexOf(ranked, a_User),
			};
		}
	}
}
