/// <summary>
/// A contract for types that write themselves to a byte array, load themselves from one, and report
/// a byte length as uint.
/// </summary>
public interface IByteStructure
{
    byte[] ToByteArray();
    void FromByteArray(byte[] a_Data);
    uint GetByteArrayLength();
}
