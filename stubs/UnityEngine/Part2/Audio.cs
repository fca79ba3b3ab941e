// Stand-in of the Unity engine (see README): audio components as data; no sound is played.
namespace UnityEngine
{
	/// <summary>Hears the scene (in Unity); here it keeps whether it is enabled.</summary>
	public class AudioListener : Behaviour
	{
	}
}
