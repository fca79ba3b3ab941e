// Stand-in of the Unity engine (see README): the social platform with no service behind it: the local user is
// never authenticated and every request answers false.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	/// <summary>Entry point of the social API.</summary>
	public static class Social
	{
		private static readonly LocalUser s_LocalUser = new LocalUser();

		public static ILocalUser localUser
		{
			get { return s_LocalUser; }
		}

		public static ILeaderboard CreateLeaderboard()
		{
			return new Leaderboard();
		}

		/// <summary>Reports nothing: there is no service; the callback gets false.</summary>
		public static void ReportScore(long a_Score, string a_Board, Action<bool> a_Callback)
		{
			a_Callback(false);
		}

		/// <summary>Shows nothing: there is no service.</summary>
		public static void ShowLeaderboardUI()
		{
		}

		/// <summary>The local user, never signed in.</summary>
		private class LocalUser : ILocalUser
		{
			public bool authenticated
			{
				get { return false; }
			}

			public void Authenticate(Action<bool> a_Callback)
			{
				a_Callback(false);
			}
		}

		/// <summary>A board that keeps its id; loading its scores fails.</summary>
		private class Leaderboard : ILeaderboard
		{
			public string id { get; set; }

			public IScore localUserScore
			{
				get { return null; }
			}

			public void LoadScores(Action<bool> a_Callback)
			{
				a_Callback(false);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms
{
	/// <summary>The user of this device.</summary>
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> a_Callback);
	}

	/// <summary>A leaderboard by id and the local user's score on it.</summary>
	public interface ILeaderboard
	{
		string id { get; set; }

		IScore localUserScore { get; }

		void LoadScores(Action<bool> a_Callback);
	}

	/// <summary>A score on a board.</summary>
	public interface IScore
	{
		long value { get; }
	}
}
