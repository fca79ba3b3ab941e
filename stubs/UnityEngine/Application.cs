// Stand-in of the Unity engine (see README): Application: levels (built by the host's registered builders),
// paths, platform and quitting.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>The running game: level loading, persistent data folder, platform, language, quit.</summary>
	public sealed class Application
	{
		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate { get; set; }

		public static int loadedLevel
		{
			get { return Scene.s_LoadedLevel; }
		}

		public static string loadedLevelName
		{
			get { return Scene.s_LoadedLevelName; }
		}

		/// <summary>$PERSISTENT_DATA_PATH when set, else a folder in the user's local application data.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				if (OperatingSystem.IsMacOS())
				{
					return RuntimePlatform.OSXPlayer;
				}
				return RuntimePlatform.LinuxPlayer;
			}
		}

		public static SystemLanguage systemLanguage
		{
			get { return SystemLanguage.English; }
		}

		public static void LoadLevel(int index)
		{
			Scene.RequestLoad(Scene.SceneName(index), false);
		}

		public static void LoadLevel(string name)
		{
			Scene.RequestLoad(name, false);
		}

		public static AsyncOperation LoadLevelAsync(int index)
		{
			return Scene.RequestLoad(Scene.SceneName(index), false);
		}

		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			return Scene.RequestLoad(levelName, false);
		}

		public static void LoadLevelAdditive(int index)
		{
			Scene.RequestLoad(Scene.SceneName(index), true);
		}

		public static void LoadLevelAdditive(string name)
		{
			Scene.RequestLoad(name, true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(int index)
		{
			return Scene.RequestLoad(Scene.SceneName(index), true);
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			return Scene.RequestLoad(levelName, true);
		}

		/// <summary>Logs the URL (nothing is opened).</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>Sends OnApplicationQuit to every script and saves PlayerPrefs; the process goes on (the host decides).</summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			Lifecycle.Broadcast("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
	}
}
