/*
 * Drives several objects along one shared sequence of spline animation clips, each through an
 * AnimatedObject component with its own time offset and speed. Init must run before Play, Stop,
 * Speed or IsPlaying, which use the list it builds; it applies the mode's parenting, reuses or
 * adds the components, sums clip lengths and precomputes each clip's normalized start. The first
 * animated object is the reference: NormalizedTime reports its time, and its finish stops every
 * object and raises OnFinishedPlaying. Each LateUpdate applies the X flip and fires markers whose
 * time was crossed since the previous frame.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;


public sealed class SplinePlayer : MonoBehaviour
{
  #region Nested Types

  [System.Serializable]
  public sealed class SplineAnimationSequence
  {
    public AnimationClip m_AnimationClip;
    public bool m_Loop;
    public float m_PreviewApproximation = 1.0f;
  }

  [System.Serializable]
  public sealed class AnimatedObjectSettings
  {
    public Transform m_ObjectTransform;
    /// <summary>
    /// Seconds, divided by TotalTimeLength in SetNormalizedTime to shift this object's normalized
    /// time.
    /// </summary>
    public float m_TimeOffset;
    public float m_Speed = 1.0f;
  }

  public enum ESplinePlayerMode
  {
    Absolute,
    Relative
  }

  #endregion

  #region Variables

  [SerializeField]
  private ESplinePlayerMode m_Mode = ESplinePlayerMode.Absolute;

  public SplineAnimationSequence[] m_SplineAnimations;
  public AnimatedObjectSettings[] m_ObjectsToAnimate;
  public bool m_ShowSpline = true;

  private List<AnimatedObject> m_AnimatedObjects; 

  /// <summary>
  /// Sum of all clip lengths in seconds, accumulated by Init.
  /// </summary>
  private float m_TotalTimeLength;
  /// <summary>
  /// Sum of only the non-looping clip lengths.
  /// </summary>
  private float m_TimeLengthWithoutLoop;

  /// <summary>
  /// Each clip's start as a fraction of m_TotalTimeLength, filled by Init.
  /// </summary>
  private float[] m_SplinesNormalizedStartTimes;

  private List<MarkerCallback> m_MarkerCallbacks = new List<MarkerCallback>();
  /// <summary>
  /// Normalized time from the previous LateUpdate, used to detect markers crossed in between.
  /// </summary>
  private float m_PreviousTime;

  /// <summary>
  /// m_FlippedOnX is the requested state from FlipOnX; m_IsFlippedOnX is the state already applied
  /// to this transform, so LateUpdate rotates only when they differ.
  /// </summary>
  private bool m_FlippedOnX;
  private bool m_IsFlippedOnX;

  private PvPCameraZoomer m_camZoomer;

  #endregion

  #region Properties

  public float TotalTimeLength
  {
    get { return m_TotalTimeLength; }
  }

  public float TimeLengthWithoutLoop
  {
    get { return m_TimeLengthWithoutLoop; }
  }

  public int LoopingSplines
  {
    get { return m_SplineAnimations == null ? 0 : m_SplineAnimations.Count(s => s.m_Loop); }
  }

  /// <summary>
  /// Gets or sets the normalized times, where 0 is time 0, and 1 is the end of the 
  /// last non looping clip.  A value of greater than one may be specified if the last
  /// clip loops.
  /// </summary>
  /// <value>The normalized time.</value>
  public float NormalizedTime
  {
    get { return GetNormalizedTime(true); }
    set { SetNormalizedTime(value); }

  }

  /// <summary>
  /// Gets the normalized time without.  This is the same as NormalizedTime, but
  /// considers loops were in the spline playback.  This will always fall between
  /// 0 and 1.
  /// </summary>
  public float NormalizedTimeWithoutLoop
  {
    get { return GetNormalizedTime(false); }
  }

  public bool IsPlaying
  {
    // Find returns the first playing object or null, and Unity's object-to-bool conversion turns
    // that into true when any object is playing.
    get { return m_AnimatedObjects.Find(obj => obj.IsPlaying); }
  }

  public float Speed
  {
    get 
    { 
      // Reads only the first object; the list must hold at least one object or the index throws.
      return m_AnimatedObjects[0].Speed; 
    }
    
    set 
    {
      for(int i = 0; i < m_AnimatedObjects.Count; i++)
      {
        m_AnimatedObjects[i].Speed = value;
      }
    }
  }

  public float ZoomerSpeed
  {
    set
    {
      // Has an effect only after SetMode found a PvPCameraZoomer while entering Relative mode.
      if (null != m_camZoomer)
      {
        m_camZoomer.SetSpeed(value);
      }
    }
  }

  public ESplinePlayerMode Mode
  {
    get
    {
      return m_Mode;
    }

    set
    {
      SetMode(value);
    }
  }

  #endregion

  #region Callbacks

  public event Action OnInitialised;
  public event Action OnPlay;
  public event Action OnFinishedPlaying;

  #endregion

  #region Public Methods

  /// <summary>
  /// Reparents on a real mode change or when forced. Relative gives this object the target's parent
  /// and makes the target its child, so the target moves with this object; with several targets,
  /// this object ends under the last target's parent. Absolute returns the target to this object's
  /// parent and detaches this object to the scene root.
  /// </summary>
  private void SetMode(ESplinePlayerMode a_Mode, bool a_Force = false) 
  {
    if(m_Mode != a_Mode || a_Force)
    {
      m_Mode = a_Mode;
      for (int i = 0; i < m_ObjectsToAnimate.Length; i++)
      {
        AnimatedObjectSettings objectSetting = m_ObjectsToAnimate[i];
        GameObject target = objectSetting.m_ObjectTransform.gameObject;

        if(Mode == ESplinePlayerMode.Relative) 
        {
          gameObject.transform.parent = target.transform.parent;
          target.transform.parent = gameObject.transform;
        }
        else
        {
          target.transform.parent = gameObject.transform.parent;
          gameObject.transform.parent = null;
        }
      }

      // The zoomer is looked up and initialised only on entering Relative mode; Absolute leaves
      // any earlier reference as it is.
      if (Mode == ESplinePlayerMode.Relative)
      {
        m_camZoomer = gameObject.GetComponent<PvPCameraZoomer>();
        if (null != m_camZoomer)
        {
          m_camZoomer.Init();
        }
      }
    }
  }

  public void Init()
  {
    m_AnimatedObjects = new List<AnimatedObject>(m_ObjectsToAnimate.Length);
    // Forced so the parenting for the serialized mode is applied even though m_Mode already equals
    // it.
    SetMode(m_Mode, true);

    for (int i = 0; i < m_ObjectsToAnimate.Length; i++)
    {
      AnimatedObjectSettings objectSetting = m_ObjectsToAnimate[i];

      GameObject target = objectSetting.m_ObjectTransform.gameObject;

      AnimatedObject animObject = target.GetComponent<AnimatedObject>();

      if (animObject == null)
      {
        animObject = target.AddComponent<AnimatedObject>();
      }

      animObject.Init(m_SplineAnimations, objectSetting.m_TimeOffset, objectSetting.m_Speed, this);
      m_AnimatedObjects.Add(animObject);

      if(i == 0)
      {
        //The first object is the primary one, we only want the OnFinisheDplaying event to be
        //handled once, and we'll handle it here.
        animObject.OnFinishedPlaying += () => { Stop(); if (OnFinishedPlaying != null) OnFinishedPlaying(); };
      }

    }

    for (int i = 0; i < m_SplineAnimations.Length; i++)
    {
      SplineAnimationSequence splineAnimation = m_SplineAnimations[i];

      // E.g. clips of 2 s, 3 s looping and 5 s give m_TotalTimeLength 10 and
      // m_TimeLengthWithoutLoop 7.
      if (!splineAnimation.m_Loop)
        m_TimeLengthWithoutLoop += splineAnimation.m_AnimationClip.length;

      m_TotalTimeLength += splineAnimation.m_AnimationClip.length;
    }

    m_SplinesNormalizedStartTimes = new float[m_SplineAnimations.Length];
    float totalTime = 0.0f;

    for (int i = 0; i < m_SplinesNormalizedStartTimes.Length; i++)
    {
      m_SplinesNormalizedStartTimes[i] = totalTime;
      // Each step adds this clip's share of the total, so 2, 3 and 5 s clips start at 0, 0.2 and
      // 0.5.
      totalTime += m_SplineAnimations[i].m_AnimationClip.length / m_TotalTimeLength;
    }

    if (OnInitialised != null)
      OnInitialised();
  }

  public void Stop()
  {
    for (int i = 0; i < m_AnimatedObjects.Count; i++)
    {
      m_AnimatedObjects[i].Stop();
    }
  }

  public void Play()
  {
    if (OnPlay != null)
      OnPlay();

    for (int i = 0; i < m_AnimatedObjects.Count; i++)
    {
      m_AnimatedObjects[i].Play();
    }
  }

  private float GetNormalizedTime(bool a_IncludeLoop)
  {
    // Returns 0 before Init, with no objects, or while the first object has no current animation
    // state.
    if(m_AnimatedObjects != null && m_AnimatedObjects.Count > 0 && m_AnimatedObjects[0].CurrentAnimationState != null)
    {
      return a_IncludeLoop ? m_AnimatedObjects[0].NormalizedTime : m_AnimatedObjects[0].NormalizedTimeWithoutLoop;
    }

    return 0.0f;
  }

  public void SetNormalizedTime(float a_NormalizedTime)
  {
    if(m_AnimatedObjects != null && m_AnimatedObjects.Count > 0)
    {
      for(int i = 0, numObjects = m_AnimatedObjects.Count; i < numObjects; i++)
      {
        AnimatedObject obj = m_AnimatedObjects[i];
        // Index i matches m_ObjectsToAnimate because Init adds the objects in that order. E.g. an
        // offset of 2 s with TotalTimeLength 10 and input 0.5 gives 0.7.
        float timeOffset = m_ObjectsToAnimate[i].m_TimeOffset;
        obj.NormalizedTime = a_NormalizedTime + timeOffset / TotalTimeLength;
      }    
    }
  }

  public float GetSplineNormalizedStartTime(int a_Index)
  {
    // a_Index must lie within the clip count.
    return m_SplinesNormalizedStartTimes[a_Index];
  }

  public float GetSplineNormalizedEndTime(int a_Index)
  {
    // A clip ends where the next one starts, and the last ends at 1; with starts 0, 0.2 and 0.5,
    // index 1 ends at 0.5 and index 2 at 1.
    return a_Index < m_SplinesNormalizedStartTimes.Length - 1 ? m_SplinesNormalizedStartTimes[a_Index + 1] : 1.0f;
  }

  public void FlipOnX(bool a_FlippedOnX)
  {
    // Only records the request; LateUpdate applies the rotation.
    m_FlippedOnX = a_FlippedOnX;
  }

  private struct MarkerCallback
  {
    public MarkerCallback(float a_Time, Action a_Callback)
    {
      m_Time = a_Time;
      m_Callback = a_Callback;
    }

    public float m_Time;
    public Action m_Callback;
  }

  /// <summary>
  /// a_Time uses the same units as NormalizedTime, loops included. Markers are never removed, so
  /// one fires again whenever playback crosses its time upward, for example after SetNormalizedTime
  /// rewinds.
  /// </summary>
  public void RegisterMarker(float a_Time, Action a_Callback)
  {
    MarkerCallback markerCallback = new MarkerCallback(a_Time, a_Callback);
    m_MarkerCallbacks.Add(markerCallback);
  }

  private void LateUpdate()
  {
    if(m_IsFlippedOnX != m_FlippedOnX)
    {
      m_IsFlippedOnX = m_FlippedOnX;
      // Rotates 180 degrees about local X on each change of state, so a second change returns to
      // the original orientation.
      transform.localRotation *= Quaternion.AngleAxis(180.0f, Vector3.right);
    }
    
    if(m_AnimatedObjects != null && m_FlippedOnX)
    {
      // Applied to every animated object on each LateUpdate while flipped, which Unity runs after
      // the frame's animation has been evaluated.
      Quaternion flipRotation = Quaternion.AngleAxis(-180.0f, Vector3.forward);
      foreach(AnimatedObject obj in m_AnimatedObjects)
      {
        obj.transform.localRotation *= flipRotation;
      }
    }

    float time = NormalizedTime;
    foreach(MarkerCallback markerCallback in m_MarkerCallbacks)
    {
      // Fires only on an upward crossing: a marker at 0.5 fires when time moves from 0.48 to 0.52,
      // but not from 0.52 to 0.48 or while it stays at 0.5.
      if(m_PreviousTime < markerCallback.m_Time && time >= markerCallback.m_Time)
      {
        markerCallback.m_Callback();
      }
    }

    m_PreviousTime = time;
  }

  #endregion
}
