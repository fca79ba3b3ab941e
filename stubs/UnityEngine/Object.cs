// Stand-in of the Unity engine (see README): not the engine, a plain replacement that lets the game's code run.
// LOCAL SCRATCH, NOT COMMITTED
using System;
namespace UnityEngine
{
	public class Object
	{
		public string name;
		public static implicit operator bool(Object a_C) { return !ReferenceEquals(a_C, null); }
		public static Object[] FindObjectsOfType(Type a_Type) { return null; }
		public static Object FindObjectOfType(Type a_Type) { return null; }
		public static void Destroy(Object a_O, float a_T = 0) { }
		public static void DestroyImmediate(Object a_O) { }
		public static void DontDestroyOnLoad(Object a_O) { }
		public static Object Instantiate(Object a_O) { return null; }
		public static Object Instantiate(Object a_O, Vector3 p, Quaternion q) { return null; }
		public int GetInstanceID() { return 0; }
	}
}
