// Stand-in of the Unity engine (see README): the device's identity (from the machine and user names) and the
// handheld calls.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	/// <summary>Facts about the device.</summary>
	public static class SystemInfo
	{
		private static string s_DeviceUniqueIdentifier;

		/// <summary>The same on every run for one user on one machine: the SHA-1 (hex) of the machine and user
		/// names, in the form Unity gives on desktops.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_DeviceUniqueIdentifier == null)
				{
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					s_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
				}
				return s_DeviceUniqueIdentifier;
			}
		}
	}

	/// <summary>Calls for handheld devices.</summary>
	public static class Handheld
	{
		/// <summary>Drops compiled shaders; none are compiled here, so there is nothing to drop.</summary>
		public static void ClearShaderCache()
		{
		}
	}
}
