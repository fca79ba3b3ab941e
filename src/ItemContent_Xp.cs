/// <summary>
/// Experience reward with a fixed Amount; its ID is xp_ followed by the amount, so 40 gives xp_40.
/// </summary>
public sealed class ItemContent_Xp : ItemContent
{
    public ItemContent_Xp(int a_Amount, ItemSource a_Source = null)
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
        get { return EItemType.Xp; }
    }

    public override string GetItemID()
    {
        return "xp_" + Amount.ToString();
    }
}
