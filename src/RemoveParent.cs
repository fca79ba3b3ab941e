using UnityEngine;

public class RemoveParent : MonoBehaviour 
{
	// Use this for initialization
	void Awake () 
	{
		// Detaches at spawn so the object stops following its parent's transform.
		transform.parent = null;
	}
}
