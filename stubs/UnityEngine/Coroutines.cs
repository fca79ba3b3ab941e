// Stand-in of the Unity engine (see README): the coroutine scheduler; internal to the stand-in.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>Runs coroutines: each resumes once what it yielded is done (a frame, game seconds, another coroutine, an operation).</summary>
	internal static class Coroutines
	{
		private static readonly List<Coroutine> s_Running = new List<Coroutine>();

		public static Coroutine Start(MonoBehaviour a_Owner, IEnumerator a_Routine, string a_Name)
		{
			if (a_Routine == null)
			{
				return null;
			}
			if (a_Owner.m_Destroyed || a_Owner.gameObject == null || !a_Owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + a_Owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.m_Owner = a_Owner;
			c.m_Routine = a_Routine;
			c.m_Name = a_Name;
			s_Running.Add(c);
			Step(c);
			return c;
		}

		/// <summary>Moves the routine to its next yield and records what it waits for.</summary>
		private static void Step(Coroutine a_Coroutine)
		{
			bool more;
			try
			{
				more = a_Coroutine.m_Routine.MoveNext();
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more || a_Coroutine.m_Done)
			{
				Finish(a_Coroutine);
				// As in Unity, a coroutine that waits for this one goes on in the same frame.
				foreach (Coroutine waiting in s_Running.ToArray())
				{
					if (waiting.m_WaitFor == a_Coroutine && !waiting.m_Done && !waiting.m_Owner.m_Destroyed && Time.frameCount >= waiting.m_ResumeFrame)
					{
						Step(waiting);
					}
				}
				return;
			}
			object current = a_Coroutine.m_Routine.Current;
			a_Coroutine.m_WaitFor = null;
			// Unless a case below changes it, every yield waits until the next frame. Any other
			// yielded value, WaitForFixedUpdate included, keeps just that one-frame wait. Unity
			// instead resumes a WaitForFixedUpdate after the next FixedUpdate.
			a_Coroutine.m_ResumeFrame = Time.frameCount + 1;
			a_Coroutine.m_ResumeTime = 0f;
			a_Coroutine.m_EndOfFrame = false;
			if (current is WaitForSeconds)
			{
				a_Coroutine.m_ResumeTime = Time.time + ((WaitForSeconds)current).m_Seconds;
			}
			else if (current is WaitForEndOfFrame)
			{
				a_Coroutine.m_EndOfFrame = true;
				a_Coroutine.m_ResumeFrame = Time.frameCount;
			}
			else if (current is Coroutine || current is AsyncOperation || current is WWW)
			{
				a_Coroutine.m_WaitFor = current;
			}
			else if (current is IEnumerator)
			{
				Coroutine child = Start(a_Coroutine.m_Owner, (IEnumerator)current, null);
				a_Coroutine.m_Child = child;
				a_Coroutine.m_WaitFor = child;
			}
		}

		private static void Finish(Coroutine a_Coroutine)
		{
			a_Coroutine.m_Done = true;
			s_Running.Remove(a_Coroutine);
			if (a_Coroutine.m_Child != null && !a_Coroutine.m_Child.m_Done)
			{
				Finish(a_Coroutine.m_Child);
			}
		}

		private static bool IsWaitDone(object a_WaitFor)
		{
			if (a_WaitFor is Coroutine)
			{
				return ((Coroutine)a_WaitFor).m_Done;
			}
			if (a_WaitFor is AsyncOperation)
			{
				return ((AsyncOperation)a_WaitFor).isDone;
			}
			if (a_WaitFor is WWW)
			{
				return ((WWW)a_WaitFor).isDone;
			}
			return true;
		}

		/// <summary>Resumes the coroutines that are ready this frame (a_EndOfFrame: those waiting for the frame's end).</summary>
		public static void Resume(bool a_EndOfFrame)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done)
				{
					continue;
				}
				if (c.m_Owner.m_Destroyed)
				{
					Finish(c);
					continue;
				}
				if (c.m_EndOfFrame != a_EndOfFrame || Time.frameCount < c.m_ResumeFrame || Time.time < c.m_ResumeTime || !IsWaitDone(c.m_WaitFor))
				{
					continue;
				}
				Step(c);
			}
		}

		public static void Stop(MonoBehaviour a_Owner, string a_Name)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Owner == a_Owner && c.m_Name == a_Name)
				{
					Finish(c);
				}
			}
		}

		public static void Stop(MonoBehaviour a_Owner, IEnumerator a_Routine)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Owner == a_Owner && c.m_Routine == a_Routine)
				{
					Finish(c);
				}
			}
		}

		public static void Stop(Coroutine a_Coroutine)
		{
			if (a_Coroutine != null && !a_Coroutine.m_Done)
			{
				Finish(a_Coroutine);
			}
		}

		public static void StopAll(MonoBehaviour a_Owner)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (ReferenceEquals(c.m_Owner, a_Owner))
				{
					Finish(c);
				}
			}
		}

		public static void Reset()
		{
			s_Running.Clear();
		}
	}

	/// <summary>Invoke/InvokeRepeating timers, on game time.</summary>
	internal static class Invokes
	{
		private sealed class Entry
		{
			public MonoBehaviour m_Owner;
			public string m_Name;
			public float m_Time;
			public float m_Repeat;
		}

		private static readonly List<Entry> s_Entries = new List<Entry>();

		public static void Add(MonoBehaviour a_Owner, string a_Name, float a_Delay, float a_Repeat)
		{
			s_Entries.Add(new Entry { m_Owner = a_Owner, m_Name = a_Name, m_Time = Time.time + a_Delay, m_Repeat = a_Repeat });
		}

		public static void Cancel(MonoBehaviour a_Owner, string a_Name)
		{
			s_Entries.RemoveAll(e => ReferenceEquals(e.m_Owner, a_Owner) && (a_Name == null || e.m_Name == a_Name));
		}

		public static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (!s_Entries.Contains(e) || Time.time < e.m_Time)
				{
					continue;
				}
				if (e.m_Owner.m_Destroyed)
				{
					s_Entries.Remove(e);
					continue;
				}
				if (e.m_Repeat > 0f)
				{
					e.m_Time += e.m_Repeat;
				}
				else
				{
					s_Entries.Remove(e);
				}
				Messages.Invoke(e.m_Owner, e.m_Name, null);
			}
		}

		public static void Reset()
		{
			s_Entries.Clear();
		}
	}
}
