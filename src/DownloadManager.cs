 /*
  * Queues URL downloads and runs them one at a time on a single scene-wide component. Download
  * adds an entry to a static queue, and each Update starts a coroutine when entries are waiting
  * and no fetch is running. The coroutine sets m_Busy until it finishes. While a request is live,
  * Update tracks how long progress has stalled and reports percentage progress through the
  * registered callback. Awake must run before Download or IsIdle, since it creates the queue and
  * sets the instance they use.
  */
 using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public class DownloadManager : MonoBehaviour
{
  /// <summary>
  /// Pairs a URL with the callback that receives the finished request.
  /// </summary>
  private class Downloadable
  {
    public string url { get; set; }
    public DownloadCallback fn { get; set; }
    
    public Downloadable(string url, DownloadCallback fn)
    {
      this.url = url;
      this.fn = fn;
    }
  }
  
  /// <summary>
  /// Minimum rise, in whole percent, between two progress callbacks.
  /// </summary>
  const int UPDATE_RATIO = 2;
  /// <summary>
  /// Once progress has stalled longer than this, MakingProgress reports false.
  /// </summary>
  const float m_noProgressUserExperienceThreshold = 18;//seconds
  /// <summary>
  /// A file times out only when both limits are passed: 15000 ms since the request began and more
  /// than 15 s without progress.
  /// </summary>
  const int m_noProgressFileTimeoutMs = 15000;//miliseconds
  const float m_noProgressFileTimeout = 15;//seconds
  
  public delegate void DownloadCallback(WWW a_WwwData);
  public delegate void ProgressUpdate(int a_Ratio);
  
  static DownloadManager m_Instance = null;
  
  public static ProgressUpdate ProgressUpdateCallback { set { m_ProgressUpdateCallback = value; } }
  
  private WWW m_wwwData;
  private bool m_Busy;
  private static Queue<Downloadable> m_Queue;
  private static ProgressUpdate m_ProgressUpdateCallback;
  private float m_lastProgress;
  private float m_lastGuiProgress;
  private float m_noProgressDuration = 0;
  private bool m_notMakingProgress = false;
  
  public static bool IsIdle()
  {
    return !m_Instance.m_Busy && m_Queue.Count == 0;
  }
  
  public static bool MakingProgress()
  {
    return !m_Instance.m_notMakingProgress;
  }
  
  private void Awake()
  {
    if (m_Instance == null)
    {
      m_Instance = this;
      m_Queue = new Queue<Downloadable>();
    }
    else
    {
      LogManager.Log(LogManager.LMLevel.ERROR, LogManager.LMContext.DOWNLOAD_MANAGER, "DownloadManager: multiple instance detected!!!");
    }
  }
  
  public static DownloadManager GetInstance()
  {
    return m_Instance;
  }
  
  private void Update()
  {
    // When no callback is registered this block is skipped, so m_noProgressDuration does not grow
    // and FileTimedOut depends on whatever value it last held.
    if (m_ProgressUpdateCallback != null && m_wwwData != null)
    {
      if (m_wwwData.progress > m_lastProgress)
      {
        m_lastProgress = m_wwwData.progress;
        m_noProgressDuration = 0;
        m_notMakingProgress = false;
      }
      else
      {
        m_noProgressDuration += Time.deltaTime;
        m_notMakingProgress = m_noProgressDuration > m_noProgressUserExperienceThreshold;
      }
      
      float progressToCompare = m_wwwData.progress * 100;
      
      // Example: if the last report was 10 and progress is 0.125, the value is 12.5 and the
      // difference of 2.5 is over 2, so the callback gets 12 and 12.5 becomes the new baseline. A
      // value of 12 would not fire, because 2 is not greater than 2.
      if (progressToCompare - m_lastGuiProgress > UPDATE_RATIO)
      {
        m_lastGuiProgress = progressToCompare;
        m_ProgressUpdateCallback((int)progressToCompare);
      }
    }
  
    if (m_Queue == null)
    {
      return;
    }
    
    if (m_Queue.Count == 0 || m_Busy)
    {
      return;
    }
    
    // The coroutine sets m_Busy before its first yield, so the next Update does not start a second
    // download.
    StartCoroutine(StartDownload());
  }
  
  private void OnDestroy()
  {
    m_Instance = null;
  }
  
  public static void Download(string a_URL, DownloadCallback a_Fn)
  {
    m_Queue.Enqueue(new Downloadable(a_URL, a_Fn));
  }
  
  private bool FileTimedOut(int a_elapsedMilliseconds)
  {
    if (a_elapsedMilliseconds < m_noProgressFileTimeoutMs)
    {
      return false;
    }
    return m_noProgressDuration > m_noProgressFileTimeout;
  }
  
  private System.Collections.IEnumerator StartDownload()
  {
    m_Busy = true;
    m_lastProgress = 0.0f;
    m_lastGuiProgress = 0.0f;

    // Peek keeps the entry at the head of the queue until it completes, so a timed-out download is
    // retried on a later Update.
    Downloadable toDownload = m_Queue.Peek();

    Stopwatch watch = new Stopwatch();
    watch.Start();
    
    m_wwwData = new WWW(toDownload.url);
    while (!m_wwwData.isDone && !FileTimedOut(System.Convert.ToInt32(watch.ElapsedMilliseconds)))
    {
      yield return null;
    }
    watch.Stop();
    
    if(m_wwwData.isDone)
    {
      // The callback runs before Dispose so it can still read the data. The entry is dequeued only
      // after that.
      toDownload.fn(m_wwwData);
      m_wwwData.Dispose();
      
      m_Queue.Dequeue();
    }
    else
    {
      m_wwwData.Dispose();
    }
    
    m_wwwData = null;
    m_Busy = false;
  }
}
