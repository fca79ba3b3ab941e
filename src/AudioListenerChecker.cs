using UnityEngine;

public class AudioListenerChecker : MonoBehaviour
{
  [SerializeField]
  private bool m_Dominant = false; // Should this audioListener be considered the primary listener of this application?

  private AudioListener m_AudioListener;

  private static AudioListener m_DominantAudioListener; // can only be maximum 1 of these.  All other listeners must be shadows
  private static AudioListener m_NondominantAudioListener; // can only be maximum 1 of these.  this is the backup listener

  /// <summary>
  /// register an AudioListener with this static class
  /// </summary>
  private static void Register(AudioListener a_Listener, bool a_Dominant)
  {
    AudioListener currentListener = a_Dominant ? m_DominantAudioListener : m_NondominantAudioListener;

    // if there's a listener in the selected pile, disable it.
    if (currentListener != null)
    {
      currentListener.enabled = false;
    }

    if (a_Dominant)
    {
      // if you register a dominant listener, disable the non dominant guy as well.  
      if (m_NondominantAudioListener != null)
      {
        m_NondominantAudioListener.enabled = false;
      }

      m_DominantAudioListener = a_Listener;
      // enable the guy we've just set
      m_DominantAudioListener.enabled = true;
    }
    else
    {
      // register the Listener to the non dominant listener field
      m_NondominantAudioListener = a_Listener;

      // if a dominant listener is not already registered, enable the nondominant listener
      m_NondominantAudioListener.enabled = m_DominantAudioListener == null;
    }
  }

  /// <summary>
  /// unregisters an AudioListener with this static class.
  /// </summary>
  private static void Unregister(AudioListener a_Listener, bool a_Dominant)
  {
    AudioListener currentListener = a_Dominant ? m_DominantAudioListener : m_NondominantAudioListener;

    // if the registered guy is this guy
    if (currentListener == a_Listener)
    {
      // disable the current guy
      currentListener.enabled = false;

      if (a_Dominant)
      {
        m_DominantAudioListener = null;
      }
      else
      {
        m_NondominantAudioListener = null;
      }
    }

    // attempt to enable other potential salvation, or just leave as this is
    if (m_DominantAudioListener != null)
    {
      m_DominantAudioListener.enabled = true;
    }
    else if (m_NondominantAudioListener != null)
    {
      m_NondominantAudioListener.enabled = true;
    }
  }

  private void Awake()
  {
    m_AudioListener = GetComponent<AudioListener>();

    // Registers in Awake only when active; OnEnable follows and registers again, which leaves the
    // same listener enabled.
    if (gameObject.activeInHierarchy)
    {
      Register(m_AudioListener, m_Dominant);
    }
  }

  private void OnEnable()
  {
    Register(m_AudioListener, m_Dominant);
  }

  private void OnDisable()
  {
    Unregister(m_AudioListener, m_Dominant);
  }

  /// <summary>
  /// Unregister runs on both disable and destroy; the second call finds the slot no longer holds
  /// this listener and only re-enables the survivor.
  /// </summary>
  private void OnDestroy()
  {
    Unregister(m_AudioListener, m_Dominant);
  }
}
