// Stand-in of the Unity engine (see README): colliders and rigidbodies as data (shape, trigger flag, world
// bounds); nothing collides.
#pragma warning disable 0649 // serialized fields are set from data by the prefab reader
namespace UnityEngine
{
	/// <summary>A collider's flags; its bounds are a point at the transform unless the shape says more.</summary>
	public class Collider : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private bool m_IsTrigger;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger
		{
			get { return m_IsTrigger; }
			set { m_IsTrigger = value; }
		}

		/// <summary>The world-space box around the shape.</summary>
		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		/// <summary>The point of the world bounds nearest to the position (the position itself when inside).</summary>
		public Vector3 ClosestPointOnBounds(Vector3 a_Position)
		{
			Bounds box = bounds;
			Vector3 min = box.center - box.size * 0.5f;
			Vector3 max = box.center + box.size * 0.5f;
			return new Vector3(Mathf.Clamp(a_Position.x, min.x, max.x), Mathf.Clamp(a_Position.y, min.y, max.y), Mathf.Clamp(a_Position.z, min.z, max.z));
		}

		internal virtual Bounds WorldBounds()
		{
			return new Bounds(transform.position, Vector3.zero);
		}
	}

	/// <summary>A box given by its local centre and size.</summary>
	public class BoxCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private Vector3 m_Size = new Vector3(1f, 1f, 1f);

		internal override Bounds WorldBounds()
		{
			Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			for (int i = 0; i < 8; i++)
			{
				Vector3 corner = m_Center + new Vector3(m_Size.x * ((i & 1) - 0.5f), m_Size.y * (((i >> 1) & 1) - 0.5f), m_Size.z * (((i >> 2) & 1) - 0.5f));
				Vector3 p = transform.TransformPoint(corner);
				min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
				max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	/// <summary>A sphere given by its local centre and radius.</summary>
	public class SphereCollider : Collider
	{
		[SerializeField] private Vector3 m_Center;
		[SerializeField] private float m_Radius = 0.5f;

		public float radius
		{
			get { return m_Radius; }
			set { m_Radius = value; }
		}

		internal override Bounds WorldBounds()
		{
			Vector3 scale = transform.lossyScale;
			float r = m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Max(Mathf.Abs(scale.y), Mathf.Abs(scale.z)));
			return new Bounds(transform.TransformPoint(m_Center), new Vector3(2f * r, 2f * r, 2f * r));
		}
	}

	/// <summary>A body's flags; nothing is simulated.</summary>
	public class Rigidbody : Component
	{
		[SerializeField] private bool m_IsKinematic;

		public bool isKinematic
		{
			get { return m_IsKinematic; }
			set { m_IsKinematic = value; }
		}
	}
}
