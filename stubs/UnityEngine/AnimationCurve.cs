// Stand-in of the Unity engine (see README): a curve of keyframes, evaluated by Hermite interpolation with the
// keys' tangents, as Unity does.
namespace UnityEngine
{
	/// <summary>One key of a curve: time, value and tangents.</summary>
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
	}

	/// <summary>Keys sorted by time; outside them the curve holds its end values.</summary>
	[System.Serializable]
	public class AnimationCurve
	{
		[SerializeField] private Keyframe[] m_Curve = new Keyframe[0];

		public Keyframe[] keys
		{
			get { return (Keyframe[])m_Curve.Clone(); }
		}

		public int length
		{
			get { return m_Curve.Length; }
		}

		public float Evaluate(float a_Time)
		{
			int count = m_Curve.Length;
			if (count == 0)
			{
				return 0f;
			}
			if (count == 1 || a_Time <= m_Curve[0].time)
			{
				return m_Curve[0].value;
			}
			if (a_Time >= m_Curve[count - 1].time)
			{
				return m_Curve[count - 1].value;
			}
			int i = 1;
			while (m_Curve[i].time < a_Time)
			{
				i++;
			}
			Keyframe a = m_Curve[i - 1];
			Keyframe b = m_Curve[i];
			float dt = b.time - a.time;
			if (dt <= 0f)
			{
				return b.value;
			}
			float t = (a_Time - a.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
				+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}
}
