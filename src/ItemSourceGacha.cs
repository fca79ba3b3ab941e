/// <summary>
/// Item source for a gacha draw that records which kind of draw produced the item. Its SourceType
/// is always Gacha, and ShowInfo leaves the label unchanged.
/// </summary>
public sealed class ItemSourceGacha : ItemSource
{
    public enum EGachaType
    {
        None,
		Daily,
		Attack,
		Purchase,
		Tutorial,
        Challenge
    }

    readonly EGachaType m_GachaType;

    public ItemSourceGacha(EGachaType a_GachaType)
    {
        m_GachaType = a_GachaType;
    }

    public override ESourceType SourceType
    {
        get { return ESourceType.Gacha; }
    }

    public EGachaType GachaType
    {
        get { return m_GachaType; }
    }

    public override void ShowInfo(UILabel a_Label)
    {
        
    }
}
