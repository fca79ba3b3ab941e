// Stand-in of the Unity engine (see README): render textures and the Graphics calls as data; nothing is drawn.
namespace UnityEngine
{
	/// <summary>Texture pixel formats that src names.</summary>
	public enum TextureFormat
	{
		ARGB32 = 5
	}

	/// <summary>Render texture formats that src names.</summary>
	public enum RenderTextureFormat
	{
		ARGB32 = 0
	}

	/// <summary>A render target: its size, depth and format.</summary>
	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTextureFormat format;

		public RenderTexture(int a_Width, int a_Height, int a_Depth, RenderTextureFormat a_Format)
		{
			width = a_Width;
			height = a_Height;
			depth = a_Depth;
			format = a_Format;
		}

		/// <summary>Frees the target's memory; a stand-in holds none.</summary>
		public void Release()
		{
		}
	}

	/// <summary>Keeps the render target; draws nothing.</summary>
	public static class Graphics
	{
		private static RenderTexture s_Target;

		public static void SetRenderTarget(RenderTexture a_Target)
		{
			s_Target = a_Target;
		}

		/// <summary>Draws nothing: nothing is rendered here.</summary>
		public static void DrawMeshNow(Mesh a_Mesh, Matrix4x4 a_Matrix)
		{
		}
	}
}
