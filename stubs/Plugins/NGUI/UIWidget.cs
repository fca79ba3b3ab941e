// Replaces NGUI 2.x (with the game maker's additions): a small stand-in written from its callers in src.
using UnityEngine;

/// <summary>
/// Base of NGUI's drawn elements. Keeps colour and size; draws nothing (the engine stand-in renders nothing).
/// Size is NGUI 2.x's: the transform's scale times relativeSize (one unit for sprites and textures).
/// </summary>
public abstract class UIWidget : MonoBehaviour
{
	[SerializeField] private Color m_Color = Color.white;

	private Transform m_CachedTransform;
	private UIPanel m_Panel;

	public Color color
	{
		get { return m_Color; }
		set { m_Color = value; }
	}

	public float alpha
	{
		get { return m_Color.a; }
		set
		{
			Color c = m_Color;
			c.a = value;
			m_Color = c;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (m_CachedTransform == null)
			{
				m_CachedTransform = transform;
			}
			return m_CachedTransform;
		}
	}

	/// <summary>Size before the transform's scale.</summary>
	public virtual Vector2 relativeSize
	{
		get { return Vector2.one; }
	}

	/// <summary>The first UIPanel found up the hierarchy, or null.</summary>
	public UIPanel panel
	{
		get
		{
			if (m_Panel == null)
			{
				m_Panel = NGUITools.FindInParents<UIPanel>(gameObject);
			}
			return m_Panel;
		}
	}

	/// <summary>Rounds the local position and scale to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = cachedTransform.localPosition;
		cachedTransform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		Vector3 scale = cachedTransform.localScale;
		cachedTransform.localScale = new Vector3(Mathf.Round(scale.x), Mathf.Round(scale.y), 1f);
	}

	/// <summary>Public, as callers force a refresh with it; also runs each frame.</summary>
	public virtual void Update()
	{
	}
}
