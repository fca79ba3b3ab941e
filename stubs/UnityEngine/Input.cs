// Stand-in of the Unity engine (see README): input with no device behind it: no touches, no buttons or keys
// held, the mouse at the origin.
namespace UnityEngine
{
	/// <summary>Stages of a touch.</summary>
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	/// <summary>Keys that src names (Unity's values).</summary>
	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	/// <summary>One finger on the screen.</summary>
	public struct Touch
	{
		public int fingerId { get; }

		public Vector2 position { get; }

		public TouchPhase phase { get; }
	}

	/// <summary>No device is attached: nothing is ever pressed or touched.</summary>
	public static class Input
	{
		private static readonly Touch[] s_Touches = new Touch[0];

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		/// <summary>The mouse position in pixels: the origin.</summary>
		public static Vector3 mousePosition
		{
			get { return Vector3.zero; }
		}

		public static Touch GetTouch(int a_Index)
		{
			return s_Touches[a_Index];
		}

		public static bool GetMouseButton(int a_Button)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode a_Key)
		{
			return false;
		}
	}
}
