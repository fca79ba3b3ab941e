using System;
using System.Collections.Generic;

/// <summary>
/// A codec instance is responsible for encoding and decoding blobs of data
/// into objects. ICodec implementations can support multiple stream types
/// and will be selected by the consuming components on that basis.
/// </summary>
/// <remarks>
/// Codecs ought to implement error handling via ICodecErrorHandler.
/// Decoding without a design type results in the codec choosing one for
/// you. This might be a Dictionary in the case of a JSON codec or a byte array
/// for binary serialization.
/// </remarks>
public interface ICodec
{
    /// <summary>
    /// Gets a value indicating whether this <see cref="ICodec"/> can decode properly identified
    /// streams.
    /// </summary>
    bool CanDecode(string streamType);

    /// <summary>
    /// Determines if this codec can encode to the first of a prioritised list of
    /// desired encodings.
    /// </summary>
    /// <returns>The streamType of the codec if it can encode in that format; <c>null</c> otherwise.</returns>
    /// <param name="acceptableStreamTypes">An priortised list of acceptable stream types.</param>
    string CanEncodeAs(ICollection<string> acceptableStreamTypes);

    /// <summary>
    /// Gets the default type of the stream this codec can encode to.
    /// </summary>
    string DefaultStreamType { get; }

    /// <summary>
    /// Decode the specified data with respect to a particular type.
    /// </summary>
    object Decode(byte[] data, Type a_Type);

    /// <summary>
    /// Encode the specified object as a byte array in a particular format, or by using
    /// the codec's defulat strem type.
    /// </summary>
    byte[] Encode(object value, string streamType);
}
