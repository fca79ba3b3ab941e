// Stand-in of the Unity engine (see README): renderers as data holders. They keep their materials and flags;
// nothing is drawn.
namespace UnityEngine
{
	/// <summary>Keeps its materials; material gives this renderer's own copy of the first one.</summary>
	public class Renderer : Component
	{
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_UseLightProbes;

		private bool m_Instanced;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool useLightProbes
		{
			get { return m_UseLightProbes; }
			set { m_UseLightProbes = value; }
		}

		/// <summary>The first material, shared with whoever else uses it.</summary>
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
				m_Instanced = false;
			}
		}

		/// <summary>This renderer's own material: on first use a copy of the shared one (a new blank one
		/// when there is none) replaces it.</summary>
		public Material material
		{
			get
			{
				if (!m_Instanced)
				{
					Material shared = sharedMaterial;
					Material own = shared != null ? new Material(shared) : new Material((Shader)null);
					if (shared != null)
					{
						own.name = shared.name + " (Instance)";
					}
					sharedMaterial = own;
					m_Instanced = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				m_Instanced = true;
			}
		}
	}

	/// <summary>Renders the MeshFilter's mesh (in Unity); here it keeps a renderer's data.</summary>
	public class MeshRenderer : Renderer
	{
	}

	/// <summary>Renders a skinned mesh (in Unity); here it keeps a renderer's data.</summary>
	public class SkinnedMeshRenderer : Renderer
	{
	}
}
