/// <summary>
/// Coin reward with a fixed Amount; its ID is coins_ followed by the amount, so 50 gives coins_50.
/// </summary>
public sealed class ItemContent_Coins : ItemContent
{
    public ItemContent_Coins(int a_Amount, ItemSource a_Source = null)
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
        get { return EItemType.Coins; }
    }

    public override string GetItemID()
    {
        return "coins_" + Amount.ToString();
    }
}
