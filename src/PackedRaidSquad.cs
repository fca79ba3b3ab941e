/// <summary>
/// Packs up to four units into one long, 16 bits per unit, with unit i at bits 16i to 16i+15.
/// Within a unit, class takes bits 0–3, rarity bits 4–7 and level bits 8–15. The getters shift the
/// field down and mask it to extract these values.
/// </summary>
public class PackedRaidSquad
{
	private const int BitsForClass = 4;
	private const int BitsForRarity = 4;
	private const int BitsForLevel = 8;
	private const int BitsPerUnit = 16;

	private const long MaskForUnit = 65535L;
	private const int OffsetForClass = 0;
	private const int OffsetForRarity = 4;
	private const int OffsetForLevel = 8;

	private long m_SquadBitField;

	public PackedRaidSquad(long a_SquadBitField)
	{
		this.m_SquadBitField = a_SquadBitField;
	}

	public int GetUnitClass(int a_UnitIndex)
	{
		return (int)BitwiseHelpers.GetBitPackValueInBitRange(this.GetUnitBits(a_UnitIndex), OffsetForClass, BitsForClass);
	}

	public int GetUnitRarity(int a_UnitIndex)
	{
		int value = (int)BitwiseHelpers.GetBitPackValueInBitRange(this.GetUnitBits(a_UnitIndex), OffsetForRarity, BitsForRarity);
		// Stored rarity is one above the value returned, so a stored 1 reads back as 0.
		return value - 1;
	}

	public int GetUnitLevel(int a_UnitIndex)
	{
		return (int)BitwiseHelpers.GetBitPackValueInBitRange(this.GetUnitBits(a_UnitIndex), OffsetForLevel, BitsForLevel);
	}

	private long GetUnitBits(int a_UnitIndex)
	{
		// The shift is applied before the mask, so this gives (field >> 16·index) & 0xFFFF.
		return this.m_SquadBitField >> a_UnitIndex * BitsPerUnit & MaskForUnit;
	}

	public static PackedRaidSquad CreateDummySquad(int[] a_Classes, int[] a_Rarities, int[] a_Levels)
	{
		long squadBitField = 0L;
		// Fills units 0 to 2 only, so each array needs at least three entries.
		for (int i = 0; i < 3; i++)
		{
			long unitBits = 0L;
			unitBits = BitwiseHelpers.SetBitPackValueInBitRange(unitBits, OffsetForClass, BitsForClass, a_Classes[i]);
			unitBits = BitwiseHelpers.SetBitPackValueInBitRange(unitBits, OffsetForRarity, BitsForRarity, a_Rarities[i]);
			unitBits = BitwiseHelpers.SetBitPackValueInBitRange(unitBits, OffsetForLevel, BitsForLevel, a_Levels[i]);
			squadBitField |= unitBits << (i * BitsPerUnit & 63);
		}
		return new PackedRaidSquad(squadBitField);
	}

	/// <summary>
	/// Builds units with classes 0, 1 and 2, each with stored rarity 1 and level 1, giving the
	/// field 0x011201110110. Unit 1 reads back as class 1, rarity 0 and level 1.
	/// </summary>
	public static PackedRaidSquad CreateDummySquad()
	{
		return PackedRaidSquad.CreateDummySquad(new int[]
		{
			0,
			1,
			2
		}, new int[]
		{
			1,
			1,
			1
		}, new int[]
		{
			1,
			1,
			1
		});
	}
}
