// Stand-in of the Unity engine (see README): physics queries with no simulation behind them: a ray hits nothing
// and a sphere overlaps nothing.
namespace UnityEngine
{
	/// <summary>What a ray hit; with no simulation it stays empty.</summary>
	public struct RaycastHit
	{
		public Vector3 point { get; }

		public Vector3 normal { get; }

		public float distance { get; }

		public Collider collider { get; }
	}

	/// <summary>A contact between colliders, handed to OnCollisionEnter (never raised here).</summary>
	public class Collision
	{
	}

	/// <summary>No physics is simulated: queries find nothing.</summary>
	public static class Physics
	{
		public static bool Raycast(Ray a_Ray, out RaycastHit a_HitInfo, float a_Distance, int a_LayerMask)
		{
			a_HitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 a_Origin, Vector3 a_Direction, out RaycastHit a_HitInfo, float a_Distance, int a_LayerMask)
		{
			a_HitInfo = new RaycastHit();
			return false;
		}

		public static Collider[] OverlapSphere(Vector3 a_Position, float a_Radius, int a_LayerMask)
		{
			return new Collider[0];
		}
	}
}
