// Stand-in of the Unity engine (see README): shaders by name and the global shader values; nothing is compiled
// or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A shader is its name here; Find gives one object per name.</summary>
	public class Shader : Object
	{
		private static Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		private static Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();

		/// <summary>The shader of that name, made on first request (again after a reset destroyed it).</summary>
		public static Shader Find(string a_Name)
		{
			Shader shader;
			if (!s_Shaders.TryGetValue(a_Name, out shader) || shader == null)
			{
				shader = new Shader();
				shader.name = a_Name;
				s_Shaders[a_Name] = shader;
			}
			return shader;
		}

		public static void SetGlobalVector(string a_Name, Vector4 a_Value)
		{
			s_GlobalVectors[a_Name] = a_Value;
		}
	}
}
