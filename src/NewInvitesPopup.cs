using UnityEngine;

/// <summary>
/// OK/cancel popup announcing new ally invitations, with a second message line.
/// </summary>
public class NewInvitesPopup : OkCancelPopup
{
	[SerializeField]
	private UILabel m_Message2Label;

	/// <summary>The second message label's localisation, set after activation.</summary>
	public UILocalize GetMessage2LabelText()
	{
		return m_Message2Label.localize;
	}
}
