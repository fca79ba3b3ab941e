// Throwaway: minimal declarations of the engine stand-in until engine-core lands (deleted at the merge).
namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }
		public static void Destroy(Object a_Object) { }
		public static void DontDestroyOnLoad(Object a_Object) { }
		public static Object FindObjectOfType(System.Type a_Type) { return null; }
		public static bool operator ==(Object a_A, Object a_B) { return ReferenceEquals(a_A, a_B); }
		public static bool operator !=(Object a_A, Object a_B) { return !(a_A == a_B); }
		public static implicit operator bool(Object a_Object) { return a_Object != null; }
	}
	public class GameObject : Object
	{
		public GameObject(string a_Name) { }
		public T AddComponent<T>() where T : Component { return null; }
		public Transform transform { get { return null; } }
	}
	public class Component : Object
	{
		public GameObject gameObject { get { return null; } }
		public Transform transform { get { return null; } }
	}
	public class Transform : Component
	{
		public Vector3 position { get; set; }
	}
	public struct Vector3 { }
	public class Behaviour : Component { }
	public class MonoBehaviour : Behaviour { }
	public class AudioClip : Object { public float length { get { return 0; } } }
	public static class Time { public static float realtimeSinceStartup { get { return 0; } } }
	public static class Debug
	{
		public static void Log(object a_Message) { }
		public static void LogWarning(object a_Message) { }
	}
	public class SerializeField : System.Attribute { }
}
namespace UnityEngine
{
	public static class Mathf { public static float Min(float a, float b) { return a; } public static float Max(float a, float b) { return a; } }
	public static class Random { public static int Range(int a, int b) { return a; } }
}
