// Stand-in of the Unity engine (see README): a mesh as data (vertices, uv, triangles, bounds) and the MeshFilter
// that holds it; nothing is drawn.
namespace UnityEngine
{
	/// <summary>Vertex data; the arrays are copied in and out, as Unity does.</summary>
	public class Mesh : Object
	{
		[SerializeField] private Vector3[] m_Vertices = new Vector3[0];
		[SerializeField] private Vector2[] m_UV = new Vector2[0];
		[SerializeField] private int[] m_Triangles = new int[0];
		[SerializeField] private Color32[] m_Colors = new Color32[0];

		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_UV.Clone(); }
			set { m_UV = (Vector2[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set { m_Triangles = (int[])value.Clone(); }
		}

		/// <summary>Vertex colours (empty when the mesh has none).</summary>
		public Color32[] colors32
		{
			get { return (Color32[])m_Colors.Clone(); }
			set { m_Colors = (Color32[])value.Clone(); }
		}

		public int vertexCount
		{
			get { return m_Vertices.Length; }
		}

		/// <summary>The box around the vertices, in the mesh's own space.</summary>
		public Bounds bounds
		{
			get
			{
				if (m_Vertices.Length == 0)
				{
					return new Bounds(Vector3.zero, Vector3.zero);
				}
				Vector3 min = m_Vertices[0];
				Vector3 max = m_Vertices[0];
				foreach (Vector3 v in m_Vertices)
				{
					min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
					max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
				}
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}

		/// <summary>A hint for frequent updates; the data is plain arrays either way.</summary>
		public void MarkDynamic()
		{
		}

		internal Mesh Copy()
		{
			Mesh copy = new Mesh();
			copy.name = name;
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_UV = (Vector2[])m_UV.Clone();
			copy.m_Triangles = (int[])m_Triangles.Clone();
			copy.m_Colors = (Color32[])m_Colors.Clone();
			return copy;
		}
	}

	/// <summary>Holds a mesh; mesh gives this filter's own copy of the shared one.</summary>
	public class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;

		private bool m_Instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				m_Instanced = false;
			}
		}

		/// <summary>On first use a copy of the shared mesh replaces it (as in Unity).</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_Instanced)
				{
					m_Mesh = m_Mesh != null ? m_Mesh.Copy() : new Mesh();
					m_Instanced = true;
				}
				return m_Mesh;
			}
		}
	}
}
