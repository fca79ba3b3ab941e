/*
 * Holds the client's persisted identity (a 12-byte ID, an RSA key and two analytics settings) and
 * packs it into a fixed-length byte array in field order: ID, key bytes, a 4-byte int, then a
 * 1-byte bool. FromByteArray reads the same layout back, so it, ToByteArray and GetByteArrayLength
 * must change together.
 */
using System;

internal class ClientData : IByteStructure
{
    public const int ClientIDSize = 12;

    public byte[]    clientID;
    public RSAKey    rsaKey;
    public int       analyticsUserID = -1;
    public bool      analyticsEnabled;

    public ClientData()
    {
        Reset();
    }

    public void Reset()
    {
        clientID = new byte[ClientIDSize];
        rsaKey = new RSAKey();
        analyticsUserID = -1;
        analyticsEnabled = false;
    }

    /// <summary>
    /// True when at least one byte is nonzero; twelve bytes of at most 255 sum to at most 3060, so
    /// the int cannot overflow.
    /// </summary>
    public bool HasClientID()
    {
        int clientIDSum = 0;
        for (int i = 0; i < clientID.Length; ++i)
        {
            clientIDSum += clientID[i];
        }
        return clientIDSum > 0;
    }

    #region ByteSerialization
    public byte[] ToByteArray()
    {
        FixedByteArrayStream byteArrayStream = new FixedByteArrayStream(new byte[GetByteArrayLength()]);
        byteArrayStream.Write(clientID);
        byteArrayStream.Write(rsaKey.ToByteArray());
        byteArrayStream.Write(BitConverter.GetBytes(analyticsUserID));
        byteArrayStream.Write(BitConverter.GetBytes(analyticsEnabled));
        return byteArrayStream.GetByteArray();
    }

    public void FromByteArray(byte[] a_ByteArray)
    {
        FixedByteArrayStream byteArrayStream = new FixedByteArrayStream(a_ByteArray);
        byteArrayStream.Read(clientID);
        byte[] rsaBuffer = new byte[rsaKey.GetByteArrayLength()];
        byteArrayStream.Read(rsaBuffer);
        rsaKey.FromByteArray(rsaBuffer);

        byte[] analyticsBuffer = new byte[4];
        // The analytics fields are read only when Read reports success, so a buffer ending right
        // after the RSA key leaves them at their current values instead of failing.
        bool wasRead = byteArrayStream.Read(analyticsBuffer);
        if (wasRead)
        {
            analyticsUserID = BitConverter.ToInt32(analyticsBuffer, 0);
        }

        byte[] isEnabledBuffer = new byte[1];
        wasRead = byteArrayStream.Read(isEnabledBuffer);
        if (wasRead)
        {
            analyticsEnabled = BitConverter.ToBoolean(isEnabledBuffer, 0);
        }

    }

    public uint GetByteArrayLength()
    {
        return (uint) clientID.Length + rsaKey.GetByteArrayLength() + 4 + 1;
    }
    #endregion
}
