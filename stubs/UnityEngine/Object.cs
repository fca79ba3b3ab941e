// Stand-in of the Unity engine (see README): not the engine, a plain replacement that lets the game's code run.
namespace UnityEngine
{
	public class Object
	{
	}
}
