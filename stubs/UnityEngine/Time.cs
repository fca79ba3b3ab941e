// Stand-in of the Unity engine (see README): Time, simulated at a fixed step so runs repeat exactly.
namespace UnityEngine
{
	/// <summary>Game time: each frame advances by 1/30 s times timeScale; realtimeSinceStartup by 1/30 s.</summary>
	public sealed class Time
	{
		internal const float c_Step = 1f / 30f;
		private static float s_TimeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get; internal set; }

		public static float smoothDeltaTime
		{
			get { return deltaTime; }
		}

		public static float timeSinceLevelLoad
		{
			get { return time - Scene.s_LevelLoadTime; }
		}

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		/// <summary>One frame's step.</summary>
		internal static void Advance()
		{
			frameCount++;
			deltaTime = c_Step * s_TimeScale;
			time += deltaTime;
			realtimeSinceStartup += c_Step;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			frameCount = 0;
			realtimeSinceStartup = 0f;
			s_TimeScale = 1f;
		}
	}
}
