/// <summary>
/// Fuel reward with a fixed Amount; its ID is fuel_ followed by the amount, so 5 gives fuel_5.
/// </summary>
public sealed class ItemContent_Fuel : ItemContent
{
    public ItemContent_Fuel(int a_Amount, ItemSource a_Source = null)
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
        get { return EItemType.Fuel; }
    }
    
    public override string GetItemID()
    {
        return "fuel_" + Amount.ToString();
    }
}
