/*
 * On every enable, samples the default animation clip at time zero to restore the first-frame
 * pose.
 */
using UnityEngine;

public class ResetAnimation : MonoBehaviour
{
	void OnEnable()
	{
		var anim = animation;
		if (anim != null)
			gameObject.SampleAnimation(anim.clip, 0f);
	}
}
