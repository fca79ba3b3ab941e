/*
 * Plays a sequence of spline animation clips one after another on a legacy Animation component,
 * and presents them as one timeline. Init replaces any existing clips with the given ones, keyed
 * by index, and records which clip holds the starting offset. Play then steps onto that clip and
 * seeks into it. Update moves to the next clip when a non-looping clip ends, or to the previous
 * clip when speed is negative, and raises OnFinishedPlaying after the last clip. Time adds up the
 * lengths of the clips before the current one, and setting NormalizedTime uses the owner's
 * per-spline start and end times to pick a clip and seek within it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// An component that iterates spline animations. Loops are supported.
/// </summary>
public sealed class AnimatedObject : MonoBehaviour
{
	/// <summary>
	/// Raised from Update only while playing forward, when PlayNext finds no clip after the current
	/// one.
	/// </summary>
	public event Action OnFinishedPlaying;

	public bool IsPlaying {
		get { return m_IsPlaying; }
	}

	public float Speed {
		get { 
			return CurrentAnimationState != null ? CurrentAnimationState.speed : 0f; 
		}
		// The speed is applied to every clip state, not just the current one, so it carries over
		// when the clip changes. Zero marks the object as not playing; any other value marks it as
		// playing.
		set {
			if ( CurrentAnimationState != null ) {
				CurrentAnimationState.enabled = true;
				CurrentAnimationState.weight  = 1f;
			}
			m_IsPlaying = value != 0f;
			for ( int i = 0; i < m_AnimationStates.Count; i++ ) {
				m_AnimationStates[i].speed = value;
			}
		}
	}

	public float NormalizedTimeWithoutLoop {
		get { return Mathf.Clamp01( Time/m_Owner.TimeLengthWithoutLoop ); }
	}

	public float Time {
		get {
			if ( CurrentAnimationState == null ) {
				return 0f;
			}

			// Lengths of all earlier clips are added. For example, clip lengths 2 and 3 with index
			// 1 and a state time of 0.5 give 2.5.
			var l_ReturnedTime = CurrentAnimationState.time;
			for ( var i = 0; i < m_CurrentAnimationIndex; ++i ) {
				l_ReturnedTime += m_AnimationStates[i].length;
			}

			return l_ReturnedTime;
		}
	}

	public float NormalizedTime {
		get { return Mathf.Clamp01( Time/m_Owner.TotalTimeLength ); }
		set {
			SetNormalizedTimeAcrossSplines( value );
		}
	}

	public AnimationState CurrentAnimationState {
		get {
			if ( m_AnimationStates != null ) {
				// Null before Play has chosen a clip, because Init leaves the index at -1, and
				// null for any out-of-range index.
				return m_CurrentAnimationIndex < m_AnimationStates.Count && m_CurrentAnimationIndex >= 0 ? m_AnimationStates[m_CurrentAnimationIndex] : null;
			}
			else {
				return null;
			}
		}
	}

	/// <summary>
	/// Offset in seconds into the whole sequence, taken in Init and applied by Play.
	/// </summary>
	private float 					m_TimeOffset = 0f;
	private SplinePlayer 				m_Owner 			= null;
	private List<AnimationState> 	m_AnimationStates 	= null;
	private int 					m_CurrentAnimationIndex = -1;
	private int 					m_StartAnimationIndex = 0;
	private Animation 				m_Animation 		= null;

	/// <summary>
	/// Speed saved by Stop and restored when Play resumes.
	/// </summary>
	float 							m_SpeedBeforeStop = 0f;
	bool 							m_IsPlaying = false;

	private void Awake()
	{
		m_Animation =  animation;
	}

	/// <summary>
	/// Initializes this instance.
	/// </summary>
	/// <param name="a_SplineAnimations">Container of all the animation of the sequence.</param>
	/// <param name="a_TimeOffset">A time offset.</param>
	/// <param name="a_Speed">The animation speed.</param>
	public void Init( SplinePlayer.SplineAnimationSequence[] a_SplineAnimations, float a_TimeOffset, float a_Speed, SplinePlayer a_Owner )
	{
		m_Owner = a_Owner;
		if ( m_Animation != null ) {
			//Remove old animations.
			List<AnimationState> animations = new List<AnimationState>( m_Animation.GetClipCount() );
			// States are copied into a list first so that clips are not removed while the
			// component is being enumerated.
			foreach( AnimationState state in m_Animation ) {
				animations.Add( state );
			}
			for ( int i = 0; i < animations.Count; i++ ) {
				m_Animation.RemoveClip( animations[i].clip );
			}
		}
		else {
			m_Animation = gameObject.AddComponent<Animation>();
		}

		m_CurrentAnimationIndex = 0;
		float l_TempOffset = a_TimeOffset;
		// Finds the clip that contains the offset. With lengths 2 and 3 and an offset of 2.5, the
		// first subtraction leaves 0.5, so the index becomes 1; the second leaves -2.5 and stops
		// there. An offset of exactly 2 stays on clip 0.
		for ( int i = 0; i < a_SplineAnimations.Length; ++i ) {
			l_TempOffset -= a_SplineAnimations[i].m_AnimationClip.length;
			if ( l_TempOffset <= 0f ) {
				break;
			}
			m_CurrentAnimationIndex++;
		}

		m_TimeOffset = a_TimeOffset;

		//Restart animations.
		for ( int i = 0; i < a_SplineAnimations.Length; i++ ) {
			var l_Key = i.ToString();
			m_Animation.AddClip( a_SplineAnimations[i].m_AnimationClip, l_Key );
			var l_State = m_Animation[l_Key];
			// A zero speed is replaced by 1 so that clips do not start stalled.
			l_State.speed 	 = 	a_Speed == 0f ? 1f : a_Speed;
			// ClampForever holds a finished clip at its end, so Update can see normalizedTime
			// reach 1.
			l_State.wrapMode = 	a_SplineAnimations[i].m_Loop ? WrapMode.Loop : WrapMode.ClampForever;
		}
		// The clip that contains the offset is kept for Play, which steps onto it; until then no
		// clip is current.
		m_StartAnimationIndex = Mathf.Min( m_CurrentAnimationIndex, a_SplineAnimations.Length - 1 );
		m_CurrentAnimationIndex = -1;

		m_AnimationStates = new List<AnimationState>();
		foreach( AnimationState state in m_Animation ) {
			m_AnimationStates.Add( state );
		}
	}

	/// <summary>
	/// Pauses the current animation.
	/// </summary>
	public void Stop()
	{
		if ( CurrentAnimationState != null && m_IsPlaying ) {
			m_SpeedBeforeStop = CurrentAnimationState.speed;
			CurrentAnimationState.speed = 0f;
			m_IsPlaying = false;
		}
	}

	/// <summary>
	/// Plays the next animation sequentially from current,
	/// or restart the current one if stopped.
	/// </summary>
	public void Play()
	{
		if ( m_IsPlaying == false ) {
			if ( CurrentAnimationState == null ) {
				// Set one below the start index so that PlayNext advances onto it.
				m_CurrentAnimationIndex = m_StartAnimationIndex - 1;
				PlayNext();
				var l_Offset = m_TimeOffset;
				// Turns the sequence offset into clip-local time. An offset of 2.5 with a first
				// clip of length 2 gives 0.5.
				for ( var i = 0; i < m_CurrentAnimationIndex; ++i ) {
					l_Offset -= m_AnimationStates[i].length;
				}
				CurrentAnimationState.time = l_Offset;
			}
			else {
				CurrentAnimationState.speed = m_SpeedBeforeStop;
			}
			m_IsPlaying = true;
		}
	}

	/// <summary>
	/// Unity's Update method.
	/// </summary>
	private void Update()
	{
		if ( CurrentAnimationState != null && m_IsPlaying ) {
			// A non-looping clip counts as done when its state is disabled, or when its normalized
			// time reaches 1 going forward or 0 going backward. Looping clips never advance.
			if ( (!CurrentAnimationState.enabled || (Speed > 0f ? CurrentAnimationState.normalizedTime >= 1f : CurrentAnimationState.normalizedTime <= 0f)) && CurrentAnimationState.wrapMode != WrapMode.Loop ) {
				if ( Speed > 0f ) {
					if ( !PlayNext() && OnFinishedPlaying != null ) {
						OnFinishedPlaying();
					}
				}
				else if ( Speed < 0f ) {
					PlayPrevious();
				}
			}
		}
	}

	/// <summary>
	/// Plays the next animation in the queue.
	/// </summary>
	/// <returns><c>true</c>If there is a next animation; <c>false</c> otherwise.</returns>
	private bool PlayNext()
	{
		//Return if finished animating.
		if ( m_AnimationStates == null || m_CurrentAnimationIndex >= m_AnimationStates.Count - 1 ) {
			// Stopping here makes PlayNext return false, which Update uses to raise the finished
			// event.
			m_IsPlaying = false;
			return false;
		}

		m_CurrentAnimationIndex++;
		// StopAll leaves only the new clip playing.
		m_Animation.Play( CurrentAnimationState.name, PlayMode.StopAll );
		CurrentAnimationState.normalizedTime = 0f;
		return true;
	}

	private bool PlayPrevious()
	{
		if ( m_AnimationStates == null || m_CurrentAnimationIndex == 0 ) {
			m_IsPlaying = false;
			return false;
		}

		m_CurrentAnimationIndex--;
		m_Animation.Play( CurrentAnimationState.name, PlayMode.StopAll );
		// Starts at the end so that reverse playback runs the clip from its last frame.
		CurrentAnimationState.normalizedTime = 1f;
		return true;
	}
	
	private void SetNormalizedTimeAcrossSplines( float a_NormalizedTime )
	{
		//Clamp in case something went wrong.
		var l_NormalizedTime = Mathf.Clamp01( a_NormalizedTime );

	    //Search spline correct spline.
		var l_SpIndex = 0;
		var l_SpCount = m_AnimationStates.Count;
		float l_End = 0f;
		// Picks the first spline whose normalized end time reaches the target.
		for ( l_SpIndex = 0; l_SpIndex < l_SpCount; l_SpIndex++ ) {
			l_End = m_Owner.GetSplineNormalizedEndTime( l_SpIndex );
			if ( l_End >= l_NormalizedTime ) {
				break;
			}
		}
				
		//Get correct spline values.
		var l_Start = m_Owner.GetSplineNormalizedStartTime( l_SpIndex );
		// Rescales sequence time to clip time. With a start of 0.4, an end of 0.8 and a target of
		// 0.6, the clip time is 0.5.
		var l_Lenght = l_End - l_Start;

		l_SpIndex = Mathf.Min( l_SpIndex, l_SpCount - 1 );

		//Turn off.
		var l_LastSpeed = 0f;
		if ( CurrentAnimationState != null ) {
			// The outgoing clip is disabled and given zero weight so it does not blend with the
			// new one.
			CurrentAnimationState.enabled = false;
			CurrentAnimationState.weight = 0f;
			l_LastSpeed = CurrentAnimationState.speed;
		}

		//Turn On.
		m_CurrentAnimationIndex = l_SpIndex;
		CurrentAnimationState.enabled = true;
		CurrentAnimationState.normalizedTime = (l_NormalizedTime - l_Start)/l_Lenght;
		CurrentAnimationState.weight = 1f;
		// Keeps the previous speed while playing; otherwise it freezes at zero, so seeking does
		// not start playback.
		CurrentAnimationState.speed = m_IsPlaying ? l_LastSpeed : 0f;
	}
}
