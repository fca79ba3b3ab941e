/*
 * Holds one global pause switch in static state. Pause saves the current time scale and sets it to
 * zero. It records and pauses the audio playing in the InGame category, disables input on the
 * registered instance and notifies the current mission's squad. Unpause restores the saved scale,
 * resumes recorded audio that is still paused and re-enables input. Calls must alternate; a
 * repeated Pause or Unpause logs an error and does nothing.
 */
using System;
using UnityEngine;

public sealed class PauseManager : MonoBehaviour
{
    /// <summary>
    /// These fields are static, so every instance and caller shares one pause state.
    /// </summary>
    private static bool m_Paused = false;
    private static float m_PreviousTimeScale;
    private static PauseManager m_Instance;

    private static PoolableReference<AudioObject>[] m_PausedAudioObjects;
    
    void Awake()
    {
        if (m_Instance != null)
        {
            Debug.LogError("A pause manager already exists - you may only have one in the scene", this);
        }

        // A second instance logs an error but still replaces the first one as the registered
        // instance.
        m_Instance = this;
    }

    void Destroy()
    {
        m_Instance = null;
    }

    public static void Pause()
    {
        if (m_Paused)
        {
            Debug.LogError("Attempting to pause the game while it is already paused");
            return;
        }

        float currenTimeScale = Time.timeScale;

        // A scale of zero or below is refused, so Pause never records zero as the scale to
        // restore.
        if (currenTimeScale <= 0.0f)
        {
            Debug.LogError("Attempting to pause the game when the current time scale is " + currenTimeScale);
            return;
        }

        m_Paused = true;
        m_PreviousTimeScale = currenTimeScale;
        Time.timeScale = 0.0f;
        
        // Only the objects playing at this moment are recorded; Unpause reads each reference
        // through Get and skips a null result.
        m_PausedAudioObjects = Array.ConvertAll<AudioObject, PoolableReference<AudioObject>>(AudioController.GetPlayingAudioObjectsInCategory("InGame", false), audioObject => new PoolableReference<AudioObject>(audioObject));
        AudioController.PauseCategory("InGame", 0.0f);

        // With no registered instance, time and audio are still paused, but input and the squad
        // are left untouched.
        if (m_Instance != null)
        {
            InputManager inputManager = m_Instance.GetComponent<InputManager>();
            if (inputManager != null)
            {
                inputManager.SetEnabled(false);
            }
            if(Mission.CurrentMission != null && Mission.CurrentMission.Squad != null)
            {
                Mission.CurrentMission.Squad.OnPaused();
            }
        }
    }

    public static void Unpause()
    {
        if (!m_Paused)
        {
            Debug.LogError("Attempting to unpause the game while it is not paused");
            return;
        }

        m_Paused = false;
        Time.timeScale = m_PreviousTimeScale;

        if (m_PausedAudioObjects != null)
        {
            foreach (PoolableReference<AudioObject> pausedAudioObjectRef in m_PausedAudioObjects)
            {
                AudioObject audioObject = pausedAudioObjectRef.Get();
                // Objects for which IsPaused(true) is false are left as they are instead of being
                // restarted.
                if (audioObject != null && audioObject.IsPaused(true))
                {
                    audioObject.Play(0.0f);
                }
            }

            m_PausedAudioObjects = null;

            if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
            {
                float volume = AudioController.GetGlobalVolume();
                AudioController.SetGlobalVolume(0.0f);
                // The volume is set to zero and then back to its previous value. This is skipped
                // when no AudioController instance exists.
                AudioController.SetGlobalVolume(volume);
            }
        }

        if (m_Instance != null)
        {
            InputManager inputManager = m_Instance.GetComponent<InputManager>();
            // Unpause re-enables input but does not notify the squad, unlike Pause.
            if (inputManager != null)
            {
                inputManager.SetEnabled(true);
            }
        }
    }

    public static bool IsPaused()
    {
        return m_Paused;
    }

    public static float GetPreviousTimeScale()
    {
        return m_PreviousTimeScale;
    }

    public static void ScaleTime(float a_Scale)
    {
        if (m_Paused)
        {
            // While paused, only the saved scale changes: ScaleTime(0.5f) leaves Time.timeScale at
            // 0, and Unpause later sets it to 0.5.
            m_PreviousTimeScale = a_Scale;
        }
        else
        {
            Time.timeScale = a_Scale;
        }
    }
}
