/*
 * On Awake, stops automatic play, sets the named clip's time to a random point within its length
 * and starts playback. Separate instances therefore begin out of step.
 */
using UnityEngine;

public sealed class AnimationOffset : MonoBehaviour
{
    public string m_ClipName = "solarflareFront01_loop01";
	
	private Animation m_Animation;
	
	void Awake () 
    {
        m_Animation = animation;
        if (m_Animation != null)
        {
		    m_Animation.playAutomatically = false;
		    AnimationState clip = m_Animation[m_ClipName];
		    if (clip != null)
		    {
			    clip.time = Random.Range(0.0f, clip.length);
		    }
		    m_Animation.Play();
        }
	}
}
