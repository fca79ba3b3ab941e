using UnityEngine;

/// <summary>
/// Keeps the camera's ground view inside the base's hard bounds, and while control is allowed,
/// pulls it back toward the soft Z bounds and the current district.
/// </summary>
public class CameraBehaviourBoundsCorrection {
	const float m_MinimalHardCorrection = 0.05f; // 1/20
	const float m_MinimalSoftCorrection = 0.05f;
	const float m_MaxCorrectionSpeed    = 100;
	const float m_MinCorrectionSpeed    = 5;
	const float m_CorrectionSpeedFactor = 7.5f;

	Transform m_CameraTransform;

	bool m_SoftBoundCorrection = false;
	
	float m_WorldBoundSoftZ;
	float m_WorldBoundHardX;
	float m_WorldBoundHardZ;
	PlayerBase m_PlayerBase;
		                                                 
	public CameraBehaviourBoundsCorrection(Transform a_CameraTransform) {
		m_CameraTransform = a_CameraTransform;
	}
	
	public bool SoftBoundCorrection {
		set { m_SoftBoundCorrection = value; }
		get { return m_SoftBoundCorrection; }
	}
	
	public bool IsControlling() {
		return true;
	}
	
	// Utils
	
	static bool IsViewLargerThanBoundsZ(float a_BoundZ, Vector3 a_ProjectedCenterTop, Vector3 a_ProjectedCenterBottom, out float a_TweenCorrectionZ) { 
		a_TweenCorrectionZ = 0;
		float height = a_ProjectedCenterTop.z - a_ProjectedCenterBottom.z; // CenterTop is always bigger than or equal to CenterBottom. 
		bool viewTooLarge = (height > 2 * a_BoundZ);
		if (viewTooLarge) {
			// we want perfectly center if it's too large
			a_TweenCorrectionZ = (a_ProjectedCenterTop.z + a_ProjectedCenterBottom.z) * -0.5f;
		}
		return viewTooLarge;
	}
	
	/// <summary>
	/// Returns the negative shift that brings a top edge above a_BoundsZ back onto the bound, or 0
	/// when it is inside.
	/// </summary>
	float TopOutsideBoundsZ(float a_TopZ, float a_BoundsZ) {
		float correction = 0;
		if (a_TopZ > a_BoundsZ) {
			correction = a_BoundsZ - a_TopZ;	
		}
		return correction;
	}
	
	/// <summary>
	/// Returns the positive shift that lifts a bottom edge below -a_BoundsZ back onto the bound, or
	/// 0 when it is inside.
	/// </summary>
	float BottomOutsideBoundsZ(float a_BottomZ, float a_BoundsZ) {
		float correction = 0;
		if (a_BottomZ < -a_BoundsZ) {
			correction = -a_BoundsZ - a_BottomZ;
		}
		return correction;
	}
	
	/// <summary>
	/// Hard corrections are applied at once and zero the momentum. District and soft-Z corrections
	/// ease in at a capped speed, and only when SoftBoundCorrection is set. SetPlayerBase must have
	/// been called first.
	/// </summary>
	public bool Update(bool a_AllowControl, int a_DistrictID, ref Vector3 a_Momentum) {
		bool wasHardCorrection = false; // True if a hard bounds correction happened, false otherwise. 
		// The "center" sample is taken at 0.8 of the way up the screen, so its Z acts as the
		// view's top edge in the Z tests below.
		Vector3 center = ProjectionUtility.GetWorldGroundPosition(new Vector2(0, 0.8f));   // In Screen Space, 0 means center. +1 is top, -1 is bottom. 
		Vector3 bot = ProjectionUtility.GetWorldGroundPosition(new Vector2(0, -1.0f));
		District district = m_PlayerBase.Districts[a_DistrictID];
		
		Vector3 correctionMin = Vector3.zero;
		Vector3 correctionDistrictPivot = Vector3.zero; // when zooming in too far, we want to keep the district pivoted. 
		
		float correctionCenterZ = 0;
		float correctionSoft = 0;
		// FIRST CUT ON X
		
		if (center.x > m_PlayerBase.BaseCenter.x + m_WorldBoundHardX) {
			correctionMin.x = m_PlayerBase.BaseCenter.x + m_WorldBoundHardX - center.x;
		} else if (center.x < m_PlayerBase.BaseCenter.x - m_WorldBoundHardX) {
			correctionMin.x = m_PlayerBase.BaseCenter.x - m_WorldBoundHardX - center.x;
		}
		if (IsViewLargerThanBoundsZ(m_WorldBoundHardZ, center, bot, out correctionCenterZ)) {// view height too big, we want to be centered. 
			// Center it up - but we respect our "minimum" bounds x
			if (Mathf.Abs(correctionCenterZ) > m_MinimalHardCorrection) {
				correctionMin.z = correctionCenterZ;
			}
			// Or, use the soft correction bounds to at least pivot around the middle
			// Since X is centered, this is only important when correcting out of bounds in Z. 
			correctionDistrictPivot.x = district.CenterPosX - center.x;
		} 
		else {
			// simply keep in bounds. 
			correctionMin.z = TopOutsideBoundsZ(center.z, m_WorldBoundHardZ);
			if (correctionMin.z == 0) {
				// Top is tested first, so the bottom is only corrected when the top is already in
				// bounds.
				correctionMin.z = BottomOutsideBoundsZ(bot.z, m_WorldBoundHardZ);
			}
			wasHardCorrection = true;
		}
		
		if ( a_AllowControl ) {
			if (correctionMin.sqrMagnitude > 0) { // Hard bounds, only if needed
				a_Momentum = Vector3.zero;
				m_CameraTransform.position += correctionMin;
			}
			// Some extra checks
			if (correctionMin.z == 0) {
				// Not handling-corrections or corrections are needed to stay in base
				// x axis always in base
				if (IsViewLargerThanBoundsZ(m_WorldBoundSoftZ, center, bot, out correctionSoft)) {// view height too big, we want to be centered. 
					// Center it up - but we respect our "minimum" bounds x
					if (Mathf.Abs(correctionSoft) > m_MinimalHardCorrection) {
						correctionDistrictPivot.z = correctionSoft;
					}
				} else {
					correctionDistrictPivot.z = TopOutsideBoundsZ(center.z, m_WorldBoundSoftZ);
					if (correctionDistrictPivot.z == 0) {
						correctionDistrictPivot.z = BottomOutsideBoundsZ(bot.z, m_WorldBoundSoftZ);
					}
				}
			}
			
			// Keep in the District?
			if (correctionMin.x == 0 && correctionDistrictPivot.x == 0) // only if no other error. 
			{
				float pointSoft = district.CenterPosX + district.BoundsExtendsX;
				// Soft test
				if (center.x > pointSoft) {
					correctionDistrictPivot.x = pointSoft - center.x;
				} else {
					pointSoft = district.CenterPosX - district.BoundsExtendsX;
					if (center.x < pointSoft) {
						correctionDistrictPivot.x = pointSoft - center.x;
					}
				}
			}

			// Pull into place. 
			if (m_SoftBoundCorrection) {
				float sqrMagnitude = correctionDistrictPivot.sqrMagnitude;  // Always positive. 
				if (sqrMagnitude > 0) {
					float distance = Mathf.Sqrt(sqrMagnitude);
					// Get the speed, it's a force to get to there. 
					float speed = Mathf.Max( Mathf.Min(distance * m_CorrectionSpeedFactor, m_MaxCorrectionSpeed), m_MinCorrectionSpeed);

					// Approach the target, don't leave
					if (distance > Time.deltaTime * speed) {
						correctionDistrictPivot = correctionDistrictPivot.normalized * Time.deltaTime * speed;
					}
					// Apply
					m_CameraTransform.position += correctionDistrictPivot;
				}
			}
		}
		return wasHardCorrection;
	}
	
	public void SetPlayerBase(PlayerBase a_PlayerBase) {
		m_PlayerBase = a_PlayerBase;
		m_WorldBoundHardX = m_PlayerBase.BaseBorderHard.x;
		m_WorldBoundHardZ = m_PlayerBase.BaseBorderHard.y;
		m_WorldBoundSoftZ = m_PlayerBase.BaseBorderSoftZ;
	}
}
