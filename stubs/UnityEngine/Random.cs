// Stand-in of the Unity engine (see README): Random, a seeded generator (fixed start seed so runs repeat).
namespace UnityEngine
{
	/// <summary>Unity's static random numbers: Range(int) excludes the upper bound, Range(float) includes it.</summary>
	public sealed class Random
	{
		private static int s_Seed = 0;
		private static System.Random s_Generator = new System.Random(0);

		public static int seed
		{
			get { return s_Seed; }
			set
			{
				s_Seed = value;
				s_Generator = new System.Random(value);
			}
		}

		public static float value { get { return (float)(s_Generator.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		public static int Range(int min, int max)
		{
			if (max <= min) return min;
			return s_Generator.Next(min, max);
		}
	}
}
