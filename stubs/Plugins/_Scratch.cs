// Throwaway: AudioClip until the engine stand-in's part 2 (branch engine-rest) declares it; deleted at that merge.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }
	}
}
