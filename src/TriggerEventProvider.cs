using System;
using UnityEngine;

/// <summary>
/// Raises OnTriggerEntered for each collider entering this object's trigger.
/// </summary>
public class TriggerEventProvider : MonoBehaviour
{
	public event Action<Collider> OnTriggerEntered;

	private void OnTriggerEnter(Collider a_Other)
	{
		if (OnTriggerEntered != null)
		{
			OnTriggerEntered(a_Other);
		}
	}
}
