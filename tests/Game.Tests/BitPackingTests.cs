/*
 * Checks that the packed integers keep each field in its own bits: four unit fields in a long,
 * structure fields in a uint, and one medal per mission in a long.
 */
using Xunit;

/// <summary>
/// The bit fields that the saves and the server protocol rest on.
/// </summary>
public class BitPackingTests
{
	[Fact]
	public void UnitFieldsKeepTheirOwnBits()
	{
		// Each argument is all ones for a 12- or 20-bit width; together they fill 64 bits, so the
		// long reads -1.
		long bits = UnitBitField.CreateBitField(4095, 1048575, 4095, 1048575);
		Assert.Equal(-1L, bits);
		// Writing 7 amid all-ones neighbours shows the write clears and sets only the attack
		// offset's bits.
		bits = UnitBitField.WriteAttackOffset(bits, 7);
		Assert.Equal(4095, UnitBitField.ReadUnitId(bits));
		Assert.Equal(1048575, UnitBitField.ReadUnitPoints(bits));
		Assert.Equal(7, UnitBitField.ReadAttackOffset(bits));
		Assert.Equal(1048575, UnitBitField.ReadDefenseOffset(bits));
	}

	[Fact]
	public void StructureFieldsRoundTrip()
	{
		uint bits = StructureBitField.WriteStructureIndex(StructureBitField.CreateBitField(9, 63), 200);
		Assert.Equal(9, StructureBitField.ReadStructureType(bits));
		Assert.Equal(63, StructureBitField.ReadStructureLevel(bits));
		Assert.Equal(200, StructureBitField.ReadStructureIndex(bits));
	}

	[Fact]
	public void MedalsArePackedPerMission()
	{
		long bits = MedalsBitField.WriteMedalType(0L, 3, EMedalType.Gold);
		bits = MedalsBitField.WriteMedalType(bits, 4, EMedalType.Bronze);
		Assert.Equal(EMedalType.Gold, MedalsBitField.ReadMedalType(bits, 3));
		Assert.Equal(EMedalType.Bronze, MedalsBitField.ReadMedalType(bits, 4));
		// Mission 2 was never written, so its zero bits read as Loss.
		Assert.Equal(EMedalType.Loss, MedalsBitField.ReadMedalType(bits, 2));
	}
}
