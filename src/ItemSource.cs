/// <summary>
/// Where an item came from, gacha or gift, and how a label shows that.
/// </summary>
public abstract class ItemSource
{
    public enum ESourceType
    {
        Gacha,
        Gift
    }

    public abstract ESourceType SourceType { get; }
    public abstract void ShowInfo(UILabel a_Label);
}
