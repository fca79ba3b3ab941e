using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The client's "keychain": one record of bytes per id, kept in files under persistentDataPath,
/// apart from PlayerPrefs so that wiping those keeps the client's identity.
/// </summary>
public static class ClientStorage
{
	private const string s_FolderName = "Keychain";

	public enum ReadStatus
	{
		Succeeded,
		NotFound,
		Failed
	}

	/// <summary>
	/// Writes a_TestData under a_Key, reads it back and removes it; logs an error when the
	/// storage does not hand back the same bytes.
	/// </summary>
	public static void CheckKeychainStatus(string a_Key, byte[] a_TestData)
	{
		try
		{
			string path = GetPath(a_Key);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, a_TestData);
			bool same = a_TestData.AsSpan().SequenceEqual(File.ReadAllBytes(path));
			File.Delete(path);
			if (!same)
			{
				Debug.LogError("ClientStorage: the keychain does not hand back what was written");
			}
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Debug.LogError("ClientStorage: the keychain does not work: " + e.Message);
		}
	}

	/// <summary>
	/// On success a_Value is filled from the stored bytes; otherwise it is a new T.
	/// </summary>
	public static ReadStatus Read<T>(string a_Id, out T a_Value) where T : IByteStructure, new()
	{
		a_Value = new T();
		string path = GetPath(a_Id);
		if (!File.Exists(path))
		{
			return ReadStatus.NotFound;
		}
		try
		{
			a_Value.FromByteArray(File.ReadAllBytes(path));
			return ReadStatus.Succeeded;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Debug.LogError("ClientStorage: " + e.Message);
			a_Value = new T();
			return ReadStatus.Failed;
		}
	}

	public static bool Write<T>(string a_Id, T a_Value) where T : IByteStructure
	{
		try
		{
			string path = GetPath(a_Id);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, a_Value.ToByteArray());
			return true;
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Debug.LogError("ClientStorage: " + e.Message);
			return false;
		}
	}

	public static void Drop(string a_Id)
	{
		string path = GetPath(a_Id);
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	private static string GetPath(string a_Id)
	{
		return Path.Combine(Application.persistentDataPath, s_FolderName, a_Id + ".bin");
	}
}
