/*
 * Read-only description of a raid target. Both constructors fill the same fields, one from
 * separate values and one from a GetOpponentResult, and each passes the numeric user id to
 * BaseUser as a string.
 */
using System;

/// <summary>
/// A player that can be raided: who they are, what they can lose and the squad that defends them.
/// </summary>
public sealed class Opponent : BaseUser
{
	private readonly string				m_UserName;
	private readonly int				m_Rank;
	private readonly int				m_Trophies;
	private readonly int				m_AvailableCredits;
	private readonly PackedRaidSquad	m_Squad;

	public Opponent(int a_UserID, string a_UserName, int a_Rank, int a_Trophies, int a_AvailableCredits, PackedRaidSquad a_Squad)
		: base(a_UserID.ToString())
	{
		m_UserName			= a_UserName;
		m_Rank				= a_Rank;
		m_Trophies			= a_Trophies;
		m_AvailableCredits	= a_AvailableCredits;
		m_Squad				= a_Squad;
	}

	public Opponent(GetOpponentResult a_Result)
		: base(a_Result.id.ToString())
	{
		m_UserName			= a_Result.Name;
		m_Rank				= a_Result.Rank;
		m_Trophies			= a_Result.Trophy;
		m_AvailableCredits	= a_Result.Credits;
		// The result's squad data is wrapped in a new PackedRaidSquad, while the other constructor
		// keeps the squad it is given.
		m_Squad				= new PackedRaidSquad(a_Result.Squad);
	}

	public string UserName { get { return m_UserName; } }

	public int Rank { get { return m_Rank; } }

	public int Trophies { get { return m_Trophies; } }

	public int AvailableCredits { get { return m_AvailableCredits; } }

	public PackedRaidSquad Squad { get { return m_Squad; } }
}
