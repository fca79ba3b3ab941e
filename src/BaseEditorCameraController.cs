using System;
using UnityEngine;

/// <summary>
/// Base editor camera controller, used to define the camera behavior and how to interpret input against it.
/// Contain all the controller used to achived the desired camera behavior, when started, stopped and animated.
/// </summary>
public class BaseEditorCameraController : MonoBehaviour
{
	// View
	[SerializeField] private float m_CameraZoomHeightLow = 60.0f;
	[SerializeField] private float m_CameraZoomHeightHigh = 95.0f;
	[SerializeField] private float m_CameraZoomUnitPerSecond = 40.0f;
	[SerializeField] private float m_BreakingFactor = 2.0f;
	[SerializeField] private float m_MoveStructureScreenFractionTop = 0.15f;
	[SerializeField] private float m_MoveStructureScreenFractionBottom = 0.08f;
	[SerializeField] private float m_MoveStructureScreenFractionLeftRight = 0.05f;
	[SerializeField] private float m_MoveStructureSmoothTime = 0.2f;

	// Members:
	[SerializeField] private Transform m_CameraTransform;
	[SerializeField] private Animation m_CameraAnimation;
	[SerializeField] private InputManager m_InputManager;

	private PostRotate m_CameraPostRotate;
	private Transform m_CameraParent;
	private CameraBehaviourTrackedZooming m_CameraBehaviourZoom;
	private CameraBehaviourPanning m_CameraBehaviourPanning;
	private CameraBehaviourBoundsCorrection m_CameraBehaviourBoundsCorrection;
	private CameraBehaviourTween m_CameraBehaviourTween;
	private CameraBehaviourBoundsInView m_CameraBehaviourBoundsInView;
	private EEditorCameraMode m_Mode = EEditorCameraMode.UserControlled;
	private PlayerBase m_PlayerBase;
	private Quaternion m_DefaultRotation;
	private bool m_Zoomed;
	private bool m_IsCameraInputEnabled = true;

	// Local 
	private const uint m_SampleCount = 120;

	public bool IsCameraInputEnabled { get { return m_IsCameraInputEnabled; } set { m_IsCameraInputEnabled = value; } }
	public bool Zoomed { get { return m_Zoomed; } }

	private void Awake()
	{
		// Captured before any behaviour moves the camera, so tweens and ResetRotation return to
		// the scene setup rotation.
		m_DefaultRotation = m_CameraTransform.rotation;	// Our default desired rotation is the one setup in the scene editor
		m_CameraParent = m_CameraTransform.parent;

		m_CameraPostRotate = GetComponent<PostRotate>();
		// PostRotate stays off except during flipped animations turned on by BeginAnimationMode.
		m_CameraPostRotate.enabled = false;

		m_CameraBehaviourZoom			= new CameraBehaviourTrackedZooming( m_CameraTransform, m_CameraZoomHeightLow, m_CameraZoomHeightHigh, m_CameraZoomUnitPerSecond );
		m_CameraBehaviourPanning		= new CameraBehaviourPanning( m_CameraTransform, m_BreakingFactor, m_SampleCount );
		m_CameraBehaviourBoundsCorrection = new CameraBehaviourBoundsCorrection( m_CameraTransform );
		m_CameraBehaviourTween			= new CameraBehaviourTween( m_CameraTransform );
		m_CameraBehaviourTween.OnTweenCompleted += TweenDone;

		// create bounds in view camera with the given margins
		m_CameraBehaviourBoundsInView = new CameraBehaviourBoundsInView( m_CameraTransform,
			1.0f - m_MoveStructureScreenFractionTop, m_MoveStructureScreenFractionLeftRight, m_MoveStructureScreenFractionBottom, 1.0f - m_MoveStructureScreenFractionLeftRight, m_MoveStructureSmoothTime );

		m_Zoomed = false;
	}

	/// <summary>
	/// Runs once per frame after input; only the behaviour matching the current mode gets
	/// active=true, so modes never fight over the transform. Zoom updates before panning so a pinch
	/// in progress suppresses panning for that frame.
	/// </summary>
	public void ControllerLateUpdate( int a_StartedDistrictID, int a_SelectedDistrictID, out int a_NewSelectedDistricID )
	{
		m_CameraBehaviourBoundsInView.Update( m_IsCameraInputEnabled && m_Mode == EEditorCameraMode.BoundsInView );
		m_CameraBehaviourTween.Update( m_Mode == EEditorCameraMode.Tween );
		m_CameraBehaviourZoom.Update( m_IsCameraInputEnabled && m_Mode == EEditorCameraMode.UserControlled );

		// Panning is skipped while zoom controls the camera, so a two-finger pinch is not also
		// read as a drag.
		if ( !m_CameraBehaviourZoom.IsControlling() )
		{
			m_CameraBehaviourPanning.Update( m_IsCameraInputEnabled && m_Mode == EEditorCameraMode.UserControlled );
		}

		// Soft correction eases the camera back inside bounds only when the user has let go and
		// the camera is user controlled; during a drag or pinch the correction is not soft.
		m_CameraBehaviourBoundsCorrection.SoftBoundCorrection = m_Mode == EEditorCameraMode.UserControlled && !m_CameraBehaviourPanning.IsControlling() && !m_CameraBehaviourZoom.IsControlling();

		Vector3 panVelocity = m_CameraBehaviourPanning.PanVelocity;
		// Bounds correction may damp or zero the pan velocity, so it is copied out, corrected and
		// written back before panning uses it next frame.
		m_Zoomed = m_CameraBehaviourBoundsCorrection.Update( m_IsCameraInputEnabled, a_SelectedDistrictID, ref panVelocity );
		m_CameraBehaviourPanning.PanVelocity = panVelocity;

		if ( m_Mode == EEditorCameraMode.UserControlled )
		{
			// Selection can only step one district per frame from the started district, and only
			// in user control; tweens and animations keep the current selection.
			a_NewSelectedDistricID = FindNewDistrictID( m_CameraTransform.position.x, m_PlayerBase.Districts, a_StartedDistrictID, m_PlayerBase.NextDistrictOffset );
		}
		else
		{
			a_NewSelectedDistricID = a_SelectedDistrictID;
		}
	}

	public bool IsUserControlling()
	{
		return m_CameraBehaviourZoom.IsControlling() || m_CameraBehaviourPanning.IsControlling();
	}

	public void SetPlayerBase( PlayerBase a_PlayerBase )
	{
		m_PlayerBase = a_PlayerBase;
		m_CameraBehaviourBoundsCorrection.SetPlayerBase( m_PlayerBase );
	}

	/// <summary>
	/// start an instantaneous tween on the camera to move the camera right on the given position using the default rotation and maximum zoom.
	/// </summary>
	/// <param name="a_Position">desired target position</param>
	public void SetLookAt( Vector3 a_Position )
	{
		SetLookAt( a_Position, 1.0f );
	}

	public void SetDefaultRotation( Quaternion a_Rotation )
	{
		m_DefaultRotation = a_Rotation;
	}

	public void ResetRotation()
	{
		m_CameraTransform.rotation = m_DefaultRotation;
	}

	/// <summary>
	/// start an instantaneous tween on the camera to move the camera right on the given position using the default rotation and a desired height between the default height and 
	/// maximum zoom height.
	/// </summary>
	/// <param name="a_Position">desired target position</param>
	/// <param name="a_ZoomLevel">value between 0(default) and 1(maximum zoom) that define the desired height.</param>
	public void SetLookAt( Vector3 a_Position, float a_ZoomLevel )
	{
		// ensure no other camera movements will interfere.
		StopPanning();
		// Zoom level 0 gives the high height (95) and 1 the low height (60); 0.5 gives 77.5.
		m_CameraBehaviourTween.MoveTo( a_Position, m_DefaultRotation, Mathf.Lerp( m_CameraZoomHeightHigh, m_CameraZoomHeightLow, a_ZoomLevel ) );
	}

	/// <summary>
	/// start a tween to move the camera center to the given position using the default rotation.
	/// </summary>
	/// <param name="a_Position">desired new camera center.</param>
	/// <param name="a_Zoom">indicate if we want the camera to zoom-out or remains with our current zoom.</param>
	public void TweenToLookAt( Vector3 a_Position, bool a_Zoom = true, Action a_Callback = null )
	{
		// With a_Zoom the target height is the high, zoomed-out height; otherwise the current
		// height is kept.
		m_CameraBehaviourTween.TweenTo( a_Position, m_DefaultRotation, (a_Zoom ? m_CameraZoomHeightHigh : m_CameraTransform.position.y), a_Callback );
		m_Mode = EEditorCameraMode.Tween;
	}

	public void TweenTo( Vector3 a_Position, Action a_Callback = null )
	{
		m_CameraBehaviourTween.TweenTo( a_Position, a_Callback );
		m_Mode = EEditorCameraMode.Tween;
	}


	private void TweenDone()
	{
		m_Mode = EEditorCameraMode.UserControlled;
	}

	private void InterruptTween()
	{
		m_CameraBehaviourTween.CancelTween();
		m_Mode = EEditorCameraMode.UserControlled;
	}

	public void StartManualPanning( Vector3 a_WorldPosition )
	{
		if ( IsCameraInputEnabled )
		{
			// User panning takes priority over a running tween; the tween is cancelled and control
			// returns to the user.
			InterruptTween();
			m_CameraBehaviourPanning.StartManualPanning( a_WorldPosition );
		}
	}

	public void UpdateManualPanning( Vector3 a_WorldPosition )
	{
		m_CameraBehaviourPanning.UpdateManualPanning( a_WorldPosition );
	}

	public void StopManualPanning()
	{
		m_CameraBehaviourPanning.StopManualPanning();
	}

	public void StopPanning()
	{
		m_CameraBehaviourPanning.StopPanning();
	}

	public void ZoomStart( Vector3 a_Position1, Vector3 a_Position2 )
	{
		// The tween is cancelled only when the zoom behaviour accepted the start.
		if ( m_CameraBehaviourZoom.ZoomStart( a_Position1, a_Position2 ) )
		{
			InterruptTween();
		}
	}

	public void ZoomUpdate( Vector3 a_Position1, Vector3 a_Position2 )
	{
		// A pinch update that arrives without a start begins the zoom instead, so the first update
		// frame is not lost.
		if ( !m_CameraBehaviourZoom.IsZooming() )
		{
			ZoomStart( a_Position1, a_Position2 );
		}
		else
		{
			m_CameraBehaviourZoom.ZoomUpdate( a_Position1, a_Position2 );
		}
	}

	public void ZoomStop()
	{
		m_CameraBehaviourZoom.ZoomStop();
	}

	public Vector3 GetCameraLookAtGroundPosition()
	{ 
		return ProjectionUtility.GetWorldGroundPosition( Vector2.zero );
	}

	/// <summary>
	/// Move the camera to keep the bounds in view using a slow progressive move.
	/// </summary>
	/// <param name="a_BoundsCenter">center of the bounds in world space.</param>
	/// <param name="a_BoundsExtends">extends of the box defining the bounds</param>
	public void KeepBoundsInView( Vector3 a_BoundsCenter, Vector3 a_BoundsExtends )
	{
		m_Mode = EEditorCameraMode.BoundsInView;
		m_CameraBehaviourBoundsInView.SetBounds( a_BoundsCenter, a_BoundsExtends );
	}

	public void ClearBoundsInView()
	{
		m_Mode = EEditorCameraMode.UserControlled;
	}

	public void BeginAnimationMode()
	{
		BeginAnimationMode( false );
	}

	public void BeginAnimationMode( bool a_IsFlippedAnimation )
	{
		m_Mode = EEditorCameraMode.Animation;
		m_CameraPostRotate.enabled = a_IsFlippedAnimation;
	}

	public void EndAnimationMode()
	{
		m_CameraAnimation.Stop();
		m_CameraPostRotate.enabled = false;
		m_Mode = EEditorCameraMode.UserControlled;
	}

	/// <summary>
	/// Play the given animation one the camera. The animation move is not counted by our different behaviour controllers.
	/// However, we have no mechanism to prevent the move to put us out of the acceptable bounds.
	/// </summary>
	/// <param name="a_AnimationClip">animationClip we want to play on the camera.</param>
	/// <param name="a_AnimationOffset">Base position where the animation should be played. Define the initial camera position.</param>
	public void PlayAnimationOnCamera( AnimationClip a_AnimationClip, Vector3 a_AnimationOffset )
	{
		// The clip animates the camera relative to its parent, so placing the parent sets where
		// the whole animation plays.
		m_CameraParent.position = a_AnimationOffset;
		// Clips are added once by name; a second clip with the same name reuses the first one
		// registered.
		if ( m_CameraAnimation.GetClip( a_AnimationClip.name ) == null )
		{
			m_CameraAnimation.AddClip( a_AnimationClip, a_AnimationClip.name );
		}

		// ClampForever holds the last frame until EndAnimationMode stops the animation.
		m_CameraAnimation[ a_AnimationClip.name ].wrapMode = WrapMode.ClampForever;
		m_CameraAnimation.Play( a_AnimationClip.name, PlayMode.StopAll );
	}

	public void SetTranslationRotation( TranslationRotation a_TranslationRotation )
	{
		m_CameraTransform.position = a_TranslationRotation.Position;
		m_CameraTransform.rotation = a_TranslationRotation.Rotation;
	}

	/// <summary>
	/// Remove the wrong rotation left by the fake isometric camera. It is usually done during the outgame when moving from ortho <=> perspective camera
	/// </summary>
	public void CorrectCameraRotation()
	{
		// There is a none zero rotation on Z and Y axis.
		Quaternion localRotation = m_CameraTransform.localRotation;
		Vector3 euler = localRotation.eulerAngles;
		euler.z = 0;
		euler.y = 0;
		localRotation.eulerAngles = euler;
		m_CameraTransform.localRotation = localRotation;
	}

	/// <summary>
	/// Returns the starting ID, or one step away once the point passes a district edge plus the
	/// offset. Lower X moves to the next ID, higher X to the previous one. Edge districts never
	/// step outside the array.
	/// </summary>
	private int FindNewDistrictID( float a_PointX, District[] a_Districts, int a_StartingDistrictID, float a_NextDistrictOffset )
	{
		// different behaviour based on how many districts and if we look ahead or behind.
		int result = a_StartingDistrictID;

		float worldLimitX = a_Districts[ a_StartingDistrictID ].DistrictCenter.x - a_Districts[ a_StartingDistrictID ].BoundsExtendsX - a_NextDistrictOffset;
		if ( a_PointX < worldLimitX && a_StartingDistrictID < a_Districts.Length - 1 )
		{
			result += 1;
		}
		else
		{
			worldLimitX = a_Districts[ a_StartingDistrictID ].DistrictCenter.x + a_Districts[ a_StartingDistrictID ].BoundsExtendsX + a_NextDistrictOffset;
			if ( a_PointX > worldLimitX && a_StartingDistrictID > 0 )
			{
				result -= 1;
			}
		}

		return result;
	}

	private enum EEditorCameraMode
	{
		UserControlled,
		Tween,
		BoundsInView,
		Animation,
	}
}
