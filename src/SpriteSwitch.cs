/*
 * Toggles a UISprite between a default and an alternate sprite name and makes it pixel-perfect. A
 * call with the current state does nothing, and the state still updates when a reference is null.
 */
using UnityEngine;

public class SpriteSwitch : MonoBehaviour {

	[SerializeField]
	private UISprite m_Sprite;

	[SerializeField]
	private string m_DefaultSprite;

	[SerializeField]
	private string m_AlternateSprite;

	private bool m_IsSwitched = false;

	public void SwitchSprite(bool a_Switch)
	{
		if ( m_IsSwitched != a_Switch )
		{
			m_IsSwitched = a_Switch;

			if( m_Sprite != null && m_AlternateSprite != null && m_DefaultSprite != null )
			{
				m_Sprite.spriteName = (m_IsSwitched) ? m_AlternateSprite : m_DefaultSprite;
				m_Sprite.MakePixelPerfect();
			}
		}
	}
}
