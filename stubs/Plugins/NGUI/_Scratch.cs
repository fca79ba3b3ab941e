// Throwaway scratch: signature-only declarations of engine-rest's types that NGUI needs, deleted at the merge.
namespace UnityEngine
{
	public class Camera : Behaviour { public int cullingMask; public Ray ScreenPointToRay(Vector3 a) { return default; } public Vector3 WorldToScreenPoint(Vector3 a) { return a; } public Vector3 ScreenToWorldPoint(Vector3 a) { return a; } }
	public class Collider : Component { public bool enabled; }
	public struct RaycastHit { public Collider collider; }
	public static class Physics { public static bool Raycast(Ray a, out RaycastHit b, float c, int d) { b = default; return false; } }
	public class Shader : Object { public static Shader Find(string a) { return null; } }
	public class Material : Object { public Material(Material a) { } public Material(Shader a) { } public Color color; public Texture mainTexture; }
	public class Renderer : Component { public bool enabled; public Material material; }
	public class Light : Behaviour { public Color color; }
	public static class Screen { public static int width = 1024, height = 768; }
}
// Until src/VGLocalization/VGLocalizationManager.cs compiles (it waits for Utils, AssetManager, LoadLevelUtil).
namespace VGLocalization
{
	public class LocalizedText
	{
		public LocalizedText(string a_Key) { key = a_Key; }
		public string key;
		public bool IsChanged() { return false; }
		public void ReplaceKeyWithString(string a_Key, string a_Text) { }
		public void ReplaceKeyWithKey(string a_Key1, string a_Key2) { }
	}
}
