/*
 * Builds a paged, swipeable list of campaign missions grouped into chapter pages and reports which
 * mission is chosen. RecreateGridMissions fills a ScrollingPagesList page by page. It records each
 * mission's page index and checkbox in two dictionaries and keeps one selected mission per page in
 * m_SelectedMissions. Clicks and focusing select through SelectMissionOnPage and then raise
 * MissionSelectedEvent, while a page swipe raises it with that page's stored selection. Awake must
 * run before RecreateGridMissions or the MissionToFocusOn setter, because both use the pages list
 * it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class AvailableMissionsList : MonoBehaviour 
{
	[SerializeField] UIGrid m_CampaignList;
	[SerializeField] PageIndicator m_PageIndicator;
	[SerializeField] ElementPage m_MissionPagePrefab;
	[SerializeField] GameObject m_MissionItemPrefab;

	/// <summary>
	/// Created in Awake; its OnPageChanged event drives OnChapterSwitched.
	/// </summary>
	ScrollingPagesList m_ScrollingPagesList;

	/// <summary>
	/// Indexed by chapter page: m_Pages[i] is page i and m_SelectedMissions[i] is the mission
	/// currently selected on it.
	/// </summary>
	List<ElementPage> m_Pages;
	List<GameData.MissionDefinition> m_SelectedMissions;

	/// <summary>
	/// Kept across rebuilds so RecreateGridMissions can start chapter ordering from its page and
	/// focus it at the end.
	/// </summary>
	GameData.MissionDefinition m_MissionToFocusOn;

	Dictionary<GameData.MissionDefinition, int> m_MissionToPageIndex = new Dictionary<GameData.MissionDefinition, int>();
	Dictionary<GameData.MissionDefinition, UICheckbox> m_MissionToCheckbox = new Dictionary<GameData.MissionDefinition, UICheckbox>();	

	public event Action<GameData.MissionDefinition> MissionSelectedEvent;

	public GameData.MissionDefinition MissionToFocusOn 
	{
		set 
		{
			m_MissionToFocusOn = value;
			// If pages already exist the focus happens now; otherwise the value is only stored and
			// applied by the next RecreateGridMissions.
			if (m_ScrollingPagesList.NumPages > 0)
			{
				FocusOnMission(m_MissionToFocusOn);
			}
		}
	}

	void Awake()
	{
		UIDraggablePanel panel = GetComponentInChildren<UIDraggablePanel>();
		m_ScrollingPagesList = new ScrollingPagesList(m_CampaignList.gameObject, m_MissionPagePrefab, panel, m_PageIndicator);
		m_ScrollingPagesList.OnPageChanged += OnChapterSwitched;
	}

	public void RecreateGridMissions()
	{
		ClearGrid(true);

		List<GameData.MissionDefinition> allMissions = GameData.MissionDescriptions;

		m_Pages = new List<ElementPage>();
		m_SelectedMissions = new List<GameData.MissionDefinition>();

		Transform currentParentTransform = null;

		int currentPageIndex = 0;
		Player player = Player.Get();

		// count chapters
		int numChapters = 0;
		// One chapter per CHAPTEREND mission; this count sizes the per-chapter arrays below.
		for(int missionIter = 0; missionIter < allMissions.Count; ++missionIter)
		{
			if (allMissions[missionIter].MissionType == GameData.EMissionType.CHAPTEREND)
			{
				++numChapters;
			}
		}
		ChapterPage[] chapterPages = new ChapterPage[numChapters];
		bool[] chapterCompleted = new bool[numChapters];

		for(int missionIter = 0; missionIter < allMissions.Count; ++missionIter)
		{
			GameData.MissionDefinition missionDefinition = allMissions[missionIter];
			// Don't show PVP missions yet
			bool skipMission = false;
			// Unknown types are logged but still shown, since skipMission stays false for them.
			switch(missionDefinition.MissionType)
			{
			case GameData.EMissionType.CAMPAIGN:
			case GameData.EMissionType.CHAPTEREND:
				// show these missions
				break;
			// skip these missions
			case GameData.EMissionType.PVP:
			case GameData.EMissionType.BOSSEVENT:
			case GameData.EMissionType.TUTORIAL:
				skipMission = true;
				break;

			default:
				Debug.LogError("Invalid mission type '" + allMissions[missionIter].MissionType + "'!", this);
				break;
			}

			// only show missions player has completed and next one up
			if(!skipMission)
			{
				bool missionUnlocked = player.IsCampaignMissionUnlocked(missionDefinition);
				// Leaves the whole loop at the first locked mission that would open a new chapter,
				// so later chapters get no page; locked missions inside an already opened chapter
				// are still added, just disabled.
				if(chapterPages[currentPageIndex] == null && !missionUnlocked)
				{
					break;
				}

				EMedalType medal = player.GetCampaignMissionMedal(missionDefinition);

				GameObject spawnedObject = null;

				// The first shown mission of a chapter creates a new page and becomes that page's
				// default selection.
				if(chapterPages[currentPageIndex] == null)
				{
					m_ScrollingPagesList.Add(m_MissionItemPrefab, out spawnedObject, true);
					m_Pages.Add(m_ScrollingPagesList.CurrentPage);
					m_SelectedMissions.Add(missionDefinition);

					if(currentPageIndex >= GameData.Chapters.Length)
					{
						Debug.LogError("There are not enough chapters defined for the campaign missions!");
					}
					else
					{
						currentParentTransform = m_ScrollingPagesList.CurrentPage.transform;
						chapterPages[currentPageIndex] = m_ScrollingPagesList.CurrentPage.GetComponent<ChapterPage>();
					}
				}
				else
				{
					if(m_ScrollingPagesList.CurrentPage.IsFull)
					{
						Debug.LogError("Not enough room on this page to fit the chapter");
					}

					m_ScrollingPagesList.Add(m_MissionItemPrefab, out spawnedObject, false);
				}

				if (missionUnlocked)
				{
					// Each unlocked mission overwrites the page's selection, so it ends on the
					// last unlocked one: with A and B unlocked and C locked on a page, the page
					// selects B.
					m_SelectedMissions[m_SelectedMissions.Count - 1] = missionDefinition;
				}
				else
				{
					UICommon.SetButtonEnabled(spawnedObject, false);
				}

				UICheckbox checkBox = spawnedObject.GetComponent<UICheckbox>();
				if (checkBox != null)
				{
					// All checkboxes of one page share the page transform as their radio root.
					checkBox.radioButtonRoot = currentParentTransform;
				}

				UILabel label = spawnedObject.GetComponentInChildren<UILabel>();
				label.localize.ReplacekeyWithKey("Replace_MissionMapName", missionDefinition.LocalisedMapName);
				MedalItem medalItem = spawnedObject.GetComponent<MedalItem>();
				medalItem.SetMedal(medal);

				ElementPage currentPage = m_ScrollingPagesList.CurrentPage;

				// missionDefinition is declared inside the loop body, so each handler captures its
				// own mission.
				UIEventListener.Get(spawnedObject).onClick += ((GameObject a_Button) =>
				{
					OnMissionClicked(missionDefinition);
				});

				// Dictionary.Add throws if the same mission definition is listed twice.
				m_MissionToCheckbox.Add(missionDefinition, checkBox);
				m_MissionToPageIndex.Add(missionDefinition, currentPageIndex);

				if(currentPage != null)
				{
					if (missionDefinition.MissionType == GameData.EMissionType.CHAPTEREND)
					{
						// A chapter counts as completed when its CHAPTEREND mission is unlocked;
						// the next shown mission then opens a new page.
						chapterCompleted[currentPageIndex] = missionUnlocked;
						currentParentTransform = null;
						currentPageIndex++;
					}
				}

			}
		}

		//Put the chapters in correct order
		int startingChapterIndex = 0;
		if (m_MissionToFocusOn != null)
        {
            startingChapterIndex = m_MissionToPageIndex[m_MissionToFocusOn];
        }
        // Sets chapters outward from the focused page, alternating left and right until one side
        // runs out. With 4 chapters and start 1 the order is 1, 2, 0, 3. Entries left null by the
        // early break are skipped.
        int rightChapterIndex = startingChapterIndex + 1;
        int leftChapterIndex = startingChapterIndex;
        for (int i = 0; i < numChapters; ++i)
        {
            bool toTheRight = false;
            if (leftChapterIndex < 0)
            {
                toTheRight = true;
            }
            else
            {
                if (rightChapterIndex >= numChapters)
                {
                    toTheRight = false;
                }
                else
                {
                    toTheRight = (i % 2 != 0);
                }
            }

            int chapterIndex = 0;
            if (toTheRight)
            {
                chapterIndex = rightChapterIndex;
                ++rightChapterIndex;
            }
            else
            {
                chapterIndex = leftChapterIndex;
                --leftChapterIndex;
            }

            ChapterPage chapterPage = chapterPages[chapterIndex];
            if (chapterPage != null)
            {
                chapterPage.SetChapter(GameData.Chapters[chapterIndex], chapterCompleted[chapterIndex], false);
            }
        }

		// With a single page there is nothing to swipe to, so the hint is turned off.
		if (m_ScrollingPagesList.NumPages == 1)
		{
			ChapterPage firstChapterPage = m_ScrollingPagesList.CurrentPage.GetComponent<ChapterPage>();
			firstChapterPage.DisableSwipeToChangeHint();
		}

		m_ScrollingPagesList.Reposition();

		// Iterates a copy because SelectMissionOnPage writes into m_SelectedMissions, and setting
		// a List<T> element invalidates any enumerator over it.
		foreach (GameData.MissionDefinition selectedMission in new List<GameData.MissionDefinition>(m_SelectedMissions))
		{
			SelectMissionOnPage(selectedMission);
		}

		if (m_MissionToFocusOn != null)
		{
			FocusOnMission(m_MissionToFocusOn);
		}
	}

	private void SelectMissionOnPage(GameData.MissionDefinition a_Mission)
	{
		m_MissionToCheckbox[a_Mission].isChecked = true;

		int missionPageIndex = m_MissionToPageIndex[a_Mission];
		// Records the mission as its page's selection so swiping back to that page reports it
		// again.
		m_SelectedMissions[missionPageIndex] = a_Mission;

		ElementPage pageObject = m_Pages[missionPageIndex];
		MissionInfo missionInfo = pageObject.GetComponent<MissionInfo>();

		// Only pages carrying a MissionInfo show mission details; others just get the checkbox and
		// stored selection.
		if(missionInfo != null)
		{
			Player player = Player.Get();

			EMedalType medal = player.GetCampaignMissionMedal(a_Mission);

			missionInfo.SetMission(a_Mission, medal);
		}
	}

	private void FocusOnMission(GameData.MissionDefinition a_Mission)
	{
		// Goes to the page and then acts like a click, so listeners also receive
		// MissionSelectedEvent.
		int missionPageIndex = m_MissionToPageIndex[a_Mission];
		m_ScrollingPagesList.GoToPage(missionPageIndex);

		OnMissionClicked(a_Mission);
	}

	void ClearGrid(bool a_Reparent)
	{
		// a_Reparent is passed through to ScrollingPagesList.Clear: true when rebuilding, false
		// from OnDisable.
		m_MissionToPageIndex.Clear();
		m_MissionToCheckbox.Clear();

		if (m_ScrollingPagesList != null)
		{
			m_ScrollingPagesList.Clear(a_Reparent);
		}
	}

	void OnChapterSwitched(int a_PageIndex)
	{
		if(MissionSelectedEvent != null)
		{
			// Reports the stored selection of the page swiped to.
			MissionSelectedEvent(m_SelectedMissions[a_PageIndex]);
		}
	}

	void OnDisable()
	{
		ClearGrid(false);
	}

	void OnMissionClicked(GameData.MissionDefinition a_MissionDefinition)
	{
		// The page UI is updated before listeners are notified.
		SelectMissionOnPage(a_MissionDefinition);
		if(MissionSelectedEvent != null)
		{
			MissionSelectedEvent(a_MissionDefinition);
		}
	}
}
