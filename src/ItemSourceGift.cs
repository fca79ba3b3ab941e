/// <summary>
/// Item source for a gift that keeps the giving user's ID and name. ShowInfo first sets the label's
/// localization key to the gift notification, then replaces that text's giver placeholder with the
/// stored name.
/// </summary>
public sealed class ItemSourceGift : ItemSource
{
    readonly string m_UserID;
    readonly string m_UserName;

    public ItemSourceGift(string a_UserID, string a_UserName)
    {
        m_UserID = a_UserID;
        m_UserName = a_UserName;
    }

    public override ESourceType SourceType
    {
        get { return ESourceType.Gift; }
    }

    public string UserID
    {
        get
        {
            return m_UserID;
        }
    }

    public string UserName
    {
        get
        {
            return m_UserName;
        }
    }

    public override void ShowInfo(UILabel a_Label)
    {
        a_Label.localize.key = "Label_GiftNotification";
        a_Label.localize.ReplacekeyWithString("Replace_GiverUser", m_UserName);
    }
}
