/*
 * Holds a user's avatar texture and raises HasChanged after every assignment, even when the same
 * texture is set again.
 */
using System;
using UnityEngine;

public sealed class UserAvatar
{
    private Texture2D m_Avatar;

    public Texture2D Texture
    {
        get { return m_Avatar; }

        set
        {
            m_Avatar = value;

            if (HasChanged != null)
            {
                HasChanged();
            }
        }
    }

    public event Action HasChanged;
}
