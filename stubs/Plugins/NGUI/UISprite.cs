// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A widget showing one sprite of an atlas, named by spriteName.</summary>
public class UISprite : UIWidget
{
	[SerializeField] private UIAtlas m_Atlas;
	[SerializeField] private string m_SpriteName = "";

	public UIAtlas atlas
	{
		get { return m_Atlas; }
		set { m_Atlas = value; }
	}

	public string spriteName
	{
		get { return m_SpriteName; }
		set { m_SpriteName = value; }
	}
}
