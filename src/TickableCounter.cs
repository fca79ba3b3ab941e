/*
 * Animates a shown integer from its value at the last retarget to a target over a fixed duration,
 * with optional sound. SetValue either snaps or restarts interpolation from the currently shown
 * value. Update must be called each frame: it advances time and returns the value to display. In
 * looping mode one loop sound runs while counting up and stops at the target, followed by an end
 * sound. Otherwise a ticking sound plays on each frame the value rises. The optional callback
 * fires when the target is reached.
 */
using UnityEngine;
using System;

public sealed class TickableCounter
{
    private int m_OldValue;
    private int m_CurrentValue;
    private int m_TargetValue;
    private float m_TickingDuration;
    private float m_CurrentTime;
    private Action m_TickingStopped;
    private string m_TickingAudioName;
    private string m_LoopEndAudioName;
    private bool m_LoopingSound;
    private PoolableReference<AudioObject> m_PlayingAudio;

    public int CurrentValue   { get { return m_CurrentValue; } }
    public int TargetValue    { get { return m_TargetValue;  } }

    public TickableCounter(float a_TickingDuration, int a_StartingValue, string a_TickingAudioName, string a_LoopEndAudioName, bool a_LoopingSound, Action a_TickingStopped = null)
    {
        m_TickingStopped = a_TickingStopped;
        m_TickingDuration = a_TickingDuration;
        m_TickingAudioName = a_TickingAudioName;
        m_LoopEndAudioName = a_LoopEndAudioName;
        m_LoopingSound = a_LoopingSound;

        // Target starts at 0, so a starting value of 0 is skipped here, but the fields already
        // read 0.
        SetValue(a_StartingValue, true);
    }

    public void AddAmount(int a_NewAmount, bool a_Snap)
    {
        // Adds to the target, not the shown value, so two quick adds of 10 from 0 aim at 20.
        SetValue(m_TargetValue + a_NewAmount, a_Snap);
    }

    public void SetValue(int a_Value, bool a_Snap)
    {
        // A call with the unchanged target does nothing, even with a_Snap.
        if (m_TargetValue != a_Value)
        {
            m_TargetValue = a_Value;

            if (a_Snap)
            {
                m_OldValue = m_CurrentValue = a_Value;
                // Time set to the full duration makes Update skip from now on.
                m_CurrentTime = m_TickingDuration;
                if (m_PlayingAudio != null && m_PlayingAudio.Get() != null)
                {
                    m_PlayingAudio.Get().Stop();
                }
            }
            else
            {
                // The loop sound only starts when counting up, and a still-playing one is reused.
                if (m_TargetValue > m_CurrentValue && string.IsNullOrEmpty(m_TickingAudioName) == false && m_LoopingSound == true)
                {
                    if (m_PlayingAudio == null || m_PlayingAudio.Get() == null)
                    {
                        m_PlayingAudio = new PoolableReference<AudioObject>(AudioController.Play(m_TickingAudioName));
                    }
                }

                // Restarting from the shown value keeps a mid-tick retarget smooth.
                m_OldValue = m_CurrentValue;
                m_CurrentTime = 0f;
            }
        }
    }
    
    public int Update(float a_DeltaTime)
    {
        if (m_CurrentTime < m_TickingDuration && m_CurrentValue != m_TargetValue)
        {
            m_CurrentTime += a_DeltaTime;
            
            int oldValue = m_CurrentValue;
            // Example: old 0, target 100, duration 2, after 0.5s gives Lerp 25. Lerp clamps its
            // fraction, so once time passes the duration the result is exactly the target.
            m_CurrentValue = Mathf.FloorToInt(Mathf.Lerp(m_OldValue, m_TargetValue, m_CurrentTime / m_TickingDuration));
            // Keeps the value from passing the target.
            m_CurrentValue = m_TargetValue > m_CurrentValue ? Mathf.Min(m_CurrentValue, m_TargetValue) : Mathf.Max(m_CurrentValue, m_TargetValue);
                        
            // One sound per frame that rises, not one per unit.
            if (string.IsNullOrEmpty(m_TickingAudioName) == false && m_LoopingSound == false && m_CurrentValue > oldValue)
            {
                AudioController.Play(m_TickingAudioName);
            }
            
            if (m_CurrentValue == m_TargetValue)
            {
                // The end sound only plays in looping mode when a loop was started.
                if (m_LoopingSound == true && m_PlayingAudio != null)
                {
                    AudioObject loopSound = m_PlayingAudio.Get();
                    
                    if (loopSound != null)
                    {
                        loopSound.Stop();
                    }
                    
                    if(string.IsNullOrEmpty(m_LoopEndAudioName) == false)
                    {
                        AudioController.Play(m_LoopEndAudioName);
                    }
                }

                if (m_TickingStopped != null)
                {
                    m_TickingStopped();
                }
            }
        }
        
        return m_CurrentValue;
    }
    
    
}
