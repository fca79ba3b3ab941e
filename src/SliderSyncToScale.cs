/*
 * Mirrors a UISlider onto a transform's scale: each value change goes to local X for a horizontal
 * slider, otherwise to local Y, and the other axes are kept.
 */
using UnityEngine;

public class SliderSyncToScale : MonoBehaviour
{
	[SerializeField]
	private Transform m_TargetTransform;

	[SerializeField]
	private UISlider m_Slider;

	void Awake()
	{
		m_Slider.onValueChange += OnSliderValueChanged;
	}

	void OnSliderValueChanged(float a_SliderValue)
	{
		Vector3 localScale = m_TargetTransform.localScale;

		if (m_Slider.direction == UISlider.Direction.Horizontal)
		{
			localScale.x = a_SliderValue;
		}
		else
		{
			localScale.y = a_SliderValue;
		}

		m_TargetTransform.localScale = localScale;
	}
}
