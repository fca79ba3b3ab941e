/*
 * Each test builds its objects inside BuildScene, sets their private serialized fields through Set
 * and reads them back through Get, then drives the engine with Engine.Tick or RunUntil and checks
 * what the widgets show. Paged lists are checked for filling pages to capacity with the page
 * indicator following the page, and tabs for switching pages, buttons and title. Timed effects are
 * checked for starting clips and sounds at set times and stepping sprite-sheet frames by tick.
 */
using System;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// Paged lists, tabs and small widgets (ScrollingPagesList with ElementPage and PageIndicator, UITabControl with
/// UITabPage) and animations and effects (AnimationSequence with its sounds, SpriteAnimator, AttachObject).
/// </summary>
public class WidgetTests : UiTestBase
{
	[Fact]
	public void PagedListFillsPagesAndTheIndicatorFollowsThePage()
	{
		GameObject grid = null;
		ElementPage pagePrefab = null;
		PageIndicator indicator = null;
		UIDraggablePanel panel = null;
		BuildScene(() =>
		{
			panel = Add<UIDraggablePanel>("Panel");
			panel.gameObject.AddComponent<UIPanel>();
			grid = Add<UIGrid>("Grid", panel.gameObject).gameObject;
			grid.AddComponent<UICenterOnChild>();
			pagePrefab = Add<ElementPage>("PagePrefab");
			// With two items per page, five adds fill pages as 2, 2 and 1, so the list holds three
			// pages.
			Set(pagePrefab, "m_Capacity", 2);
			Set(pagePrefab, "m_Grid", Add<UIGrid>("Grid", pagePrefab.gameObject));
			indicator = Add<PageIndicator>("Dots");
		});
		GameObject item = new GameObject("Item");
		ScrollingPagesList list = new ScrollingPagesList(grid, pagePrefab, panel, indicator);

		GameObject created = null;
		for (int i = 0; i < 5; i++)
		{
			list.Add(item, out created);
		}
		Assert.Equal(3, list.NumPages);
		// The created item's parent is the page's inner grid, and that grid's parent is the page
		// object, which is the current page.
		Assert.Same(list.CurrentPage.gameObject, created.transform.parent.parent.gameObject);
		// Passing true opens a fourth page even though the third still has room; every page is a
		// child of the outer grid.
		list.Add(item, out created, true);
		Assert.Equal(4, list.NumPages);
		Assert.Equal(4, grid.transform.childCount);

		list.Reposition();
		Assert.Equal(4, indicator.PagesCount);
		Assert.Equal(0, indicator.ActivePage);
		list.GoToPage(2);
		Assert.Equal(2, indicator.ActivePage);
		// Page 7 is past the last page (index 3), and the indicator stays on page 2.
		list.GoToPage(7);
		Assert.Equal(2, indicator.ActivePage);

		// A drag that settles on another page raises OnPageChanged.
		int changedTo = -1;
		list.OnPageChanged += a_Page => changedTo = a_Page;
		// Recentring happens over later ticks, so the test waits for the OnPageChanged handler
		// rather than asserting at once.
		grid.GetComponent<UICenterOnChild>().RecenterOnElement(false, 1);
		RunUntil(() => changedTo >= 0);
		Assert.Equal(1, changedTo);
		Assert.Equal(1, indicator.ActivePage);

		// Clear(true) also removes the page objects, leaving the outer grid with no children.
		list.Clear(true);
		Assert.Equal(0, list.NumPages);
		Assert.Equal(0, grid.transform.childCount);
	}

	[Fact]
	public void PageDotsAreCentredAndTheIndicatorSitsOnTheActiveDot()
	{
		PageIndicator indicator = null;
		BuildScene(() => indicator = Add<PageIndicator>("Dots"));
		indicator.PagesCount = 4;
		// Four dots one unit wide, 16 apart, centred: -25.5, -8.5, 8.5, 25.5.
		float[] xs = Get<System.Collections.Generic.List<UISprite>>(indicator, "m_Sprites").ConvertAll(a_Dot => a_Dot.transform.localPosition.x).ToArray();
		// Centres sit 17 apart (16 gap plus one unit of width), so four dots span 3 × 17 = 51 and
		// the outer ones sit at ±25.5.
		Assert.Equal(new[] { -25.5f, -8.5f, 8.5f, 25.5f }, xs);
		indicator.ActivePage = 3;
		UISprite shown = Get<UISprite>(indicator, "m_Indicator");
		Assert.True(shown.gameObject.activeSelf);
		Assert.Equal(25.5f, shown.transform.localPosition.x, 3);
		// An index past the last dot is clamped to the last page, 3.
		indicator.ActivePage = 4;
		Assert.Equal(3, indicator.ActivePage);
		// With only one page there is nothing to indicate, so the indicator sprite is hidden.
		indicator.PagesCount = 1;
		Assert.False(shown.gameObject.activeSelf);
	}

	[Fact]
	public void TabsSwitchPagesButtonsAndTitle()
	{
		LogInOffline();
		LoadTexts();
		UITabControl tabs = null;
		UITabPage[] pages = null;
		UICheckbox[] buttons = null;
		UILabel title = null;
		BuildScene(() =>
		{
			tabs = Add<UITabControl>("Tabs");
			pages = new[] { Add<UITabPage>("Page0", tabs.gameObject), Add<UITabPage>("Page1", tabs.gameObject) };
			buttons = new[] { Add<UICheckbox>("Button0", tabs.gameObject), Add<UICheckbox>("Button1", tabs.gameObject) };
			title = Add<UILabel>("Title", tabs.gameObject);
			// The title's key is the one named in m_TabNameReplace; the District 1 and District 2
			// assertions show each tab fills the title with its own localized name.
			title.localize.key = "Replace_PlayerName";
			Set(tabs, "m_Tabs", pages);
			Set(tabs, "m_TabButtons", buttons);
			Set(tabs, "m_TabLabel", title);
			Set(tabs, "m_TabNameReplace", "Replace_PlayerName");
			Set(tabs, "m_TabNames", new[] { "Label_District1", "Label_District2" });
		});
		tabs.SwitchToDefaultTab();
		Assert.Equal("District 1", title.text);
		Assert.True(pages[0].gameObject.activeSelf);
		Assert.False(pages[1].gameObject.activeSelf);

		// The click reaches the checkbox through NGUI's OnClick message and switches the active
		// tab, the shown page, the title and the checked button together.
		Click(buttons[1].gameObject);
		Assert.Equal(1, tabs.ActiveTab);
		Assert.Equal("District 2", title.text);
		Assert.False(pages[0].gameObject.activeSelf);
		Assert.True(pages[1].gameObject.activeSelf);
		Assert.True(buttons[1].isChecked);
	}

	[Fact]
	public void AnimationSequencePlaysClipsOnTimeWithTheirSoundsThenReports()
	{
		AnimationSequence sequence = null;
		Animation first = null;
		Animation second = null;
		BuildScene(() =>
		{
			// The InGame sound is given a 0.5 s clip so the count of playing sounds can be checked
			// at the one-second mark.
			AudioController controller = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Sounds/GSAudioController"))).GetComponent<AudioController>();
			AudioClip sound = new AudioClip();
			Set(sound, "m_Length", 0.5f);
			controller.AudioCategories[0].AudioItems[0].subItems[0].Clip = sound;
			sequence = Add<AnimationSequence>("Explosion");
			second = Animated("Smoke", sequence.gameObject);
			first = Animated("Flash", sequence.gameObject);
			// DelayedAnimation is a non-public nested type, so its array and entries are built
			// through reflection.
			Type entry = typeof(AnimationSequence).GetNestedType("DelayedAnimation", BindingFlags.NonPublic);
			Array entries = Array.CreateInstance(entry, 2);
			// The entries are not in start order: Smoke at 1 s with a sound comes first, Flash at
			// 0 s with none second.
			entries.SetValue(Entry(entry, second, 1f, "Shield"), 0);
			entries.SetValue(Entry(entry, first, 0f, string.Empty), 1);
			Set(sequence, "m_Animations", entries);
			Set(sequence, "m_AudioPlayer", Add<AudioPlayer>("Audio", sequence.gameObject));
		});
		bool completed = false;
		sequence.OnAnimationsCompleted = () => completed = true;
		Engine.Tick();
		// After one tick only the clip timed at 0 s has started.
		Assert.True(first.isPlaying);
		Assert.False(second.isPlaying);

		RunUntil(() => second.isPlaying, 60);
		// Smoke starts near 1 s; Flash's 0.5 s clip has ended by then and Smoke's sound is the one
		// InGame sound playing.
		Assert.InRange(Time.time, 0.95f, 1.1f);
		Assert.False(first.isPlaying);
		Assert.Single(AudioController.GetPlayingAudioObjectsInCategory("InGame", false));
		Assert.False(completed);
		// Completion is reported only once the last clip, ending near 1.5 s, has finished.
		RunUntil(() => completed, 60);
		Assert.False(second.isPlaying);
	}

	private static Animation Animated(string a_Name, GameObject a_Parent)
	{
		Animation animation = Add<Animation>(a_Name, a_Parent);
		animation.clip = Clip(string.Empty, 0.5f);
		animation.playAutomatically = true;
		return animation;
	}

	private static object Entry(Type a_Type, Animation a_Animation, float a_Start, string a_Sound)
	{
		// Passing true lets Activator use a non-public constructor.
		object entry = Activator.CreateInstance(a_Type, true);
		Set(entry, "m_Animation", a_Animation);
		Set(entry, "m_StartTime", a_Start);
		Set(entry, "m_AudioItemName", a_Sound);
		return entry;
	}

	[Fact]
	public void AnAttachObjectAddedAtRunTimeAttachesItsPrefabWhenApplied()
	{
		GameObject holder = new GameObject("Holder");
		// AddComponent runs Awake, and so Apply, before the prefab can be set.
		AttachObject attach = holder.AddComponent<AttachObject>();
		// With an empty socket name, Apply parents the instance straight to the holder's
		// transform, as the assertion checks.
		attach.m_SocketName = string.Empty;
		attach.m_GameObjectPrefab = new GameObject("Effect");
		attach.Apply();
		Assert.Same(holder.transform, attach.GetGameObjectPrefabInstance().transform.parent);
	}

	[Fact]
	public void SpriteSheetStepsThroughItsFramesAndHoldsTheLast()
	{
		SpriteAnimator animator = null;
		BuildScene(() =>
		{
			animator = Add<MeshRenderer>("Sparks").gameObject.AddComponent<SpriteAnimator>();
			Set(animator, "m_Columns", 2);
			Set(animator, "m_Rows", 2);
			Set(animator, "m_FramesPerSecond", 30f);
		});
		Material material = animator.renderer.material;
		// One frame of the sheet a tick (30 a second), rows from the top.
		Engine.Tick();
		// On a 2×2 sheet each frame is 0.5 wide and tall, and rows run from the top: frames go (0,
		// 0.5), (0.5, 0.5), (0, 0), (0.5, 0).
		Assert.Equal(new Vector2(0f, 0.5f), material.mainTextureOffset);
		Engine.Tick();
		Assert.Equal(new Vector2(0.5f, 0.5f), material.mainTextureOffset);
		Engine.Tick();
		Assert.Equal(new Vector2(0f, 0f), material.mainTextureOffset);
		// Ten ticks past the fourth frame, the offset still holds the last frame.
		for (int i = 0; i < 10; i++)
		{
			Engine.Tick();
		}
		Assert.Equal(new Vector2(0.5f, 0f), material.mainTextureOffset);
	}

	[Fact]
	public void SpriteSheetThatDeactivatesAfterItsRunGoesAwayAndStartsOverWhenReused()
	{
		SpriteAnimator animator = null;
		BuildScene(() =>
		{
			animator = Add<MeshRenderer>("Explosion").gameObject.AddComponent<SpriteAnimator>();
			Set(animator, "m_Columns", 2);
			Set(animator, "m_Rows", 2);
			Set(animator, "m_FramesPerSecond", 30f);
		});
		Material material = animator.renderer.material;
		// Four frames at one a tick, then the run is over and the object goes (m_DeactivateAfterRun is on by default).
		for (int i = 0; i < 8; i++)
		{
			Engine.Tick();
		}
		// Eight ticks cover the four frames plus room for the run to end and the object to
		// deactivate.
		Assert.False(animator.gameObject.activeSelf);

		// Handed out again, as its pool does: the sheet plays from its first frame.
		animator.Enable();
		Engine.Tick();
		Assert.True(animator.gameObject.activeSelf);
		Assert.Equal(new Vector2(0f, 0.5f), material.mainTextureOffset);
	}
}
