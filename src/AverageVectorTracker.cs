/*
 * Records displacement samples alongside their durations in two ring buffers of equal size, and
 * sums trailing samples until a requested span of time is covered.
 */
using UnityEngine;

public class AverageVectorTracker
{
	private CircularBuffer<Vector3> m_VectorBuffer;

	private CircularBuffer<float> m_TimeBuffer;

	public AverageVectorTracker(uint a_Samples)
	{
		m_VectorBuffer = new CircularBuffer<Vector3>(a_Samples);
		m_TimeBuffer = new CircularBuffer<float>(a_Samples);
	}

	public void Push(Vector3 a_Distance, float a_Duration)
	{
		m_VectorBuffer.Push(a_Distance);
		m_TimeBuffer.Push(a_Duration);
	}

	public void Reset()
	{
		m_VectorBuffer.Reset();
		m_TimeBuffer.Reset();
	}

	public void GetTotalsForPastPeriod(float a_PastSeconds, out Vector3 a_TotalDistance, out float a_TotalDuration)
	{
		a_TotalDuration = 0f;
		a_TotalDistance = Vector3.zero;
		// Adds samples from index Count-1 downward until the summed duration reaches
		// a_PastSeconds, so it can overshoot: durations of 0.1 each with 0.25 requested add three
		// samples, giving 0.3.
		for (uint sampleIndex = m_VectorBuffer.Count; a_TotalDuration < a_PastSeconds && sampleIndex > 0; sampleIndex--)
		{
			a_TotalDuration += m_TimeBuffer[sampleIndex - 1];
			a_TotalDistance += m_VectorBuffer[sampleIndex - 1];
		}
	}
}
