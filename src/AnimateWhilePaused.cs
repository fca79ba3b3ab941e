/*
 * Keeps the object's Animation playing during a pause by advancing each state's time by the delta
 * from UpdateRealTimeDelta.
 */
using UnityEngine;

public class AnimateWhilePaused : IgnoreTimeScale {
    private Animation m_Animation;
	public AnimateWhilePaused() {
	}

	private void Awake() {
	  m_Animation = animation;
	}

	private void Update () {
	  float deltaTime = UpdateRealTimeDelta();
      if (m_Animation != null) {
	    if (PauseManager.IsPaused()) {
	      foreach (AnimationState state in m_Animation) {
		    // Scaled by the state's speed, so a state at speed 0.5 advances by half the delta.
		    state.time += deltaTime * state.speed;
		  }
	    }
	  }
	}
}
