/// <summary>
/// Credit reward with a fixed Amount; its ID is credits_ followed by the amount, so 20 gives
/// credits_20.
/// </summary>
public sealed class ItemContent_Credits : ItemContent
{
    public ItemContent_Credits(int a_Amount, ItemSource a_Source = null)
        : base(a_Source)
    {
        Amount = a_Amount;
    }

    public int Amount
    {
        get;
        private set;
    }

    public override EItemType ItemType
    {
        get { return EItemType.Credits; }
    }

    public override string GetItemID()
    {
        return "credits_" + Amount.ToString();
    }
}
