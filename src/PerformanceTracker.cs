/*
 * Records frame timing between Start and Stop calls and appends a summary to a text file in the
 * persistent data folder. The hidden instance is created lazily on first use, is kept across scene
 * loads, and empties the file when it is created. Because of the Conditional attribute, calls to
 * Start and Stop are dropped unless DEBUG is defined.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

public class PerformanceTracker : MonoBehaviour
{
	private static PerformanceTracker Instance
	{
		get
		{
			if (m_Instance == null)
			{
				GameObject go = new GameObject("PerformanceTracker", typeof(PerformanceTracker));
				m_Instance = go.GetComponent<PerformanceTracker>();
				DontDestroyOnLoad(m_Instance);
				m_Instance.Init();
			}

			return m_Instance;
		}
	}

	[Conditional("DEBUG")]
	public static void Start(string a_Title)
	{
		Instance.StartTracking(a_Title);
	}

	[Conditional("DEBUG")]
	public static void Stop()
	{
		Instance.StopTracking();
	}
	
	private void Init()
	{
		// Opening with FileMode.Create empties any earlier log before the first message is
		// appended.
		using (FileStream fs = GetFileStream(FileMode.Create))
		{
		}
		
		WriteMessage("Gunstorm Performance Tracker Initialised");
	}
	
	private void StartTracking(string a_Title)
	{
		WriteMessage(a_Title);
		m_NumFrames = 0;
	}
	
	private void StopTracking()
	{
		if (m_NumFrames > 0)
		{
			// The average is unscaled seconds per frame: 2.0 seconds over 100 frames is 0.02,
			// which is reported as 50 frames per second.
			float averageDelta = m_TotalTime / m_NumFrames;
			WriteMessage(string.Format("Average time delta: {0} (frame rate: {1})", averageDelta, 1.0f / averageDelta));
			WriteMessage(string.Format("Max time delta: {0} (frame rate: {1})", m_MaxTimeDelta, 1.0f / m_MaxTimeDelta));
			WriteMessage(string.Format("Max time delta occured after {0} seconds, at camera position {1}", m_MaxTimeDeltaTime, m_MaxTimeDeltaCameraPosition));
		}
		// Setting -1 stops Update from counting until the next Start. The totals are only cleared
		// here, so each Start should follow a Stop or be the first use.
		m_NumFrames = -1;
		m_MaxTimeDelta = 0.0f;
		m_TotalTime = 0.0f;
	}
	
	private void Update()
	{
		// Skips frames with a zero time scale, which also avoids dividing by zero below.
		if ((m_NumFrames >= 0) && (Time.timeScale > 0.0f))
		{
			m_NumFrames++;
			// Removes time scaling: a 0.01 delta at scale 0.5 counts as 0.02.
			float timeDelta = Time.deltaTime / Time.timeScale;
			m_TotalTime += timeDelta;
			if (timeDelta > m_MaxTimeDelta)
			{
				m_MaxTimeDelta = timeDelta;
				m_MaxTimeDeltaTime = Time.timeSinceLevelLoad;
				m_MaxTimeDeltaCameraPosition = Camera.main.transform.position;
			}
		}
	}
	
	private FileStream GetFileStream(FileMode a_OpenMode = FileMode.Append)
	{
		string filePath = Path.Combine(Application.persistentDataPath, "PerformanceTracking.txt");
		return new FileStream(filePath, a_OpenMode);
	}
	
	private void WriteMessage(string a_Message)
	{
		using (FileStream fs = GetFileStream())
		{
			byte[] bytes = Encoding.ASCII.GetBytes(a_Message + '\n');
			fs.TryWrite(bytes, 0, bytes.Length);
		}
	}

	private static PerformanceTracker m_Instance = null;
	
	private int m_NumFrames = -1;
	
	private float m_TotalTime;
	private float m_MaxTimeDelta;
	private float m_MaxTimeDeltaTime;
	private Vector3 m_MaxTimeDeltaCameraPosition;
}
