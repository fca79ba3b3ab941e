// Stand-in of the Unity engine (see README): GameObject.CreatePrimitive and PrimitiveType. The cube is an object
// named "Cube" with a MeshFilter (an empty mesh: nothing is drawn), a BoxCollider and a MeshRenderer, as in Unity.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public partial class GameObject
	{
		/// <summary>A new object with a mesh filter, a renderer and a collider of the primitive's kind.</summary>
		public static GameObject CreatePrimitive(PrimitiveType a_Type)
		{
			GameObject go = new GameObject(a_Type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			if (a_Type == PrimitiveType.Sphere)
			{
				go.AddComponent<SphereCollider>();
			}
			else
			{
				go.AddComponent<BoxCollider>();
			}
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}
}
