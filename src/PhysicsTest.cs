using UnityEngine;

/// <summary>
/// Logs an error for each collision or trigger entry on this object.
/// </summary>
public class PhysicsTest : MonoBehaviour {
	void OnCollisionEnter(Collision col)
	{
		Debug.LogError("collision!", this);
	}
	void OnTriggerEnter(Collider other)
	{
		Debug.LogError("'trigger!", this);
	}
}
