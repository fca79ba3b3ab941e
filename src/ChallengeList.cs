/*
 * Builds and runs a scrolling grid of challenge rows. CreateItems clears old rows and may add a
 * header row with a claim-all button and the deadline in local time. It then makes one
 * ChallengeInfo per challenge in a fixed display order and lays out the grid. OnShow and OnHide
 * pass down to every row. Rows report claims and the start and stop of their fill back here, which
 * turn into claim requests (server indices plus claim type) and progress sounds. Awake creates the
 * item list, so it must run before CreateItems or Clear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class ChallengeList : MonoBehaviour
{
	public enum EClaimType
	{
		Single,
		All,
	}

	[SerializeField]
	GameObject				m_ListItemPrefab			= null;
	[SerializeField]
	GameObject				m_FirstListItemPrefab		= null;

	[SerializeField]
	UIDraggablePanel		m_DraggablePanel			= null;
	[SerializeField]
	UIGrid					m_Grid						= null;

	[SerializeField]
	AudioPlayer				m_ProgressAudio				= null;
	[SerializeField]
	AudioPlayer				m_ProgressEndAudio			= null;
	[SerializeField]
	AudioPlayer				m_ProgressCompleteAudio		= null;

	List<ChallengeInfo>		m_Items						= null;

	GameObject				m_GridGameObject			= null;
	GameObject				m_InstantiatedFirstItem		= null;

	/// <summary>
	/// Gets the server indices to claim and whether one row or claim-all asked.
	/// </summary>
	Action<int[], EClaimType>	m_OnClaimChallengeRewards	= null;

	/// <summary>
	/// Shared by all rows: the first row to start a fill starts the loop and later starts do
	/// nothing. The first row to stop ends the loop and plays an end sound; later stops find the
	/// flag cleared.
	/// </summary>
	bool					m_IsPlayingProgressAudio	= false;
	/// <summary>
	/// Taken at CreateItems time; it enables claim-all and picks which end sound plays.
	/// </summary>
	bool					m_HaveUnclaimedRewards		= false;

	public void Initialise(Action<int[], EClaimType> a_OnClaimChallengeRewards)
	{
		m_OnClaimChallengeRewards = a_OnClaimChallengeRewards;
	}

	void Awake()
	{
		m_Items = new List<ChallengeInfo>();
		m_GridGameObject = m_Grid.gameObject;
	}

	/// <summary>
	/// The deadline is in epoch seconds UTC; null hides the deadline label. Names run item0000,
	/// item0001 and so on in creation order, with the header taking item0000 when present.
	/// </summary>
	public void CreateItems(ChallengeProgress[] a_Challenges, int? a_DeadlineUTC)
	{
		Clear();

		m_HaveUnclaimedRewards = ChallengeUtils.HasAnyUnclaimedChallengeReward(a_Challenges);

		int currentItem = 0;

		// only instantiate a ChallengeListFirstElement is it was set in the prefab
		if (m_FirstListItemPrefab != null)
		{
			m_InstantiatedFirstItem = NGUITools.AddChild(m_GridGameObject, m_FirstListItemPrefab);
			m_InstantiatedFirstItem.name = CreateSequentialItemName(ref currentItem);

			ChallengeListFirstElement firstElement = m_InstantiatedFirstItem.GetComponent<ChallengeListFirstElement>();
			if (firstElement != null)
			{
				UIEventListener.Get(firstElement.ClaimAllButton).onClick += OnClaimAllClicked;
				UICommon.SetButtonEnabled(firstElement.ClaimAllButton, m_HaveUnclaimedRewards);

				if (firstElement.DeadlineLabel != null)
				{
					firstElement.DeadlineLabel.gameObject.SetActive(a_DeadlineUTC.HasValue);
					if (a_DeadlineUTC.HasValue)
					{
						DateTime utcTime = ServerDataUtils.FromEpochTime(a_DeadlineUTC.Value);
						DateTime localTime = utcTime.ToLocalTime();
						// Uses the current culture's short date-time pattern ("g") in the user's
						// local time.
						firstElement.DeadlineLabel.localize.ReplacekeyWithString(firstElement.DeadlineTimeLabel, localTime.ToString("g", CultureInfo.CurrentCulture.DateTimeFormat));
					}
				}
			}
		}

		List<ChallengeProgress> sortedChallenges = CreateSortedChallengesList(a_Challenges);

		foreach (ChallengeProgress challenge in sortedChallenges)
		{
			GameObject newItem = NGUITools.AddChild(m_GridGameObject, m_ListItemPrefab);
			newItem.name = CreateSequentialItemName(ref currentItem);

			ChallengeInfo challengeInfo = newItem.GetComponent<ChallengeInfo>();
			challengeInfo.Initialise(challenge, OnClaimClicked, StartProgressAudio, PlayProgressCompleteAudio);
			m_Items.Add(challengeInfo);
		}

		// Lays out the new children and scrolls the panel back to its start.
		m_Grid.Reposition(false);
		m_DraggablePanel.ResetPosition();
	}

	public void OnShow()
	{
		foreach (ChallengeInfo challengeInfo in m_Items)
		{
			challengeInfo.OnShow();
		}
	}

	public void OnHide()
	{
		foreach (ChallengeInfo challengeInfo in m_Items)
		{
			challengeInfo.OnHide();
		}

		// Stops the loop even if row fills have not reached their stop callback.
		StopProgressAudio();
	}

	public void Clear()
	{
		if (m_InstantiatedFirstItem != null)
		{
			// Unparenting first takes the row out of the grid at once, since Destroy only takes
			// effect at the end of the frame.
			m_InstantiatedFirstItem.transform.parent = null;
			UnityEngine.Object.Destroy(m_InstantiatedFirstItem);
			m_InstantiatedFirstItem = null;
		}

		foreach (ChallengeInfo item in m_Items)
		{
			GameObject go = item.gameObject;
			go.transform.parent = null;
			UnityEngine.Object.Destroy(go);
		}
		m_Items.Clear();

		m_HaveUnclaimedRewards = false;
	}

	private List<ChallengeProgress> CreateSortedChallengesList(ChallengeProgress[] a_Challenges)
	{
		// sort all challenges into the following order
		// 1 - Completed
		// 2 - In Progress - first of each type - ordered by completion
		// 3 - In Progress - the rest - ordered by tier, challenge type, challenge goal
		// 4 - Claimed - ordered by tier, challenge type, challenge goal

		List<ChallengeProgress> completedChallenges = new List<ChallengeProgress>(a_Challenges.Length);
		// Any status other than Completed or Claimed counts as in progress. Since the list is
		// sorted by tier first, "first of each type" means first of each run of one type. So a
		// type that comes back in a later tier starts a new run and also goes to the top.
		List<ChallengeProgress> inProgressChallenges = new List<ChallengeProgress>();
		List<ChallengeProgress> claimedChallenges = new List<ChallengeProgress>();

		foreach (ChallengeProgress progress in a_Challenges)
		{
			EChallengeStatus status = progress.Status;
			if (status == EChallengeStatus.Completed)
			{
				completedChallenges.Add(progress);
			}
			else if (status == EChallengeStatus.Claimed)
			{
				claimedChallenges.Add(progress);
			}
			else
			{
				inProgressChallenges.Add(progress);
			}
		}

		List<ChallengeProgress> inProgressChallengesTop = new List<ChallengeProgress>();
		List<ChallengeProgress> inProgressChallengesBottom = new List<ChallengeProgress>();

		if (inProgressChallenges.Count > 0)
		{
			inProgressChallenges.Sort(CompareByTierTypeGoal);
			GameData.EChallengeType previousType = inProgressChallenges[0].m_Definition.m_Type;

			bool isFirstChallenge = true;
			foreach (ChallengeProgress challenge in inProgressChallenges)
			{
				GameData.EChallengeType challengeType = challenge.m_Definition.m_Type;

				if (isFirstChallenge || challengeType != previousType)
				{
					isFirstChallenge = false;
					previousType = challengeType;
					// the first challenge of a type is displayed at the top
					inProgressChallengesTop.Add(challenge);
				}
				else
				{
					// all challenges after the first can be displayed at the bottom
					inProgressChallengesBottom.Add(challenge);
				}
			}
		}

		inProgressChallengesTop.Sort(CompareByCompletionPercentage);
		claimedChallenges.Sort(CompareByTierTypeGoal);

		completedChallenges.AddRange(inProgressChallengesTop);
		completedChallenges.AddRange(inProgressChallengesBottom);
		completedChallenges.AddRange(claimedChallenges);

		return completedChallenges;
	}

	/// <summary>
	/// Ascending by tier, then by type enum value, then by goal, then by server index, so even
	/// identical definitions get a fixed order.
	/// </summary>
	private static int CompareByTierTypeGoal(ChallengeProgress a_Left, ChallengeProgress a_Right)
	{
		int result;
	
		GameData.ChallengeDefinition leftDef = a_Left.m_Definition;
		GameData.ChallengeDefinition rightDef = a_Right.m_Definition;

		if (leftDef.m_Tier != rightDef.m_Tier)
		{
			result = leftDef.m_Tier - rightDef.m_Tier;
		}		
		else if (leftDef.m_Type != rightDef.m_Type)
		{
			result = (int)leftDef.m_Type - (int)rightDef.m_Type;
		}
		else if (leftDef.m_Goal != rightDef.m_Goal)
		{
			result = leftDef.m_Goal - rightDef.m_Goal;
		}
		else
		{
			// as last attempt to sort (ie. if it's dead even) sort by server index
			result = a_Left.m_ServerIndex - a_Right.m_ServerIndex;
		}

		return result;
	}

	/// <summary>
	/// Uses whole-number percentages with the count clamped to 0..goal. For example, 3 of 8 and 37
	/// of 100 both give 37, so they tie and fall back to server index.
	/// </summary>
	private static int CompareByCompletionPercentage(ChallengeProgress a_Left, ChallengeProgress a_Right)
	{
		// order from biggest to smallest progress (first item is the highest percentage of completeness)
		int leftGoal = a_Left.m_Definition.m_Goal;
		int rightGoal = a_Right.m_Definition.m_Goal;

		int leftPercentage = Mathf.Clamp(a_Left.m_CurrentCompleted, 0, leftGoal) * 100 / leftGoal;
		int rightPercentage = Mathf.Clamp(a_Right.m_CurrentCompleted, 0, rightGoal) * 100 / rightGoal;

		int result;

		if (leftPercentage != rightPercentage)
		{
			result = rightPercentage - leftPercentage;
		}
		else
		{
			// as last attempt to sort (ie. if it's dead even) sort by server index
			result = a_Left.m_ServerIndex - a_Right.m_ServerIndex;
		}
		return result;
	}

	/// <summary>
	/// Uses the counter as four zero-padded digits and then advances it, e.g. 7 gives item0007 and
	/// leaves 8.
	/// </summary>
	static string CreateSequentialItemName(ref int a_CurrentItem)
	{
		string name = "item" + a_CurrentItem.ToString("D4");
		a_CurrentItem++;
		return name;
	}

	void OnClaimClicked(ChallengeInfo a_ChallengeInfo)
	{
		Utils.SafeCall(m_OnClaimChallengeRewards, new int[] { a_ChallengeInfo.Challenge.m_ServerIndex }, EClaimType.Single);
	}

	/// <summary>
	/// Collects every row still holding an unclaimed reward. The callback runs even when the array
	/// is empty.
	/// </summary>
	void OnClaimAllClicked(GameObject a_Button)
	{
		List<int> challengeIndices = new List<int>();

		foreach (ChallengeInfo challenge in m_Items)
		{
			if (challenge.Challenge.HasUnclaimedReward)
			{
				challengeIndices.Add(challenge.Challenge.m_ServerIndex);
			}
		}

		Utils.SafeCall(m_OnClaimChallengeRewards, challengeIndices.ToArray(), EClaimType.All);
	}

	private void OnValidate()
	{
	}

	void StartProgressAudio()
	{
		if (!m_IsPlayingProgressAudio)
		{
			m_ProgressAudio.Play();
			m_IsPlayingProgressAudio = true;
		}
	}

	/// <summary>
	/// Acts only while the loop is running, so each run of fills gets one end sound.
	/// </summary>
	void PlayProgressCompleteAudio()
	{
		if (m_IsPlayingProgressAudio)
		{
			StopProgressAudio();
			StartProgressEndAudio();
		}
	}

	void StopProgressAudio()
	{
		if (m_IsPlayingProgressAudio)
		{
			m_ProgressAudio.Stop();
			m_IsPlayingProgressAudio = false;
		}
	}

	/// <summary>
	/// If any reward was unclaimed when the list was built, the completion sound plays, otherwise
	/// the plain end sound.
	/// </summary>
	void StartProgressEndAudio()
	{
		if (m_HaveUnclaimedRewards)
		{
			m_ProgressCompleteAudio.Play();
		}
		else
		{
			m_ProgressEndAudio.Play();
		}
	}
}
