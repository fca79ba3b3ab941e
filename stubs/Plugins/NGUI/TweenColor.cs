// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>Tweens the colour of the object's widget, else its renderer's material, else its light.</summary>
public class TweenColor : UITweener
{
	private Color m_From = Color.white;
	private Color m_To = Color.white;

	/// <summary>The colour of what is tweened.</summary>
	public Color color
	{
		get
		{
			UIWidget widget = GetComponent<UIWidget>();
			if (widget != null)
			{
				return widget.color;
			}
			Renderer rend = GetComponent<Renderer>();
			if (rend != null)
			{
				return rend.material.color;
			}
			Light lt = GetComponent<Light>();
			return lt != null ? lt.color : Color.black;
		}
		set
		{
			UIWidget widget = GetComponent<UIWidget>();
			Renderer rend = GetComponent<Renderer>();
			Light lt = GetComponent<Light>();
			if (widget != null)
			{
				widget.color = value;
			}
			else if (rend != null)
			{
				rend.material.color = value;
			}
			else if (lt != null)
			{
				lt.color = value;
			}
		}
	}

	/// <summary>Tweens a_Go's colour from its current one to a_Color over a_Duration seconds.</summary>
	public static TweenColor Begin(GameObject a_Go, float a_Duration, Color a_Color)
	{
		TweenColor comp = Begin<TweenColor>(a_Go, a_Duration);
		comp.m_From = comp.color;
		comp.m_To = a_Color;
		if (a_Duration <= 0f)
		{
			comp.Sample(1f, true);
			comp.enabled = false;
		}
		return comp;
	}

	protected override void OnUpdate(float a_Factor, bool a_IsFinished)
	{
		color = new Color(
			m_From.r + (m_To.r - m_From.r) * a_Factor,
			m_From.g + (m_To.g - m_From.g) * a_Factor,
			m_From.b + (m_To.b - m_From.b) * a_Factor,
			m_From.a + (m_To.a - m_From.a) * a_Factor);
	}
}
