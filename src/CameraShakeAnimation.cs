/*
 * On Start, hands its serialized clip to the active CameraShaker to play.
 */
using UnityEngine;

public class CameraShakeAnimation : MonoBehaviour
{	
	[SerializeField] AnimationClip m_CameraShakeAnimation;

	
	void Start() {
		CameraShaker cameraShaker = CameraShaker.ActiveCameraShaker;
		cameraShaker.DoCameraShake(m_CameraShakeAnimation);
	}
}
