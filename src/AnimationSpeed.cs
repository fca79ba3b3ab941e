/*
 * On Awake, sets every state in this object's Animation to the serialized speed; 2 doubles the
 * playback rate.
 */
using UnityEngine;

public class AnimationSpeed : MonoBehaviour 
{
    [SerializeField]
    private float m_AnimationSpeed = 1.0f;
	
	void Awake () 
    {
        Animation animation = this.animation;

        if (animation != null)
        {
            foreach (AnimationState anim in animation)
            {
                anim.speed = m_AnimationSpeed;
            }
        }
	}
}
