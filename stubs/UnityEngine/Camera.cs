// Stand-in of the Unity engine (see README): a camera that renders nothing but projects with plain maths
// (perspective or orthographic, looking along its transform's forward axis, as in Unity).
namespace UnityEngine
{
	/// <summary>
	/// Viewing settings and the projections between world, viewport (0..1, z = depth along the view) and screen
	/// pixels (the camera's rect on Screen, or on its targetTexture).
	/// </summary>
	public class Camera : Behaviour
	{
		[SerializeField] private float m_FieldOfView = 60f;
		[SerializeField] private float m_NearClipPlane = 0.3f;
		[SerializeField] private float m_FarClipPlane = 1000f;
		[SerializeField] private bool m_Orthographic;
		[SerializeField] private float m_OrthographicSize = 5f;
		[SerializeField] private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] private int m_CullingMask = -1;
		[SerializeField] private RenderTexture m_TargetTexture;

		/// <summary>The first enabled camera tagged "MainCamera" on an active object, or null.</summary>
		public static Camera main
		{
			get
			{
				Object[] cameras = FindObjectsOfType(typeof(Camera));
				if (cameras != null)
				{
					foreach (Object item in cameras)
					{
						Camera camera = item as Camera;
						if (camera != null && camera.enabled && camera.gameObject.activeInHierarchy && camera.gameObject.tag == "MainCamera")
						{
							return camera;
						}
					}
				}
				return null;
			}
		}

		public bool orthographic
		{
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		/// <summary>Half the view's height in world units when orthographic.</summary>
		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		/// <summary>Width over height of the pixel rect.</summary>
		private float aspect
		{
			get { return pixelWidth / pixelHeight; }
		}

		public int cullingMask
		{
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}

		/// <summary>Where the camera draws instead of the screen.</summary>
		public RenderTexture targetTexture
		{
			get { return m_TargetTexture; }
			set { m_TargetTexture = value; }
		}

		public float pixelWidth
		{
			get { return TargetWidth * m_Rect.width; }
		}

		public float pixelHeight
		{
			get { return TargetHeight * m_Rect.height; }
		}

		private float TargetWidth
		{
			get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
		}

		private float TargetHeight
		{
			get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
		}

		/// <summary>World to camera space (OpenGL convention: the camera looks along -z).</summary>
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Quaternion rotation = transform.rotation;
				Vector3 position = transform.position;
				Vector3 right = rotation * new Vector3(1f, 0f, 0f);
				Vector3 up = rotation * new Vector3(0f, 1f, 0f);
				Vector3 back = rotation * new Vector3(0f, 0f, -1f);
				Matrix4x4 m = new Matrix4x4();
				m.m00 = right.x;
				m.m01 = right.y;
				m.m02 = right.z;
				m.m03 = -Vector3.Dot(right, position);
				m.m10 = up.x;
				m.m11 = up.y;
				m.m12 = up.z;
				m.m13 = -Vector3.Dot(up, position);
				m.m20 = back.x;
				m.m21 = back.y;
				m.m22 = back.z;
				m.m23 = -Vector3.Dot(back, position);
				m.m33 = 1f;
				return m;
			}
		}

		/// <summary>Camera space to clip space (OpenGL convention), perspective or orthographic.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				float near = m_NearClipPlane;
				float far = m_FarClipPlane;
				Matrix4x4 m = new Matrix4x4();
				if (m_Orthographic)
				{
					m.m00 = 1f / (m_OrthographicSize * aspect);
					m.m11 = 1f / m_OrthographicSize;
					m.m22 = -2f / (far - near);
					m.m23 = -(far + near) / (far - near);
					m.m33 = 1f;
				}
				else
				{
					float f = 1f / Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
					m.m00 = f / aspect;
					m.m11 = f;
					m.m22 = -(far + near) / (far - near);
					m.m23 = -2f * far * near / (far - near);
					m.m32 = -1f;
				}
				return m;
			}
		}

		/// <summary>Draws nothing: nothing is rendered here.</summary>
		public void Render()
		{
		}

		public Vector3 WorldToViewportPoint(Vector3 a_Position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (a_Position - transform.position);
			float halfHeight = HalfHeightAt(local.z);
			float halfWidth = halfHeight * aspect;
			return new Vector3(local.x / halfWidth * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 a_Position)
		{
			float halfHeight = HalfHeightAt(a_Position.z);
			float halfWidth = halfHeight * aspect;
			Vector3 local = new Vector3((a_Position.x * 2f - 1f) * halfWidth, (a_Position.y * 2f - 1f) * halfHeight, a_Position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 a_Position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(a_Position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 a_Position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(a_Position));
		}

		private Vector3 ScreenToViewportPoint(Vector3 a_Position)
		{
			return new Vector3((a_Position.x - m_Rect.x * TargetWidth) / pixelWidth, (a_Position.y - m_Rect.y * TargetHeight) / pixelHeight, a_Position.z);
		}

		private Vector3 ViewportToScreenPoint(Vector3 a_Position)
		{
			return new Vector3(a_Position.x * pixelWidth + m_Rect.x * TargetWidth, a_Position.y * pixelHeight + m_Rect.y * TargetHeight, a_Position.z);
		}

		/// <summary>The ray from the near plane through the screen point.</summary>
		public Ray ScreenPointToRay(Vector3 a_Position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(a_Position));
		}

		private Ray ViewportPointToRay(Vector3 a_Position)
		{
			Vector3 origin = ViewportToWorldPoint(new Vector3(a_Position.x, a_Position.y, m_NearClipPlane));
			Vector3 direction = m_Orthographic ? transform.rotation * new Vector3(0f, 0f, 1f) : origin - transform.position;
			return new Ray(origin, direction.normalized);
		}

		/// <summary>Half the view's height at a depth along the view.</summary>
		private float HalfHeightAt(float a_Depth)
		{
			return m_Orthographic ? m_OrthographicSize : a_Depth * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}
	}
}
