/*
 * Waits for a Unity WWW request inside a coroutine started on the shared CoroutineExecutor,
 * polling once per frame until it finishes or the timeout passes, then hands the same WWW to the
 * callback. Abort ends the wait without any callback.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;

public class ASyncWebRequest
{
    private bool m_Aborted;
    private WWW m_WWW;

    public ASyncWebRequest(WWW a_WWW)
    {
        m_WWW = a_WWW;
    }

    public void Run(System.Action<WWW> a_Callback, int a_TimeOutMS = 10000)
    {
        m_Aborted = false;
        CoroutineExecutor.Get().StartCoroutine(RunInternal(a_Callback, a_TimeOutMS));
    }

    public void Abort()
    {
        m_Aborted = true;
    }

    private IEnumerator RunInternal(System.Action<WWW> a_Callback, int a_TimeOutMS)
    {
        // Keep track of execution time.
        Stopwatch timer = new Stopwatch();
        timer.Start();

        // A timeout also reaches the callback, so callers must check isDone themselves.
        while (m_WWW.isDone == false && timer.ElapsedMilliseconds < a_TimeOutMS)
        {
            yield return null;
            if (m_Aborted)
            {
                yield break;
            }
        }

        timer.Stop();

        if (a_Callback != null)
        {
            a_Callback(m_WWW);
        }
    }
}
