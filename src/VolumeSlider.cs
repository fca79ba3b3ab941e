/*
 * Slider that sets the volume of one or more audio categories and saves each value to PlayerPrefs.
 * On enable it loads the first category's current volume, and releasing the bar or its thumb plays
 * an optional sound.
 */
using UnityEngine;

[RequireComponent(typeof(UISlider))]
public class VolumeSlider : MonoBehaviour
{
	[SerializeField]
	private string[] m_SoundCategories;

	[SerializeField]
	private string m_ReleaseSoundID;

	private UISlider m_Slider;

	private void Awake()
	{
		m_Slider = GetComponent<UISlider>();
		m_Slider.onValueChange = new UISlider.OnValueChange(OnSliderChanged);
		UIEventListener.Get(m_Slider.gameObject).onPress = new UIEventListener.BoolDelegate(OnSliderPressed);
		UIEventListener.Get(m_Slider.thumb.gameObject).onPress = new UIEventListener.BoolDelegate(OnSliderPressed);
	}

	private void OnEnable()
	{
		if (m_SoundCategories.Length > 0 && SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
		{
			// The slider shows the first category's volume even if the other listed categories
			// differ.
			m_Slider.sliderValue = AudioController.GetCategoryVolume(m_SoundCategories[0]);
		}
	}

	private void OnSliderChanged(float a_Val)
	{
		foreach (string category in m_SoundCategories)
		{
			AudioController.SetCategoryVolume(category, a_Val);
			// The key is the category name followed by "Volume".
			PlayerPrefs.SetFloat(category + "Volume", a_Val);
		}
	}

	private void OnSliderPressed(GameObject a_Object, bool a_Pressed)
	{
		if (!a_Pressed && !string.IsNullOrEmpty(m_ReleaseSoundID))
		{
			AudioController.Play(m_ReleaseSoundID);
		}
	}
}
