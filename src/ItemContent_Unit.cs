/// <summary>
/// Unit reward carrying slot, unit ID, unit points and attack and defense offsets. GetItemID starts
/// at level 1 and raises the level while the definition's curve value for the next level is at most
/// UnitPoints. With a curve of 100 for level 2 and 300 for level 3, 150 points on unit 7 gives
/// unit_7_2. An unknown unit ID stays at level 1.
/// </summary>
public sealed class ItemContent_Unit : ItemContent
{
    public ItemContent_Unit(int a_SlotID, int a_UnitID, int a_UnitPoints, int a_AttackOffset, int a_DefenseOffset, ItemSource a_Source = null)
        : base(a_Source)
    {
        SlotID = a_SlotID;
        UnitID = a_UnitID;
        UnitPoints = a_UnitPoints;
        AttackOffset = a_AttackOffset;
        DefenseOffset = a_DefenseOffset;
    }

    public int SlotID
    {
        get;
        private set;
    }

    public int UnitID
    {
        get;
        private set;
    }

    public int UnitPoints
    {
        get;
        private set;
    }

    public int AttackOffset
    {
        get;
        private set;
    }

    public int DefenseOffset
    {
        get;
        private set;
    }

    public override EItemType ItemType
    {
        get
        {
            return EItemType.Unit;
        }
    }

    public override string GetItemID()
    {
        int tLevel = 1;
        GameData.UnitDefinition tUnitDefinition;
        if(GameData.FindUnitDefinitionForUnitID(UnitID, out tUnitDefinition))
        {
            for(var curve=tUnitDefinition.m_UPReqCurve;curve.EvaluateToInt(tLevel+1)<=UnitPoints;tLevel++)
            {
            }
        }
        return "unit_" + UnitID.ToString() + "_" + tLevel.ToString();
    }
}
