// Stand-in of the Unity engine (see README): Engine, the frame loop that the host (or a test) drives.
// This is the one class of the stand-in that is not part of Unity's API.
using System;

namespace UnityEngine
{
	/// <summary>Runs frames in Unity's order and registers the scenes' builders.</summary>
	public static class Engine
	{
		internal static bool s_InFrame;

		/// <summary>One frame: waits for pending web requests, advances time, then Start, Update, Invoke, coroutines,
		/// LateUpdate, end-of-frame coroutines, destroys, and level loads.</summary>
		public static void Tick()
		{
			WWW.WaitForPending();
			s_InFrame = true;
			try
			{
				Time.Advance();
				Lifecycle.RunStarts();
				Lifecycle.RunUpdates("Update");
				Invokes.Run();
				Coroutines.Resume(false);
				Lifecycle.RunUpdates("LateUpdate");
				Coroutines.Resume(true);
				Scene.ProcessDestroyQueue();
				Scene.ProcessLoads();
			}
			finally
			{
				s_InFrame = false;
			}
		}

		/// <summary>Ticks until a_Done is true (checked before each frame) or a_MaxFrames have run; returns a_Done's last answer.</summary>
		public static bool RunUntil(Func<bool> a_Done, int a_MaxFrames)
		{
			for (int i = 0; i < a_MaxFrames; i++)
			{
				if (a_Done())
				{
					return true;
				}
				Tick();
			}
			return a_Done();
		}

		/// <summary>Registers the builder that creates a scene's objects when the level of that name loads.</summary>
		public static void RegisterScene(string a_Name, Action a_Builder)
		{
			Scene.RegisterScene(a_Name, a_Builder);
		}

		/// <summary>Destroys every object, forgets scenes, coroutines, invokes, loaded resources and PlayerPrefs in memory, and resets time.</summary>
		public static void Reset()
		{
			s_InFrame = false;
			Lifecycle.Reset();
			Scene.Reset();
			Coroutines.Reset();
			Invokes.Reset();
			Resources.Reset();
			PlayerPrefs.Forget();
			WWW.WaitForPending();
			Time.Reset();
			Random.seed = 0;
		}
	}
}
