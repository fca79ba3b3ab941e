// Stand-in of the Unity engine (see README): the immediate-mode GUI of the debug components. Nothing is drawn
// and no button is ever clicked.
namespace UnityEngine
{
	/// <summary>Draws nothing; buttons report no click.</summary>
	public static class GUI
	{
		public static bool Button(Rect a_Position, string a_Text)
		{
			return false;
		}

		public static void Label(Rect a_Position, string a_Text)
		{
		}

		public static void DrawTexture(Rect a_Position, Texture a_Image)
		{
		}
	}
}
