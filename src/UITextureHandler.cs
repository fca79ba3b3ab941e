using UnityEngine;

// A helper class to handle the updating of IconWrappers (UITextures) based on a its required data
public sealed class UITextureHandler
{
    /// <summary>
    /// The icon.
    /// </summary>
    private readonly UITexture m_Icon;

    /// <summary>
    /// Each handler owns a copy of the icon's material. Creating a handler for the same icon again
    /// adds another copy.
    /// </summary>
    public UITextureHandler(UITexture a_Icon)
    {
        m_Icon = a_Icon;

        // Instance the material to ensure we dont change the atlas for the other icons using the same material/atlas
        if (m_Icon != null)
        {
            m_Icon.material = new Material(m_Icon.material);
        }
    }

    /// <summary>
    /// Sets the texture.
    /// </summary>
    /// <param name="a_Texture">A texture.</param>
    public void SetTexture(Texture2D a_Texture)
    {
        // A null texture is ignored, so the previous image stays.
        if (m_Icon != null && a_Texture != null)
        {
            // Set the icon image
            m_Icon.mainTexture = a_Texture;
            if (m_Icon.panel != null)
            {
                // Getting around a unity bug
                m_Icon.panel.enabled = false;
                // Toggling the panel forces it to rebuild so the new texture shows up.
                m_Icon.panel.enabled = true;
            }
        }
    }

    /// <summary>
    /// Hide this instance.
    /// </summary>
    public void Hide()
    {
        if (m_Icon != null)
        {
            // Hide and Show only change alpha, so the widget stays enabled and in place.
            m_Icon.alpha = 0.0f;
        }
    }

    /// <summary>
    /// Show this instance.
    /// </summary>
    public void Show()
    {
        if (m_Icon != null)
        {
            m_Icon.alpha = 1.0f;
        }
    }
}
