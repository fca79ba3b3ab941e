// Stand-in of the audio toolkit plugin (see README): its AudioController, a small replacement written from src's
// callers. It plays nothing but keeps real state: category and global volumes, the playing AudioObjects, the music.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one audio controller (from prefab "Sounds/GSAudioController"): its categories hold the audio items, and the
/// static calls play, pause and stop them by name.
/// </summary>
public class AudioController : SingletonMonoBehaviour<AudioController>
{
	public AudioCategory[] AudioCategories;

	private float m_Volume = 1.0f;
	private AudioObject m_CurrentMusic;

	/// <summary>
	/// Starts the item named a_AudioID; null (with a warning) when no item has that name.
	/// </summary>
	public static AudioObject Play(string a_AudioID)
	{
		AudioController controller = Instance;
		return controller == null ? null : controller.PlayItem(a_AudioID);
	}

	/// <summary>
	/// Starts the item named a_AudioID as the music, stopping the music playing before.
	/// </summary>
	public static AudioObject PlayMusic(string a_AudioID)
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			return null;
		}
		if (controller.m_CurrentMusic != null)
		{
			controller.m_CurrentMusic.Stop();
		}
		controller.m_CurrentMusic = controller.PlayItem(a_AudioID);
		return controller.m_CurrentMusic;
	}

	public static AudioItem GetAudioItem(string a_AudioID)
	{
		AudioController controller = Instance;
		AudioCategory category;
		return controller == null ? null : controller.FindItem(a_AudioID, out category);
	}

	/// <summary>
	/// The category's volume; 0 (with a warning) for an unknown category.
	/// </summary>
	public static float GetCategoryVolume(string a_Name)
	{
		AudioCategory category = FindCategory(a_Name);
		return category == null ? 0.0f : category.Volume;
	}

	public static void SetCategoryVolume(string a_Name, float a_Volume)
	{
		AudioCategory category = FindCategory(a_Name);
		if (category != null)
		{
			category.Volume = a_Volume;
		}
	}

	public static float GetGlobalVolume()
	{
		AudioController controller = Instance;
		return controller == null ? 0.0f : controller.m_Volume;
	}

	public static void SetGlobalVolume(float a_Volume)
	{
		AudioController controller = Instance;
		if (controller != null)
		{
			controller.m_Volume = a_Volume;
		}
	}

	/// <summary>
	/// Stops every playing AudioObject after fading out for a_FadeOut seconds.
	/// </summary>
	public static void StopAll(float a_FadeOut)
	{
		foreach (AudioObject audioObject in RegisteredComponentController.GetAllOfType<AudioObject>())
		{
			audioObject.StopAfter(a_FadeOut);
		}
	}

	/// <summary>
	/// Pauses the playing AudioObjects of the category after fading out for a_FadeOut seconds.
	/// </summary>
	public static void PauseCategory(string a_Name, float a_FadeOut)
	{
		foreach (AudioObject audioObject in GetPlayingAudioObjectsInCategory(a_Name, false))
		{
			audioObject.Pause(a_FadeOut);
		}
	}

	/// <summary>
	/// The AudioObjects of the category that are playing (and, with a_IncludePaused, those paused).
	/// </summary>
	public static AudioObject[] GetPlayingAudioObjectsInCategory(string a_Name, bool a_IncludePaused)
	{
		List<AudioObject> result = new List<AudioObject>();
		foreach (AudioObject audioObject in RegisteredComponentController.GetAllOfType<AudioObject>())
		{
			if (audioObject.Category != null && audioObject.Category.Name == a_Name &&
				(audioObject.IsPlaying() || (a_IncludePaused && audioObject.IsPaused(true))))
			{
				result.Add(audioObject);
			}
		}
		return result.ToArray();
	}

	private static AudioCategory FindCategory(string a_Name)
	{
		AudioController controller = Instance;
		if (controller == null)
		{
			return null;
		}
		foreach (AudioCategory category in controller.AudioCategories)
		{
			if (category.Name == a_Name)
			{
				return category;
			}
		}
		Debug.LogWarning("Audio category not found: " + a_Name);
		return null;
	}

	/// <summary>
	/// The item named a_AudioID and its category; null when no item has that name.
	/// </summary>
	private AudioItem FindItem(string a_AudioID, out AudioCategory a_Category)
	{
		foreach (AudioCategory category in AudioCategories)
		{
			foreach (AudioItem item in category.AudioItems)
			{
				if (item.Name == a_AudioID)
				{
					a_Category = category;
					return item;
				}
			}
		}
		a_Category = null;
		return null;
	}

	private AudioObject PlayItem(string a_AudioID)
	{
		AudioCategory category;
		AudioItem item = FindItem(a_AudioID, out category);
		if (item == null)
		{
			Debug.LogWarning("Audio item not found: " + a_AudioID);
			return null;
		}
		AudioObject audioObject = new GameObject("AudioObject " + a_AudioID).AddComponent<AudioObject>();
		audioObject.Setup(category, PickLength(item));
		return audioObject;
	}

	/// <summary>
	/// Picks the sub-item(s) to play by the item's SubItemPickMode and gives how long they last.
	/// </summary>
	private float PickLength(AudioItem a_Item)
	{
		AudioSubItem[] subItems = a_Item.subItems;
		if (subItems == null || subItems.Length == 0)
		{
			return 0.0f;
		}
		switch (a_Item.SubItemPickMode)
		{
			case AudioPickSubItemMode.AllSimultaneously:
			case AudioPickSubItemMode.TwoSimultaneously:
				float longest = 0.0f;
				foreach (AudioSubItem subItem in subItems)
				{
					longest = Mathf.Max(longest, SubItemLength(subItem));
				}
				return longest;
			case AudioPickSubItemMode.Random:
			case AudioPickSubItemMode.RandomNotSameTwice:
				a_Item.m_LastPicked = Random.Range(0, subItems.Length);
				break;
			case AudioPickSubItemMode.Disabled:
				a_Item.m_LastPicked = 0;
				break;
			default:
				a_Item.m_LastPicked = (a_Item.m_LastPicked + 1) % subItems.Length;
				break;
		}
		return SubItemLength(subItems[a_Item.m_LastPicked]);
	}

	/// <summary>
	/// A clip's length (0 without a clip), or the length of the item it names.
	/// </summary>
	private float SubItemLength(AudioSubItem a_SubItem)
	{
		if (a_SubItem.SubItemType == AudioSubItemType.Item)
		{
			AudioCategory category;
			AudioItem item = FindItem(a_SubItem.ItemModeAudioID, out category);
			return item == null ? 0.0f : PickLength(item);
		}
		return a_SubItem.Clip == null ? 0.0f : a_SubItem.Clip.length;
	}
}
