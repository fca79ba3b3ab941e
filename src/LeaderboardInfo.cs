using UnityEngine;

/// <summary>
/// One leaderboard row; its background and label colours show whether the entry is the player, an
/// ally or someone else.
/// </summary>
public sealed class LeaderboardInfo : MonoBehaviour
{
	// The type of leaderboard entry
	public enum EEntryType
	{
		Player,					// ... is us
		Ally,					// ... is an ally
		Other,					// ... is somebody else
	}

    public enum EMode
    {
        Daily,                  // ... is the daily leaderboard
        Trophies,               // ... is the trophies leaderboard
        /// <summary>
        /// Count is not a real mode; passing it to Set logs an error and leaves both score labels
        /// in whatever state they were already in.
        /// </summary>
        Count                   // ... how many leaderboard modes there are
    }

	// Sets local values (bit hacky, but no Awake() to set this up due to limitations of the ListItem class)
	public void Set(int a_Position, LeaderboardEntry a_Entry, EEntryType a_Type, EMode a_Mode)
	{
        // Exactly one of the three backgrounds is active for any given type.
        m_BackgroundPlayer.SetActive(a_Type == EEntryType.Player);
        m_BackgroundAlly.SetActive(a_Type == EEntryType.Ally);
        m_BackgroundOtherPlayers.SetActive(a_Type == EEntryType.Other);

		// The position is the rank shown in the list, which the caller passes in and which can
		// differ from the row index.
		m_Position.text = a_Position.ToString();
		m_PlayerName.text = a_Entry.UserName;
		m_PlayerRank.text = a_Entry.Rank.ToString();

        switch (a_Mode)
        {
            case EMode.Daily:
                m_TrophiesLabel.enabled = false;
                m_TrophiesIcon.enabled = false;

                // The daily mode shows wins
                m_Wins.enabled = true;
                m_NumWins.enabled = true;
                // In both modes the entry's Score fills the label; only the localisation key and
                // the visible widgets change.
                m_NumWins.localize.ReplacekeyWithString(m_DailyWinsLocalisedLabel, a_Entry.Score.ToString());
                   break;

            case EMode.Trophies:
                m_Wins.enabled = false;
                m_NumWins.enabled = false;

                // The trophies mode shows trophies
                m_TrophiesIcon.enabled = true;
                m_TrophiesLabel.enabled = true;
                m_TrophiesLabel.localize.ReplacekeyWithString(m_TrophiesLocalisedLabel, a_Entry.Score.ToString());
                   break;

            default:
			    Debug.LogError("LeaderboardInfo.Set: Should never reach default case");
                break;
        }

		// Runs last, so it also colours the labels set above. It fetches every UILabel under the
		// row on each call, including those on inactive children.
		SetLabelColors(a_Type == EEntryType.Player);
	}

	// Sets the colour of the individual elements
	private void SetLabelColors(bool a_IsPlayer)
	{
		UILabel[] l_Labels = GetComponentsInChildren<UILabel>();
        
		foreach (UILabel l_Label in l_Labels)
		{
            l_Label.color = (a_IsPlayer ? ElementStyle.PlayerLabelColor : ElementStyle.NonPlayerLabelColor);
        }
    }

	#region Fields

#pragma warning disable 0649

	[SerializeField] UILabel 		m_Position 			= null;
	[SerializeField] UILabel 		m_NumWins 			= null;
	[SerializeField] UILabel 		m_Wins 				= null;
    [SerializeField] UILabel        m_TrophiesLabel     = null;
    [SerializeField] UISprite       m_TrophiesIcon      = null;
	[SerializeField] UILabel 		m_PlayerName 		= null;
	[SerializeField] UILabel 		m_PlayerRank 		= null;
	[SerializeField] GameObject 	m_BackgroundPlayer 	= null;
	[SerializeField] GameObject 	m_BackgroundAlly 	= null;
	[SerializeField] GameObject 	m_BackgroundOtherPlayers 	= null;

    [SerializeField] string         m_DailyWinsLocalisedLabel   = "Replace_NumberWins";
    [SerializeField] string         m_TrophiesLocalisedLabel    = "Replace_Trophies";
	
#pragma warning restore 0649

	#endregion
}
