// Stand-in of the Unity engine (see README): Unity 4's shortcut properties on Component and GameObject (each is
// GetComponent of its type) and GameObject.SampleAnimation.
namespace UnityEngine
{
	public partial class Component
	{
		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}
	}

	public partial class GameObject
	{
		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Collider collider
		{
			get { return GetComponent<Collider>(); }
		}

		public Renderer renderer
		{
			get { return GetComponent<Renderer>(); }
		}

		public Light light
		{
			get { return GetComponent<Light>(); }
		}

		public Rigidbody rigidbody
		{
			get { return GetComponent<Rigidbody>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		/// <summary>Poses the object as the clip does at that time; nothing is animated here, so the pose
		/// stays as it is.</summary>
		public void SampleAnimation(AnimationClip a_Clip, float a_Time)
		{
		}
	}
}
