/*
 * Awake stops every listed animation, sampling it first if asked, and sorts the list by start
 * time. Play runs a coroutine that plays each entry once its start offset has elapsed, with
 * optional audio and camera shake. The coroutine then polls every frame until no entry is playing
 * and invokes OnAnimationsCompleted. Stop, which OnDisable also calls, cancels the coroutine.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;


/// <summary>
/// Plays a sequence of animations delaying each one by the specified amount of seconds.
/// </summary>
public class AnimationSequence : MonoBehaviour
{
    [Serializable]
    private class DelayedAnimation
    {
        public Animation m_Animation;
        public string m_AudioItemName = string.Empty;
        public AnimationClip m_CameraShakeAnimation;
        // Time to play animation counting from the start of the sequence.
        public float m_StartTime;
    }

    [SerializeField]
    private DelayedAnimation[] m_Animations;
    [SerializeField]
    private AudioPlayer m_AudioPlayer;
    [SerializeField]
    private bool m_SampleOnAwake;
    [SerializeField]
    private bool m_PlayOnStart = true;

    /// <summary>
    /// True only while entries are still being scheduled, so Play ignores calls made in that phase.
    /// </summary>
    private bool m_IsPlaying;
    public Action OnAnimationsCompleted;

    public bool PlayAutomatically { get { return m_PlayOnStart; } }

    private int CompareAnimDelays(DelayedAnimation a, DelayedAnimation b)
    {
        // Ties in start time fall back to the animation name and then to hash codes, so entries
        // that share a start time sort in a fixed order.
        int result = a.m_StartTime.CompareTo(b.m_StartTime);
        if (result == 0)
        {
            result = string.Compare(a.m_Animation.name, b.m_Animation.name);
        }
        if (result == 0)
        {
            result = a.m_Animation.GetHashCode() - b.m_Animation.GetHashCode();
        }
        return result;
    }

    private void VerifyAndUpdate()
    {
        foreach (DelayedAnimation anim in m_Animations)
        {
            anim.m_Animation.playAutomatically = false;
            if (m_SampleOnAwake)
            {
                anim.m_Animation.Sample();
            }
            anim.m_Animation.Stop();
        }

        // Sort animations delays in ascending order.
        Array.Sort(m_Animations, CompareAnimDelays);
    }

    void Awake()
    {
        VerifyAndUpdate();
    }

    void Start()
    {
        if (m_PlayOnStart)
        {
            Play();
        }
    }

    public void Play()
    {
        if (!m_IsPlaying)
        {
            StartCoroutine(StartSequence());
        }
    }

    public void Stop()
    {
        if (m_IsPlaying)
        {
            StopAllCoroutines();
            m_IsPlaying = false;
        }
    }

    private IEnumerator StartSequence()
    {
        m_IsPlaying = true;
        float startTime = Time.time;
        foreach (DelayedAnimation anim in m_Animations)
        {
            // The wait is measured from the sequence start, not from the previous entry. Example:
            // start times 0, 0.5 and 0.5 give waits of 0, about 0.5 and 0, so the last two play in
            // the same frame.
            float waitTime = anim.m_StartTime - (Time.time - startTime);
            if (waitTime > 0.0f)
            {
                yield return new WaitForSeconds(waitTime);
            }
            anim.m_Animation.Play();

            if ((m_AudioPlayer != null) && !string.IsNullOrEmpty(anim.m_AudioItemName))
            {
                // One AudioPlayer is shared, so each entry's audio name replaces the previous one
                // before playing.
                m_AudioPlayer.AudioItemName = anim.m_AudioItemName;
                m_AudioPlayer.Play();
            }

            var camShaker = CameraShaker.ActiveCameraShaker;
            if (camShaker != null && anim.m_CameraShakeAnimation != null)
            {
                camShaker.DoCameraShake(anim.m_CameraShakeAnimation);
            }
        }

        // Cleared before the completion wait. During that wait, Play can start a second coroutine,
        // and Stop leaves the running one alone.
        m_IsPlaying = false;

        bool stillPlaying = true;
        while (stillPlaying)
        {
            // The check happens before the yield, so OnAnimationsCompleted fires at least one
            // frame after the last entry stops.
            stillPlaying = Array.Find(m_Animations, IsAnimationStillPlaying) != null;
            yield return null;
        }

        if (OnAnimationsCompleted != null)
        {
            OnAnimationsCompleted();
        }
    }

    void OnDisable()
    {
        Stop();
    }

    private static bool IsAnimationStillPlaying(DelayedAnimation a_Animation)
    {
        return a_Animation.m_Animation.isPlaying;
    }
}
