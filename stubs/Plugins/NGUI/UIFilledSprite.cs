// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A sprite drawn only up to fillAmount (0 to 1), from the other end when invert is set.</summary>
public class UIFilledSprite : UISprite
{
	[SerializeField] private float m_FillAmount = 1f;
	[SerializeField] private bool m_Invert;

	public float fillAmount
	{
		get { return m_FillAmount; }
		set { m_FillAmount = Mathf.Clamp01(value); }
	}

	public bool invert
	{
		get { return m_Invert; }
		set { m_Invert = value; }
	}
}
