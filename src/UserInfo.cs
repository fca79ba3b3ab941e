/*
 * Displays a user's avatar and keeps it current by listening to that user's HasChanged event.
 * SetUser moves the subscription from the old user to the new one and refreshes, and OnDisable
 * unbinds by passing null. Clear hides the avatar and the user-only widgets.
 */
using System;
using UnityEngine;

public class UserInfo : MonoBehaviour
{
    [SerializeField]
    private UITexture m_Icon;
    [SerializeField]
    private UIWidget[] m_NodesToHideWhenUserNotSet;

    private UITextureHandler AvatarHandler
    {
        get
        {
            // Created on first use, so m_Icon must be assigned before the first Refresh or Clear.
            if(m_AvatarHandler == null)
            {
                m_AvatarHandler = new UITextureHandler(m_Icon);
            }
            return m_AvatarHandler;
        }
    }

    private UITextureHandler m_AvatarHandler;
    private BaseUser m_TargetPlayer;

    protected virtual void Refresh()
    {
        AvatarHandler.Show();
        // m_TargetPlayer is read without a check: SetUser refreshes only for a non-null user, and
        // the handler is detached before m_TargetPlayer changes.
        AvatarHandler.SetTexture(m_TargetPlayer.Avatar.Texture);

        if(m_NodesToHideWhenUserNotSet != null)
        {
            Array.ForEach(m_NodesToHideWhenUserNotSet, a => a.gameObject.SetActive(true));
        }
    }

    public virtual void Clear()
    {
        AvatarHandler.Hide();

        if(m_NodesToHideWhenUserNotSet != null)
        {
            Array.ForEach(m_NodesToHideWhenUserNotSet, a => a.gameObject.SetActive(false));
        }
    }

    protected void SetUser(BaseUser a_OtherPlayer)
    {
        // Passing the current user again does nothing, which keeps Refresh from being subscribed
        // twice.
        if(a_OtherPlayer != m_TargetPlayer)
        {
            if(m_TargetPlayer != null)
            {
                m_TargetPlayer.HasChanged -= Refresh;
            }

            m_TargetPlayer = a_OtherPlayer;

            // Passing null only detaches; it does not call Clear, so the last avatar stays on
            // screen.
            if(m_TargetPlayer != null)
            {
                m_TargetPlayer.HasChanged += Refresh;

                Refresh();
            }
        }
    }

    private void OnDisable()
    {
        SetUser(null);
    }
}
