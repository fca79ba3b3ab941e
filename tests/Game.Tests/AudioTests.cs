/*
 * Each test builds a scene holding the audio controller from Resources, with one shared clip on
 * every sound, then drives sources, buttons, counters and listeners and counts what plays in the
 * "InGame" category through Playing. The volume test ends the run with Engine.Reset and starts the
 * game again, so only the PlayerPrefs value carries the volume across. With 5 s clips, sounds
 * started earlier in a test are still counted as playing when later ones start.
 */
using UnityEngine;
using Xunit;

/// <summary>
/// Music and sounds through the AudioController prefab "Sounds/GSAudioController" (AudioPlayer, MusicPlayer,
/// UIButtonAudioPlayer, TickableCounter, AudioListenerChecker) and volumes set by VolumeSlider, stored in
/// PlayerPrefs "CategoryVolume" and restored by the start.
/// </summary>
public class AudioTests : UiTestBase
{
	private const string c_Sound = "Shield";
	private const string c_LoopEnd = "ShieldEnd";

	/// <summary>The game's audio controller, its sounds given clips of a_Length seconds (the prefab has no audio).</summary>
	private static AudioController LoadController(float a_Length)
	{
		AudioController controller = ((GameObject)Object.Instantiate(Resources.Load("Sounds/GSAudioController"))).GetComponent<AudioController>();
		// One clip object serves every sub-item; Set writes its private length field by name.
		AudioClip clip = new AudioClip();
		Set(clip, "m_Length", a_Length);
		foreach (AudioCategory category in controller.AudioCategories)
		{
			foreach (AudioItem item in category.AudioItems)
			{
				// Only the first sub-item of each item gets the clip.
				item.subItems[0].Clip = clip;
			}
		}
		return controller;
	}

	private static int Playing()
	{
		// Only the InGame category is counted, so music objects never enter these totals.
		return AudioController.GetPlayingAudioObjectsInCategory("InGame", false).Length;
	}

	[Fact]
	public void VolumeSliderStoresVolumesThatTheStartRestoresAndMusicFollowsTheMission()
	{
		VolumeSlider slider = null;
		UISlider uiSlider = null;
		BuildScene(() =>
		{
			LoadController(1f);
			uiSlider = Add<UISlider>("MusicSlider");
			uiSlider.thumb = new GameObject("Thumb").transform;
			uiSlider.thumb.parent = uiSlider.transform;
			slider = uiSlider.gameObject.AddComponent<VolumeSlider>();
			Set(slider, "m_SoundCategories", new[] { "Music", "InGame" });
		});
		// Nothing is stored yet, so the slider starts at full volume.
		Assert.Equal(1f, uiSlider.sliderValue);
		// One slider value sets both listed categories and the "MusicVolume" key, as the next
		// three asserts check.
		uiSlider.sliderValue = 0.25f;
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("Music"));
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("InGame"));
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicVolume"));
		// Saved before the reset so the restarted game has the stored value to read.
		PlayerPrefs.Save();

		// The next run of the app: the start restores the stored volumes and goes to the tutorial mission.
		Engine.Reset();
		StartupSceneHost.Register(null);
		Assert.NotNull(StartupSceneHost.Run(3000));
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("Music"));
		Assert.Equal(0.25f, AudioController.GetCategoryVolume("InGame"));

		AudioCategory music = System.Array.Find(AudioController.Instance.AudioCategories, a_Category => a_Category.Name == "Music");
		// The Music category's items become two 60 s items, named to match the player's two fields
		// set below.
		music.AudioItems = new[] { MusicItem("TutorialMusic"), MusicItem("GameplayMusic") };
		MusicPlayer player = Add<MusicPlayer>("Music");
		Set(player, "m_TutorialMusicName", "TutorialMusic");
		Set(player, "m_GameplayMusicName", "GameplayMusic");
		Engine.Tick();
		// One tick after the player appears, exactly one music object plays: the tutorial track.
		Assert.Single(AudioController.GetPlayingAudioObjectsInCategory("Music", false));
		Assert.Equal("AudioObject TutorialMusic", AudioController.GetPlayingAudioObjectsInCategory("Music", false)[0].name);
	}

	private static AudioItem MusicItem(string a_Name)
	{
		AudioClip clip = new AudioClip();
		Set(clip, "m_Length", 60f);
		// A single clip sub-item with picking disabled.
		return new AudioItem { Name = a_Name, SubItemPickMode = AudioPickSubItemMode.Disabled, subItems = new[] { new AudioSubItem { SubItemType = AudioSubItemType.Clip, Clip = clip } } };
	}

	[Fact]
	public void SoundsFollowTheirObjectsAndStopWithThem()
	{
		AudioPlayer source = null;
		UIButtonAudioPlayer button = null;
		BuildScene(() =>
		{
			LoadController(5f);
			source = Add<AudioPlayer>("Unit");
			source.AudioItemName = c_Sound;
			source.transform.position = new Vector3(1f, 2f, 3f);
			button = Add<UIButtonAudioPlayer>("Button");
			Set(button, "m_AudioItemName", c_LoopEnd);
		});
		Engine.Tick();
		AudioObject[] playing = AudioController.GetPlayingAudioObjectsInCategory("InGame", false);
		Assert.Single(playing);
		// The sound object sits at its source's position and follows it on each tick.
		Assert.Equal(new Vector3(1f, 2f, 3f), playing[0].transform.position);
		source.transform.position = new Vector3(4f, 5f, 6f);
		Engine.Tick();
		Assert.Equal(new Vector3(4f, 5f, 6f), playing[0].transform.position);
		source.gameObject.SetActive(false);
		// Deactivating the source stops its sound at once, with no tick between.
		Assert.Equal(0, Playing());
		// Enabled again after its start: it plays again.
		source.gameObject.SetActive(true);
		Assert.Equal(1, Playing());

		button.SendMessage("OnPress", true);
		// A press and release play the button's sound once, raising the count from 1 to 2.
		button.SendMessage("OnPress", false);
		Assert.Equal(2, Playing());
		button.enabled = false;
		// A disabled button plays nothing on a press.
		button.SendMessage("OnPress", true);
		Assert.Equal(2, Playing());
		button.enabled = true;
		button.TutorialPress();
		Assert.Equal(3, Playing());
	}

	[Fact]
	public void CountersTickWithSoundsAndOneListenerHears()
	{
		BuildScene(() => LoadController(5f));
		int stopped = 0;
		TickableCounter looping = new TickableCounter(1f, 0, c_Sound, c_LoopEnd, true, () => stopped++);
		looping.SetValue(100, false);
		Assert.Equal(1, Playing());
		// The counter covers the distance in 1 s: after 0.5 s it shows 50 of 100, and after 1.25 s
		// it is clamped at 100 and the stop callback runs once.
		Assert.Equal(50, looping.Update(0.5f));
		Assert.Equal(100, looping.Update(0.75f));
		Assert.Equal(1, stopped);
		// The loop stopped and its end sound played.
		AudioObject[] playing = AudioController.GetPlayingAudioObjectsInCategory("InGame", false);
		Assert.Equal("AudioObject " + c_LoopEnd, Assert.Single(playing).name);
		// Counting down lands on the target, and a snap calls nothing.
		looping.SetValue(10, false);
		Assert.Equal(10, looping.Update(2f));
		looping.SetValue(70, true);
		Assert.Equal(70, looping.CurrentValue);
		Assert.Equal(2, stopped);

		// Without a loop, one tick sound each update that raised the value.
		TickableCounter ticking = new TickableCounter(1f, 0, c_LoopEnd, string.Empty, false);
		ticking.SetValue(3, false);
		int before = Playing();
		// Values are whole units: 0.1 s of 3 units per second is 0.3, shown as 0 with no tick;
		// after 0.5 s it shows 1; after 1.1 s it is clamped at 3. Two updates raised the value, so
		// two sounds were added.
		Assert.Equal(0, ticking.Update(0.1f));
		Assert.Equal(before, Playing());
		Assert.Equal(1, ticking.Update(0.4f));
		Assert.Equal(3, ticking.Update(0.6f));
		Assert.Equal(before + 2, Playing());

		// Only one listener is on: the dominant one, else the other.
		SetStatic(typeof(AudioListenerChecker), "m_DominantAudioListener", null);
		SetStatic(typeof(AudioListenerChecker), "m_NondominantAudioListener", null);
		AudioListener menu = Listener("MenuCamera", false);
		Assert.True(menu.enabled);
		AudioListener game = Listener("GameCamera", true);
		Assert.True(game.enabled);
		Assert.False(menu.enabled);
		game.gameObject.SetActive(false);
		Assert.True(menu.enabled);
	}

	private static AudioListener Listener(string a_Name, bool a_Dominant)
	{
		GameObject go = new GameObject(a_Name);
		// The object stays inactive until m_Dominant is set, so the checker already has its role
		// when activation at the end enables it.
		go.SetActive(false);
		AudioListener listener = go.AddComponent<AudioListener>();
		Set(go.AddComponent<AudioListenerChecker>(), "m_Dominant", a_Dominant);
		go.SetActive(true);
		return listener;
	}

	[Fact]
	public void PlayingAgainKeepsTheNewSoundStoppable()
	{
		AudioPlayer source = null;
		BuildScene(() =>
		{
			LoadController(5f);
			source = Add<AudioPlayer>("Unit");
			source.AudioItemName = c_Sound;
		});
		Engine.Tick();
		// A second Play while the first sound still plays gives two objects; Stop then ends only
		// one of them.
		source.Play();
		Engine.Tick();
		Assert.Equal(2, Playing());
		source.Stop();
		Assert.Equal(1, Playing());
	}

	[Fact]
	public void ASnapOrAReturnToTheShownValueStopsTheTickLoop()
	{
		BuildScene(() => LoadController(5f));
		// A snap while the loop plays stops it (TickableCounter).
		TickableCounter counter = new TickableCounter(1f, 0, c_Sound, c_LoopEnd, true);
		counter.SetValue(100, false);
		Assert.Equal(50, counter.Update(0.5f));
		// Snapping to 20 mid-tick leaves the value at 20 and stops the loop without playing its
		// end sound.
		counter.SetValue(20, true);
		Assert.Equal(20, counter.Update(0.1f));
		Assert.Equal(0, Playing());

		// The player bar's pair, set back to the value it shows while ticking: it stays there and the loop stops.
		UISprite icon = Add<UISprite>("Icon");
		icon.gameObject.AddComponent<Animation>();
		icon.gameObject.AddComponent<UITweenTargetColor>();
		UILabel label = Add<UILabel>("Label");
		// The label delegate writes each shown value as text, which is what the asserts below
		// read.
		TweenTickPair pair = new TweenTickPair(icon, label, 0, 1f, c_Sound, c_LoopEnd, (a_Label, a_Value) => a_Label.text = a_Value.ToString(), new[] { "ScaleUp", "ScaleDown" });
		pair.SetValue(100, false);
		Assert.Equal(1, Playing());
		pair.Update(0.5f);
		Assert.Equal("50", label.text);
		// 50 is already shown, so the next update holds it there and the loop stops.
		pair.SetValue(50, false);
		pair.Update(0.75f);
		Assert.Equal("50", label.text);
		Assert.Equal(0, Playing());
	}
}
