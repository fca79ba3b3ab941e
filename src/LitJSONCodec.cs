/*
 * Implements ICodec with LitJson for the single stream type application/json, converting between
 * objects and ASCII-encoded JSON bytes. The static constructor registers custom conversions with
 * LitJson's global JsonMapper the first time the class is used, so they then apply to every
 * JsonMapper call in the program.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LitJson;

public class LitJSONCodec : ICodec
{
    private static byte[] ImportBase64StringAsByteArray(string a_Base64String)
    {
        return System.Convert.FromBase64String(a_Base64String);
    }

    private static Int64 ImportInt32AsInt64(Int32 a_Int32)
    {
        return a_Int32;
    }

    private static void IntVector2JsonExport(IntVector2 a_Value, JsonWriter writer)
    {
        writer.WriteObjectStart();
        writer.WritePropertyName("x");
        writer.Write(a_Value.x);
        writer.WritePropertyName("y");
        writer.Write(a_Value.y);
        writer.WriteObjectEnd();
    }

    static LitJSONCodec()
    {
        // Base64 strings become byte arrays, JSON integers fit long fields (a purchaseTime of 42
        // reads as 42L), and IntVector2 is written as an object with x and y.
        JsonMapper.RegisterImporter<string, byte[]>(ImportBase64StringAsByteArray);
        JsonMapper.RegisterImporter<Int32, Int64>(ImportInt32AsInt64);
        JsonMapper.RegisterExporter<IntVector2>(IntVector2JsonExport);
    }

    #region ICodec implementation

    private const string StreamType = "application/json";

	public LitJSONCodec()
	{
                
	}

    public bool CanDecode(string streamType)
    {
        return streamType == StreamType;
    }

    public string CanEncodeAs(ICollection<string> acceptableStreamTypes)
    {
        // Returns null when the list is null or lacks application/json.
        if (acceptableStreamTypes != null && acceptableStreamTypes.Contains(StreamType))
        {
            return StreamType;
        }

        return null;
    }

    public string DefaultStreamType { get { return StreamType; } }

    public object Decode(byte[] data, Type a_Type)
    {
        return JsonMapper.ToObject(Encoding.ASCII.GetString(data), a_Type);
    }

    public byte[] Encode(object value, string streamType)
    {
        string json = JsonMapper.ToJson(value);
        if (json != null)
        {
            return Encoding.ASCII.GetBytes(json);
        }

        return null;
    }
    #endregion
}
