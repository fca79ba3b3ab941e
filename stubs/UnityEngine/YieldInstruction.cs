// Stand-in of the Unity engine (see README): the things a coroutine can yield.
namespace UnityEngine
{
	/// <summary>Base of the engine's yield instructions.</summary>
	public class YieldInstruction
	{
	}

	/// <summary>Resumes the coroutine after the given seconds of (scaled) game time.</summary>
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	/// <summary>Resumes the coroutine at the end of the frame, after every LateUpdate.</summary>
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>Resumes the coroutine on the next frame (no physics step is simulated).</summary>
	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A running coroutine; yielding it waits until it finishes.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal System.Collections.IEnumerator m_Routine;
		internal string m_Name;
		internal bool m_Done;
		internal Coroutine m_Child;
		internal object m_WaitFor;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal bool m_EndOfFrame;

		internal Coroutine()
		{
		}
	}

	/// <summary>An operation that finishes later (level loads; asset bundle loads derive from it).</summary>
	public class AsyncOperation : YieldInstruction
	{
		private bool m_IsDone;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return m_IsDone ? 1f : 0f; }
		}

		protected AsyncOperation()
		{
		}

		internal static AsyncOperation Create()
		{
			return new AsyncOperation();
		}

		/// <summary>For the operation's owner: marks it finished (coroutines yielding it resume).</summary>
		protected internal void SetDone()
		{
			m_IsDone = true;
		}
	}
}
