using System.Collections;
using UnityEngine;

/// <summary>
/// Convenient class to simplify remotely playing audio objects.
/// </summary>
public sealed class AudioPlayer : MonoBehaviour
{
  [SerializeField]
  private string m_AudioItemName;

  [SerializeField]
  private bool m_RunFromStart = true; // indicates whether sound should begin immediately after awake being called.

  [SerializeField]
  private bool m_UpdateTransformOnceStarted = true; // should the audio be updated to its position once it actually starts?

  public string AudioItemName
  {
    get { return m_AudioItemName; }
    set { m_AudioItemName = value; }
  }

  public bool UpdateTransformOnceStarted
  {
    get { return m_UpdateTransformOnceStarted; }
    set { m_UpdateTransformOnceStarted = value; }
  }

  private Transform m_CachedTransform;

  private PoolableReference<AudioObject> m_PlayingAudio;

  private bool m_Started;

  private void Awake()
  {
    m_CachedTransform = transform;
  }

  private void Start()
  {
    if (m_RunFromStart)
    {
      m_Started = true;
    
      // OnEnable may already have started playback before Start, so Play is skipped here in that
      // case.
      if (m_PlayingAudio == null)
      {
        Play();
      }
    }
  }

  private void OnEnable()
  {
    // Playback restarts on re-enable only after Start has run, so it does not begin before Start
    // on the first enable.
    if (m_Started)
    {
      Play();
    }
  }

  /// <summary>
  /// Begin playback of audio object, and continue to synchronise it with the position of this object.
  /// </summary>
  public void Play()
  {
    if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist() && !string.IsNullOrEmpty(m_AudioItemName))
    {
      AudioObject retrievedAudioObject = AudioController.Play(m_AudioItemName);

      if (retrievedAudioObject != null)
      {
        m_PlayingAudio = new PoolableReference<AudioObject>(retrievedAudioObject);

        retrievedAudioObject.transform.position = m_CachedTransform.position;

        if (m_UpdateTransformOnceStarted)
        {
          StartCoroutine(UpdatePosition(retrievedAudioObject));
        }
      }
    }
  }

  /// <summary>
  /// Stops playing the current audio object.
  /// </summary>
  public void Stop()
  {
    // Stopping shares the teardown used when the component is disabled.
    OnDisable();
  }

  /// <summary>
  /// Follows this object each frame until the reference is cleared or now points at a different or
  /// finished audio object, then drops the reference if it is still its own.
  /// </summary>
  private IEnumerator UpdatePosition(AudioObject retrievedAudioObject)
  {
    Transform audioTransform = retrievedAudioObject.transform;
    PoolableReference<AudioObject> ownReference = m_PlayingAudio;

    while (m_PlayingAudio != null)
    {
      AudioObject audioObj = m_PlayingAudio.Get();

      // if the retrieved object is null or isnt the same as the one playing (player has been stopped and restarted, or sound has finished)
      if (audioObj == null || audioObj != retrievedAudioObject)
      {
        break;
      }

      audioTransform.position = m_CachedTransform.position;

      yield return null;
    }

    if (m_PlayingAudio == ownReference)
    {
      m_PlayingAudio = null;
    }
  }

  private void OnDisable()
  {
    if (m_PlayingAudio != null)
    {
      AudioObject audioObject = m_PlayingAudio.Get();

      if (audioObject != null)
        audioObject.Stop();

      m_PlayingAudio = null;
    }
  }

  public bool HasSound()
  {
    return string.IsNullOrEmpty(m_AudioItemName)==false;
  }

  /// <summary>
  /// Uses the first sub-item's clip; assumes the item exists and has at least one sub-item.
  /// </summary>
  public float ClipLength()
  {
    return AudioController.GetAudioItem(m_AudioItemName).subItems[0].Clip.length;
  }
}
