// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A slider holding a value from 0 to 1; a change of value raises onValueChange.</summary>
public class UISlider : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnValueChange(float a_Value);

	public Transform thumb;
	public Direction direction = Direction.Horizontal;
	public OnValueChange onValueChange;

	[SerializeField] private float m_RawValue = 1f;

	public float sliderValue
	{
		get { return m_RawValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (val != m_RawValue)
			{
				m_RawValue = val;
				if (onValueChange != null)
				{
					onValueChange(val);
				}
			}
		}
	}
}
