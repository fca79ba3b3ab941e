// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>A widget showing a whole texture through its material.</summary>
public class UITexture : UIWidget
{
	[SerializeField] private Material m_Material;
	[SerializeField] private Texture m_Texture;

	/// <summary>The material; NGUI's default one (shader "Unlit/Transparent Colored") is made when none is set.</summary>
	public Material material
	{
		get
		{
			if (m_Material == null)
			{
				m_Material = new Material(Shader.Find("Unlit/Transparent Colored"));
				m_Material.mainTexture = m_Texture;
			}
			return m_Material;
		}
		set { m_Material = value; }
	}

	/// <summary>The texture shown; setting it also sets the material's texture.</summary>
	public Texture mainTexture
	{
		get
		{
			if (m_Texture == null && m_Material != null)
			{
				return m_Material.mainTexture;
			}
			return m_Texture;
		}
		set
		{
			m_Texture = value;
			if (m_Material != null)
			{
				m_Material.mainTexture = value;
			}
		}
	}

	/// <summary>Scales the widget to the texture's size in pixels.</summary>
	public override void MakePixelPerfect()
	{
		Texture tex = mainTexture;
		if (tex != null)
		{
			cachedTransform.localScale = new Vector3(tex.width, tex.height, 1f);
		}
		base.MakePixelPerfect();
	}
}
