/*
 * Pairs a fixed user ID with an avatar and re-raises the avatar's HasChanged event as the user's
 * own HasChanged event.
 */
using System;

public class BaseUser
{
	private readonly UserAvatar m_Avatar;
	private readonly string m_UserID;
	
	
	public BaseUser(string a_UserID)
	{
		m_UserID = a_UserID;
		m_Avatar = new UserAvatar();
		m_Avatar.HasChanged += RaiseHasChangedEvent;
	}
	
	public BaseUser(string a_UserID, UserAvatar a_Avatar)
	{
		m_UserID = a_UserID;
		m_Avatar = a_Avatar;
		m_Avatar.HasChanged += RaiseHasChangedEvent;
	}
	
	
    public event Action HasChanged;
	
	
	public UserAvatar Avatar { get { return m_Avatar; } }
	
	public string UserID { get { return m_UserID; } }
	
	
	/// <summary>
	/// Does nothing when no listener is subscribed; subclasses may also call it directly.
	/// </summary>
	protected void RaiseHasChangedEvent()
	{
		if (HasChanged != null)
		{
			HasChanged();
		}
	}
}
