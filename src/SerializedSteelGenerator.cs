using System.Xml.Serialization;

/// <summary>
/// Save form of one steel generator in a district: the structure it belongs to and the whole
/// seconds of production it holds (see DistrictData.SteelGeneratorsArray).
/// </summary>
public sealed class SerializedSteelGenerator
{
	[XmlElement("StructureId")]
	public uint m_StructureId;

	[XmlElement("SteelSeconds")]
	public int m_SteelSeconds;

	/// <summary>
	/// Parameterless constructor required by XmlSerializer.
	/// </summary>
	public SerializedSteelGenerator()
	{
	}

	public SerializedSteelGenerator(uint a_StructureId, int a_SteelSeconds)
	{
		m_StructureId = a_StructureId;
		m_SteelSeconds = a_SteelSeconds;
	}
}
