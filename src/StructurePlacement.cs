/*
 * Stores a structure's placement as two unsigned integers, and these are the only values written
 * to XML. The typed properties decode and re-encode them on demand. The grid position lives in
 * m_Pos, while level, type and index are all packed into m_StructureID through StructureBitField.
 */
using System.Xml.Serialization;

public struct StructurePlacement
{
    private const uint MaxStructurePosVal = 100u;

    [XmlElement( "StructureID" )] public uint m_StructureID;
    [XmlElement( "Pos" )] public uint m_Pos;

    public StructurePlacement( uint a_StructureID, uint a_Pos )
    {
        m_StructureID = a_StructureID;
        m_Pos = a_Pos;
    }

    /// <summary>
    /// Both fields are zeroed first because a struct constructor must assign every field before
    /// calling property setters, and those setters read m_StructureID to merge in their part.
    /// </summary>
    public StructurePlacement( GameData.EStructureType a_StructureType )
    {
        this.m_StructureID = 0;
        this.m_Pos = 0;

        StructureType = a_StructureType;
        Level = 1;
    }

    [XmlIgnore]
    public IntVector2 Position
    {
        get
        {
            // Decoding reverses the setter: position (3, 7) is stored as 307, giving 307 / 100 = 3
            // and 307 % 100 = 7; the value round-trips only while both coordinates are
            // non-negative and y stays below 100.
            int x = ( int )( m_Pos / MaxStructurePosVal );
            int y = ( int )( m_Pos % MaxStructurePosVal );
            return new IntVector2( x, y );
        }
        set
        {
            m_Pos = ( uint )( value.x * MaxStructurePosVal + value.y );
        }
    }
    [XmlIgnore]
    public int Level
    {
        get { return StructureBitField.ReadStructureLevel( m_StructureID ); }
        set { m_StructureID = StructureBitField.WriteStructureLevel( m_StructureID, value ); }
    }
    [XmlIgnore]
    public GameData.EStructureType StructureType
    {
        get { return ( GameData.EStructureType )StructureBitField.ReadStructureType( m_StructureID ); }
        set { m_StructureID = StructureBitField.WriteStructureType( m_StructureID, ( int )value ); }
    }
    [XmlIgnore]
    public int Index
    {
        get { return StructureBitField.ReadStructureIndex( m_StructureID ); }
        set { m_StructureID = StructureBitField.WriteStructureIndex( m_StructureID, value ); }
    }
}
