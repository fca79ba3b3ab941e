using System.IO;
using UnityEngine;

/// <summary>
/// Fixed settings of the downloadable content.
/// </summary>
public static class DLCConstants
{
	/// <summary>
	/// AES-128 key of the downloaded bundles. The real key is not in the game's sources; this one
	/// is zero-filled, so bundles must be encrypted with the same zero key to load.
	/// </summary>
	public static readonly byte[] CryptoKey = new byte[16];

	/// <summary>
	/// AES IV of the downloaded bundles; zero-filled like CryptoKey.
	/// </summary>
	public static readonly byte[] CryptoIV = new byte[16];

	/// <summary>
	/// Folder (ending in a separator) that the local server offers as its download address.
	/// </summary>
	public static string LocalExportedDLCPath
	{
		get { return Path.Combine(Application.persistentDataPath, "ExportedDLC") + Path.DirectorySeparatorChar; }
	}
}
