// Stand-in of the Unity engine (see README): a fixed 1024x768 screen at 132 dpi that keeps its sleep setting.
namespace UnityEngine
{
	/// <summary>Values of Screen.sleepTimeout besides a number of seconds.</summary>
	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	/// <summary>The screen: 1024x768 pixels at 132 dots per inch.</summary>
	public static class Screen
	{
		public static int width
		{
			get { return 1024; }
		}

		public static int height
		{
			get { return 768; }
		}

		public static float dpi
		{
			get { return 132f; }
		}

		/// <summary>Seconds before the screen dims, or a SleepTimeout value.</summary>
		public static int sleepTimeout = SleepTimeout.SystemSetting;
	}
}
