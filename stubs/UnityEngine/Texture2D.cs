// Stand-in of the Unity engine (see README): the Texture2D constructor that names a pixel format (part 2 adds it
// beside TextureFormat; the rest of Texture2D is in ../Texture.cs).
namespace UnityEngine
{
	public partial class Texture2D
	{
		/// <summary>A blank texture of that size (no pixels are kept, so the format and mip flag change
		/// nothing).</summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}
	}
}
