using UnityEngine;

[RequireComponent(typeof(Animation))]
public class CameraShaker : MonoBehaviour {
    static CameraShaker ms_ActiveCameraShaker = null;
	public static CameraShaker ActiveCameraShaker 
	{ get { return ms_ActiveCameraShaker; } }

    Animation m_CachedAnimation;

	void Awake() {
		// The most recently awoken shaker becomes the global one.
		ms_ActiveCameraShaker = this;
		m_CachedAnimation = animation;
	}
	
	/// <summary>
	/// This is named Destroy, not OnDestroy, so Unity never calls it on its own.
	/// </summary>
	void Destroy() {
		ms_ActiveCameraShaker = null;
	}
	
	public void DoCameraShake(AnimationClip a_AnimationClip) {
		// Clips are registered under their own name the first time they are used.
		if (m_CachedAnimation.GetClip(a_AnimationClip.name) == null) { // It has not been added yet
			m_CachedAnimation.AddClip(a_AnimationClip, a_AnimationClip.name);
		}
		if (m_CachedAnimation.IsPlaying(a_AnimationClip.name)) {
			// It's playing already, so stop it, and then play the animations
			m_CachedAnimation.Stop(a_AnimationClip.name); // Stop doesn't actually resample it. so the animations are playing on something half-way
			m_CachedAnimation.Play(a_AnimationClip.name); // it doesn't start from the start pos after a stop. 
		} else {
			// needs to blend it in, it's new
			m_CachedAnimation.Blend(a_AnimationClip.name);
		}
	}
}
