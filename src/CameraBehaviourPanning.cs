/*
 * Moves the camera by a drag or by coasting momentum after release. StartManualPanning,
 * UpdateManualPanning and StopManualPanning bracket a drag; Update then applies the manual offset
 * each frame or, after release, a decaying velocity until it falls below a threshold.
 */
using UnityEngine;

public class CameraBehaviourPanning {
	enum EPanningKind
	{
		Manual,
		Momentum,
		None
	}
	
	Transform 	m_CameraTransform;
	
	Vector3 	m_StartManualPanPosition;
	Vector3	 	m_ManualPanDistance;
	
	EPanningKind m_Panningkind = EPanningKind.None;
	
	Vector3 m_MomentumPanVelocity = Vector3.zero;
	AverageVectorTracker m_AverageVectorTracker;
	float m_BreakingFactor;
	
	
	public CameraBehaviourPanning(Transform a_CameraTransform, float a_BreakingFactor, uint a_SampleCount) {
		m_CameraTransform = a_CameraTransform;
		m_BreakingFactor = a_BreakingFactor;
		m_AverageVectorTracker = new AverageVectorTracker(a_SampleCount);
	}
	
	public Vector3 PanVelocity {
		get { return m_MomentumPanVelocity; }
		set { m_MomentumPanVelocity = value; }
	}

	public bool IsControlling() {
		return m_Panningkind == EPanningKind.Manual;
	}
	
	public void StartManualPanning(Vector3 a_WorldPosition) {
		m_Panningkind = EPanningKind.Manual;
		m_ManualPanDistance = Vector3.zero;
		m_StartManualPanPosition = a_WorldPosition;
		m_AverageVectorTracker.Reset();
	}
	
	public void UpdateManualPanning(Vector3 a_WorldPosition) {
		// Offset from the drag's starting ground point to the current one; Update adds it to the
		// camera every frame while in manual mode.
		m_ManualPanDistance = m_StartManualPanPosition - a_WorldPosition;
		m_AverageVectorTracker.Push(m_ManualPanDistance, Time.deltaTime);
	}
	
	public void StopPanning() {
		m_Panningkind = EPanningKind.None;
		m_MomentumPanVelocity = Vector3.zero;
	}
	
	const float k_PanSampleMax = 0.05f; // in seconds

	public void StopManualPanning() {
		float totalTime;
		Vector3 totalDistance;
		// Release velocity divides by at least 0.05 s, so 2 units over 0.02 s gives 40 units/s
		// rather than 100, damping short flicks.
		m_AverageVectorTracker.GetTotalsForPastPeriod(k_PanSampleMax, out totalDistance, out totalTime);
		if (totalTime > 0)
		{
			m_MomentumPanVelocity = totalDistance / Mathf.Max(totalTime, k_PanSampleMax);
		}
		else
		{
			m_MomentumPanVelocity = Vector3.zero;
		}
		if (m_MomentumPanVelocity.sqrMagnitude > 0)
		{
			m_Panningkind = EPanningKind.Momentum;
		}
		else
		{
			m_Panningkind = EPanningKind.None;
		}
	}
	
	public void Update(bool a_AllowControl) {
		if (a_AllowControl) {
			switch (m_Panningkind)
			{
			case EPanningKind.Manual:
				m_CameraTransform.position += m_ManualPanDistance;
				break;
				
			case EPanningKind.Momentum:
				// Stops when speed drops below deltaTime times the braking factor, e.g. 0.1 with
				// factor 5 at 0.02 s.
				if (m_MomentumPanVelocity.sqrMagnitude < Time.deltaTime * Time.deltaTime * m_BreakingFactor * m_BreakingFactor)
				{
					// We've essentially stopped, if we don't stop soon we might oscillate
					m_Panningkind = EPanningKind.None;
					m_MomentumPanVelocity = Vector3.zero;
				}
				else
				{
					m_CameraTransform.position += m_MomentumPanVelocity * Time.deltaTime;
					// Each frame keeps (1 - deltaTime * factor) of the velocity, 90% in that
					// example.
					m_MomentumPanVelocity -= m_MomentumPanVelocity * Time.deltaTime * m_BreakingFactor;
				}
				break;
			}
		}
		else {
			// Withheld control drops any manual pan or momentum.
			m_Panningkind = EPanningKind.None;
			m_MomentumPanVelocity = Vector3.zero;
		}
	}
}
