// Stand-in of the Unity engine (see README): SendMessageOptions.
namespace UnityEngine
{
	/// <summary>Whether SendMessage logs an error when nothing receives it.</summary>
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
